using Newtonsoft.Json;

using Veltelio.UnityWebService.Client;

using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>
    /// Object representing an Action instance as in SETS 'Controller-Action'.
    /// </summary>
    public class ControllerObjectAction : ControllerObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerObjectAction"/> class.
        /// </summary>
        /// <param name="type">The type of the Controller-Action</param>
        /// <param name="id">The unique identifier</param>
        /// <param name="name">The Name of this object</param>
        /// <param name="friendlyName">A human-friendly name of the object</param>
        public ControllerObjectAction(ActionType type, long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
            this.ActionType = type;
        }

        /// <summary>
        /// Gets or sets the Action type of this Controller-Action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        public ActionType ActionType { get; set; }

        /// <summary>
        /// Gets or sets the controller action.
        /// </summary>
        /// <value>The controller action.</value>
        public ControllerAction Action { get; set; }

        /// <summary>
        /// Gets or sets the controller set action.
        /// </summary>
        /// <value>
        /// The controller set action.
        /// </value>
        public SetControllerAction SetAction { get; set; }

#pragma warning disable CS1591

        /// <summary>
        /// Invokes this controller action.
        /// </summary>
        /// <returns></returns>
        public async Task InvokeAsync()
        {
            // Marks the action as pending for the duration of the request; success leaves the flag
            // for the state update to clear.
            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await this.Action.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                // Clears the pending mark on failure so the object does not stay stuck in the
                // Changing state.
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Either action may be absent, so each is wired to the client only when present.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            if (this.Action != null)
            {
                this.Action.Client = client;
            }

            if (this.SetAction != null)
            {
                this.SetAction.Client = client;
            }
        }
#pragma warning restore CS1591
    }
}

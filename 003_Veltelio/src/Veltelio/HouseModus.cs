using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>
    /// Object representing an HouseModus instance as in SETS 'HouseModus'.
    /// </summary>
    public class HouseModus : ControllerObject
    {
        private HouseModusType _changingTo;

        /// <summary>
        /// Initializes a new instance of the <see cref="HouseModus"/> class.
        /// </summary>
        /// <param name="id">The unique identifier</param>
        /// <param name="name">The Name of this object</param>
        /// <param name="friendlyName">A human-friendly name of the object</param>
        public HouseModus(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        /// <summary>
        /// Gets or sets the action to set HouseModus to 'In'.
        /// </summary>
        /// <value>
        /// The action to set HouseModus to 'In'.
        /// </value>
        public ControllerAction InAction { get; set; }

        /// <summary>
        /// Gets or sets the action to set HouseModus to 'night'.
        /// </summary>
        /// <value>
        /// The action to set HouseModus to 'night'.
        /// </value>
        public ControllerAction NightAction { get; set; }

        /// <summary>
        /// Gets or sets the action to set HouseModus to 'out'.
        /// </summary>
        /// <value>
        /// The action to set HouseModus to 'out'.
        /// </value>
        public ControllerAction OutAction { get; set; }

        /// <summary>
        /// Gets or sets the action to set HouseModus to 'away'.
        /// </summary>
        /// <value>
        /// The action to set HouseModus to 'away'.
        /// </value>
        public ControllerAction AwayAction { get; set; }
        
        /// <summary>
        /// Gets or sets the action to set HouseModus to 'vacation'.
        /// </summary>
        /// <value>
        /// The action to set HouseModus to 'vacation'.
        /// </value>
        public ControllerAction VacationAction { get; set; }

#pragma warning disable CS1591

        public override void SetObjectRepository(IObjects client)
        {
            if (this.InAction != null)
            {
                this.InAction.Client = client;
            }

            if (this.NightAction != null)
            {
                this.NightAction.Client = client;
            }

            if (this.OutAction != null)
            {
                this.OutAction.Client = client;
            }

            if (this.AwayAction != null)
            {
                this.AwayAction.Client = client;
            }

            if (this.VacationAction != null)
            {
                this.VacationAction.Client = client;
            }
        }

        /// <summary>
        /// The status of the HouseModus
        /// </summary>
        public HouseModusType Status
        {
            get
            {
                // A single double is mapped to a mode; any other shape reads as Unknown.
                if (Values?.Length == 1 && Values[0] is double boxedValue)
                {
                    return GetHouseModusTypeFromRawValue(boxedValue);
                }

                return HouseModusType.Unknown;
            }
        }

        private static HouseModusType GetHouseModusTypeFromRawValue(double rawValue)
        {
            // The fractional part is truncated, so 2.7 maps like 2. The raw codes do not follow
            // the order of the action properties: 2 is Away and 4 is Out.
            switch ((int)rawValue)
            {
                case 0:
                    return HouseModusType.In;
                case 1:
                    return HouseModusType.Night;
                case 2:
                    return HouseModusType.Away;
                case 3:
                    return HouseModusType.Vacation;
                case 4:
                    return HouseModusType.Out;
            }

            // Codes outside 0 to 4 give Unknown rather than failing.
            return HouseModusType.Unknown;
        }

        /// <summary>
        /// The immediate status of the HouseModus
        /// </summary>
        public HouseModusType ImmediateStatus
        {
            // Shows the requested mode while the request is pending, so the view switches before
            // the controller confirms.
            get => this.DataState.HasFlag(ControllerObjectDataState.Changing) ? this._changingTo : Status;
        }

        /// <summary>
        /// Changes the status of the HouseModus to 'In'.
        /// </summary>
        /// <returns>>
        /// <exception cref="TimeoutException">Thrown when client doesn't receive a ACK response in given time frame.
        /// </exception>
        /// <exception cref="ControllerConflictException">Thrown when action conflicts with another running action.
        /// </exception>
        /// <exception cref="ControllerObjectNotFoundException">Thrown when HouseModus is not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when HouseModus and Command are in conflict.
        /// </exception>
        ///  <exception cref="System.Exception">Thrown when response time exceeds the specified network timeout.
        /// </exception>
        public async Task InAsync()
        {
            // Each mode change saves the earlier target so a failed request can put it back.
            var oldChangingTo = this._changingTo;
            this._changingTo = HouseModusType.In;

            // The flag is raised after the target is set so ImmediateStatus never shows an
            // outdated pending mode.
            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                // On success the Changing flag stays set until the controller reports the new
                // mode.
                await this.InAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                // A failure restores the earlier target and clears the flag before rethrowing, so
                // the confirmed mode shows again.
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Changes the status of the HouseModus to 'Night'.
        /// </summary>
        /// <returns>
        /// <exception cref="TimeoutException">Thrown when client doesn't receive a ACK response in given time frame.
        /// </exception>
        /// <exception cref="ControllerConflictException">Thrown when action conflicts with another running action.
        /// </exception>
        /// <exception cref="ControllerObjectNotFoundException">Thrown when HouseModus is not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when HouseModus and Command are in conflict.
        /// </exception>
        ///  <exception cref="System.Exception">Thrown when response time exceeds the specified network timeout.
        /// </exception>
        public async Task NightAsync()
        {
            // Same pattern as InAsync: save the target, set Night, mark as changing, and undo only
            // if the request fails.
            var oldChangingTo = this._changingTo;
            this._changingTo = HouseModusType.Night;

            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await this.NightAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Changes the status of the HouseModus to 'Out'.
        /// </summary>
        /// <returns>
        /// <exception cref="TimeoutException">Thrown when client doesn't receive a ACK response in given time frame.
        /// </exception>
        /// <exception cref="ControllerConflictException">Thrown when action conflicts with another running action.
        /// </exception>
        /// <exception cref="ControllerObjectNotFoundException">Thrown when HouseModus is not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when HouseModus and Command are in conflict.
        /// </exception>
        ///  <exception cref="System.Exception">Thrown when response time exceeds the specified network timeout.
        /// </exception>
        public async Task OutAsync()
        {
            // Same pattern as InAsync with Out as the target, which the controller reports as raw
            // code 4.
            var oldChangingTo = this._changingTo;
            this._changingTo = HouseModusType.Out;

            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await this.OutAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Changes the status of the HouseModus to 'Away'.
        /// </summary>
        /// <returns>
        /// <exception cref="TimeoutException">Thrown when client doesn't receive a ACK response in given time frame.
        /// </exception>
        /// <exception cref="ControllerConflictException">Thrown when action conflicts with another running action.
        /// </exception>
        /// <exception cref="ControllerObjectNotFoundException">Thrown when HouseModus is not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when HouseModus and Command are in conflict.
        /// </exception>
        ///  <exception cref="System.Exception">Thrown when response time exceeds the specified network timeout.
        /// </exception>
        public async Task AwayAsync()
        {
            // Same pattern as InAsync with Away as the target, which the controller reports as raw
            // code 2.
            var oldChangingTo = this._changingTo;
            this._changingTo = HouseModusType.Away;

            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await this.AwayAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Changes the status of the HouseModus to 'Vacation'.
        /// </summary>
        /// <returns>
        /// <exception cref="TimeoutException">Thrown when client doesn't receive a ACK response in given time frame.
        /// </exception>
        /// <exception cref="ControllerConflictException">Thrown when action conflicts with another running action.
        /// </exception>
        /// <exception cref="ControllerObjectNotFoundException">Thrown when HouseModus is not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when HouseModus and Command are in conflict.
        /// </exception>
        ///  <exception cref="System.Exception">Thrown when response time exceeds the specified network timeout.
        /// </exception>
        public async Task VacationAsync()
        {
            // Same pattern as InAsync with Vacation as the target; a missing VacationAction fails
            // here and the undo still runs.
            var oldChangingTo = this._changingTo;
            this._changingTo = HouseModusType.Vacation;

            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await this.VacationAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
#pragma warning restore CS1591
    }
}

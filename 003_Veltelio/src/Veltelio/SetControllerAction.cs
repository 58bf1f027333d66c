/*
 * Extends ControllerAction with a ValueId and a RealActionMemory; the first two constructors set
 * RealActionMemory to the action id, and only the third takes it as its own argument.
 */
namespace Veltelio
{
    public class SetControllerAction : ControllerAction
    {
        public SetControllerAction(long id, string name, string friendlyName, long valueId)
            : base(id, name, friendlyName)
        {
            ValueId = valueId;
            RealActionMemory = id;
        }

        /// <summary>
        /// Takes an int id and forwards the IObjects client to the base constructor.
        /// </summary>
        public SetControllerAction(int id, string name, string friendlyName, long valueId, IObjects client)
            : base(id, name, friendlyName, client)
        {
            ValueId = valueId;
            RealActionMemory = id;
        }

        public SetControllerAction(long id, long realActionMemory, string name, string friendlyName, long valueId)
            : base(id, name, friendlyName)
        {
            ValueId = valueId;
            RealActionMemory = realActionMemory;
        }

        public long ValueId { get; set; }

        public long RealActionMemory { get; set; }
    }
}

namespace Veltelio
{
    /// <summary>
    /// A scheduler that applies rules to the Blinds according to time of day, week day, etc.
    /// </summary>
    public class UBlindsScheduler : UniversalScheduler
    {
        /// <summary>
        /// Adds a BlindsType to the general scheduler; slot handling is inherited unchanged.
        /// </summary>
        public UBlindsScheduler(long id, string name= null, string friendlyName = null) : base(id, name, friendlyName) { }

        public BlindsType BlindsType { get; set; }
    }
}

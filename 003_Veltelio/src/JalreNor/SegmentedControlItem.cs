using System.Windows.Input;

namespace JalreNor
{
    /// <summary>
    /// One tab of an AdvSegmentedControl; choosing it runs Command with CommandParameter.
    /// </summary>
    public class SegmentedControlItem
    {
        public string Icon { get; set; }

        public string Text { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }
}

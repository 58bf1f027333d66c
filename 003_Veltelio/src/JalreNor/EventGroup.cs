using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalreNor
{
    /// <summary>
    /// A titled group of alarms for a grouped list.
    /// </summary>
    public class EventGroup : ObservableCollection<AlarmViewModel>
    {
        public EventGroup(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public void AddRange(IEnumerable<AlarmViewModel> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}

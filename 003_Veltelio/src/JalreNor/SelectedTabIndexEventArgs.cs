/*
 * Event arguments that carry one settable tab index.
 */
using System;

namespace JalreNor
{
    public class SelectedTabIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Any int is accepted, including negative values.
        /// </summary>
        public int SelectedTabIndex { get; set; }
    }
}

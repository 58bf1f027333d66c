/*
 * Keeps a grid of TabButtons in step with three kinds of change: a new item collection rebuilds
 * every tab and column, a new selected index restyles every tab, and a colour change repaints
 * every tab and then redraws its selection. A tap goes from a TabButton's TabButtonClicked event
 * into the handler, which writes SelectedTabIndex, so the new index reaches the binding and the
 * tabs' looks through the same property-changed path that a binding's write takes. The tabs list
 * and the items snapshot are only replaced together in BuildTabs, so a tab's index points at its
 * own item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A row of TabButtons, one per item of TabButtonsSource, in equal columns. Tapping a tab
    /// selects it (SelectedTabIndex, two-way) and runs the item's Command with its
    /// CommandParameter. Setting SelectedTabIndex from a binding only changes which tab looks
    /// selected.
    /// </summary>
    public class AdvSegmentedControl : Grid
    {
        /// <summary>
        /// Starts at -1, so no tab is selected until a value is set; TwoWay lets the index set by a
        /// tap flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(nameof(SelectedTabIndex), typeof(int), typeof(AdvSegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((AdvSegmentedControl)bindable).OnSelectedTabIndexChanged());

        public static readonly BindableProperty PrimaryColorProperty = BindableProperty.Create(nameof(PrimaryColor), typeof(Color), typeof(AdvSegmentedControl), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((AdvSegmentedControl)bindable).UpdateColors());

        public static readonly BindableProperty SecondaryColorProperty = BindableProperty.Create(nameof(SecondaryColor), typeof(Color), typeof(AdvSegmentedControl), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((AdvSegmentedControl)bindable).UpdateColors());

        /// <summary>
        /// Only assigning a different collection rebuilds the tabs; nothing here listens for items
        /// being added to or removed from the same collection.
        /// </summary>
        public static readonly BindableProperty TabButtonsSourceProperty = BindableProperty.Create(nameof(TabButtonsSource), typeof(IEnumerable<SegmentedControlItem>), typeof(AdvSegmentedControl), null,
            propertyChanged: (bindable, oldValue, newValue) => ((AdvSegmentedControl)bindable).BuildTabs());

        readonly List<TabButton> tabs = new List<TabButton>();
        /// <summary>
        /// A copy of the source taken at the last build, which the click handler indexes, so later
        /// changes to the source cannot shift which item a tab runs.
        /// </summary>
        List<SegmentedControlItem> items = new List<SegmentedControlItem>();

        /// <summary>
        /// Index of the selected tab; a value that matches no tab leaves every tab unselected.
        /// </summary>
        public int SelectedTabIndex
        {
            get => (int)GetValue(SelectedTabIndexProperty);
            set => SetValue(SelectedTabIndexProperty, value);
        }

        public Color PrimaryColor
        {
            get => (Color)GetValue(PrimaryColorProperty);
            set => SetValue(PrimaryColorProperty, value);
        }

        public Color SecondaryColor
        {
            get => (Color)GetValue(SecondaryColorProperty);
            set => SetValue(SecondaryColorProperty, value);
        }

        public IEnumerable<SegmentedControlItem> TabButtonsSource
        {
            get => (IEnumerable<SegmentedControlItem>)GetValue(TabButtonsSourceProperty);
            set => SetValue(TabButtonsSourceProperty, value);
        }

        public AdvSegmentedControl()
        {
            // No spacing, so the equal columns sit edge to edge.
            ColumnSpacing = 0;
            RowSpacing = 0;
        }

        void BuildTabs()
        {
            // Old tabs are unhooked before being dropped, so a tab still held elsewhere cannot run
            // the handler against the new items.
            foreach (var tab in tabs)
            {
                tab.TabButtonClicked -= Tab_TabButtonClicked;
            }
            tabs.Clear();
            Children.Clear();
            ColumnDefinitions.Clear();

            // A null source gives an empty list and so no tabs or columns.
            items = TabButtonsSource?.ToList() ?? new List<SegmentedControlItem>();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var tab = new TabButton(item.Text ?? string.Empty, item.Icon, i, PrimaryColor, SecondaryColor, i == SelectedTabIndex, false);
                tab.TabButtonClicked += Tab_TabButtonClicked;
                tab.UpdateTabButtonState(SelectedTabIndex);

                // Star width gives each column an equal share: with three items, each tab gets a
                // third of the width.
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Children.Add(tab, i, 0);
                tabs.Add(tab);
            }
        }

        void Tab_TabButtonClicked(object sender, EventArgs e)
        {
            var index = ((TabButton)sender).ButtonTabIndex;
            // Tapping the tab already selected leaves the value unchanged, so no restyle happens,
            // but the item's Command below still runs.
            SelectedTabIndex = index;

            var item = items[index];
            // An item with no Command, or whose Command refuses its parameter, only changes the
            // selection.
            if (item.Command != null && item.Command.CanExecute(item.CommandParameter))
            {
                item.Command.Execute(item.CommandParameter);
            }
        }

        void OnSelectedTabIndexChanged()
        {
            foreach (var tab in tabs)
            {
                tab.UpdateTabButtonState(SelectedTabIndex);
            }
        }

        void UpdateColors()
        {
            foreach (var tab in tabs)
            {
                // UpdateTabButtonColors resets the look, so the selection is drawn again after it.
                tab.UpdateTabButtonColors(PrimaryColor, SecondaryColor);
                tab.UpdateTabButtonState(SelectedTabIndex);
            }
        }
    }
}

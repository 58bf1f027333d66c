using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A ToolbarItem that can be hidden: while IsVisible is false it is taken out of its page's
    /// ToolbarItems, and it goes back at the end of the list when IsVisible turns true. The change
    /// is made on the main thread after the current work, because a binding may change IsVisible
    /// while the page is going through its ToolbarItems.
    /// </summary>
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true,
            propertyChanged: (bindable, oldValue, newValue) => ((BindableToolbarItem)bindable).QueueVisibilityUpdate());

        /// <summary>
        /// The page keeps being the parent after the item is removed from its list, but it is
        /// remembered here as well.
        /// </summary>
        Page page;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent is Page parentPage)
            {
                page = parentPage;
            }
            QueueVisibilityUpdate();
        }

        void QueueVisibilityUpdate()
        {
            Device.BeginInvokeOnMainThread(UpdateVisibility);
        }

        void UpdateVisibility()
        {
            if (page == null)
            {
                return;
            }

            var items = page.ToolbarItems;
            if (IsVisible && !items.Contains(this))
            {
                items.Add(this);
            }
            else if (!IsVisible && items.Contains(this))
            {
                items.Remove(this);
            }
        }
    }
}

// Stand-in for Xamarin.Forms' Android activity (Xamarin.Forms.Platform.Android.FormsAppCompatActivity):
// LoadApplication makes the app current and starts it; the activity's resume and pause send the
// app's resume and sleep; and, in place of the native page renderers, a presenter sends the
// shown pages' Appearing and Disappearing, makes the head's registered renderers for the shown
// elements and the item views of CollectionViews, and answers alerts, action sheets and prompts
// with stand-in AlertDialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.StandIn;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application _application;
        PagePresenter _presenter;
        bool _paused;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// The page on screen: the top modal page or else the main page, and within a
        /// NavigationPage its current page. Null before the first resume.
        /// </summary>
        public Page ShownPage => _presenter?.ShownPage;

        public override void OnBackPressed()
        {
            if (_presenter?.TopPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            _presenter?.Detach();
            _application = application;
            _presenter = new PagePresenter(this, application);
            Application.SetCurrentApplication(application);
            application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application == null)
            {
                return;
            }
            if (_paused)
            {
                _paused = false;
                _application.SendResume();
            }
            _presenter.Attach();
        }

        protected override void OnPause()
        {
            if (_application != null)
            {
                _paused = true;
                _application.SendSleep();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            _presenter?.Detach();
            base.OnDestroy();
        }
    }

    sealed class PagePresenter
    {
        readonly global::Android.App.Activity _activity;
        readonly Application _application;
        readonly List<Page> _shown = new List<Page>();
        readonly Dictionary<NavigationPage, Page> _navigationCurrent = new Dictionary<NavigationPage, Page>();
        bool _attached;

        public PagePresenter(global::Android.App.Activity activity, Application application)
        {
            _activity = activity;
            _application = application;
        }

        /// <summary>
        /// The main page or the top modal page.
        /// </summary>
        public Page TopPage => _shown.LastOrDefault();

        public Page ShownPage => TopPage is NavigationPage navigation ? navigation.CurrentPage : TopPage;

        public void Attach()
        {
            if (_attached)
            {
                return;
            }
            _attached = true;
            _application.PropertyChanged += OnApplicationPropertyChanged;
            _application.ModalPushed += OnModalPushed;
            _application.ModalPopped += OnModalPopped;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, OnPrompt);
            ShowMainPage();
        }

        public void Detach()
        {
            if (!_attached)
            {
                return;
            }
            _attached = false;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.ModalPushed -= OnModalPushed;
            _application.ModalPopped -= OnModalPopped;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            HideTop();
            _shown.Clear();
        }

        void ShowMainPage()
        {
            if (_application.MainPage != null)
            {
                _shown.Add(_application.MainPage);
                Appear(_application.MainPage);
            }
        }

        void HideTop()
        {
            if (TopPage != null)
            {
                Disappear(TopPage);
            }
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
            {
                return;
            }
            HideTop();
            _shown.Clear();
            ShowMainPage();
        }

        void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            HideTop();
            _shown.Add(e.Modal);
            Appear(e.Modal);
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (!_shown.Remove(e.Modal))
            {
                return;
            }
            Disappear(e.Modal);
            if (TopPage != null)
            {
                Appear(TopPage);
            }
        }

        /// <summary>
        /// What a page's renderers do for layout: every element of the page, and each one added
        /// later, is rendered, and the page is laid out on the screen.
        /// </summary>
        void Render(Page page)
        {
            Enable(page);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantAdded += OnDescendantAdded;
            var screen = new Rectangle(0, 0, StandInDevice.ScreenWidthPixels / StandInDevice.ScreenDensity, StandInDevice.ScreenHeightPixels / StandInDevice.ScreenDensity);
            page.Layout(screen);
        }

        /// <summary>
        /// The first time an element is rendered it counts as rendered, gets the renderer the head
        /// registers for its type (ExportRenderer), attached with SetElement, and, for an items
        /// view, a view for each of its items.
        /// </summary>
        void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                var renderer = Registrar.Registered.GetHandlerType(element.GetType());
                if (renderer != null)
                {
                    ((IVisualElementRenderer)Activator.CreateInstance(renderer, _activity)).SetElement(visual);
                }
                if (element is ItemsView itemsView)
                {
                    new ItemViews(itemsView, _activity, Enable);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Enable(child);
            }
        }

        void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }

        void Appear(Page page)
        {
            Render(page);
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += OnNavigated;
                navigation.Popped += OnNavigated;
                navigation.PoppedToRoot += OnNavigated;
                _navigationCurrent[navigation] = navigation.CurrentPage;
                if (navigation.CurrentPage != null)
                {
                    Render(navigation.CurrentPage);
                }
            }
            // A NavigationPage passes Appearing on to its current page.
            page.SendAppearing();
        }

        void Disappear(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed -= OnNavigated;
                navigation.Popped -= OnNavigated;
                navigation.PoppedToRoot -= OnNavigated;
                _navigationCurrent.Remove(navigation);
            }
            page.SendDisappearing();
        }

        void OnNavigated(object sender, NavigationEventArgs e)
        {
            var navigation = (NavigationPage)sender;
            _navigationCurrent.TryGetValue(navigation, out var previous);
            var current = navigation.CurrentPage;
            if (previous == current)
            {
                return;
            }
            _navigationCurrent[navigation] = current;
            previous?.SendDisappearing();
            if (current != null)
            {
                Render(current);
                current.SendAppearing();
            }
        }

        bool IsOurs(Page page)
        {
            Element element = page;
            while (element.Parent != null)
            {
                element = element.Parent;
            }
            return element == _application;
        }

        void OnAlert(Page sender, AlertArguments arguments)
        {
            if (!IsOurs(sender))
            {
                return;
            }
            var builder = new AlertDialog.Builder(_activity)
                .SetTitle(arguments.Title)
                .SetMessage(arguments.Message);
            bool answered = false;
            if (arguments.Accept != null)
            {
                builder.SetPositiveButton(arguments.Accept, (s, e) =>
                {
                    answered = true;
                    arguments.SetResult(true);
                });
            }
            builder.SetNegativeButton(arguments.Cancel, (s, e) =>
            {
                answered = true;
                arguments.SetResult(false);
            });
            Show(builder, () =>
            {
                if (!answered)
                {
                    arguments.SetResult(false);
                }
            });
        }

        void OnActionSheet(Page sender, ActionSheetArguments arguments)
        {
            if (!IsOurs(sender))
            {
                return;
            }
            var buttons = arguments.Buttons?.ToArray() ?? new string[0];
            bool answered = false;
            void Answer(string result)
            {
                answered = true;
                arguments.SetResult(result);
            }
            var builder = new AlertDialog.Builder(_activity)
                .SetTitle(arguments.Title)
                .SetItems(buttons, (s, e) => Answer(buttons[e.Which]));
            if (arguments.Cancel != null)
            {
                builder.SetNegativeButton(arguments.Cancel, (s, e) => Answer(arguments.Cancel));
            }
            if (arguments.Destruction != null)
            {
                builder.SetPositiveButton(arguments.Destruction, (s, e) => Answer(arguments.Destruction));
            }
            Show(builder, () =>
            {
                if (!answered)
                {
                    arguments.SetResult(arguments.Cancel);
                }
            });
        }

        void OnPrompt(Page sender, PromptArguments arguments)
        {
            if (!IsOurs(sender))
            {
                return;
            }
            var input = new global::Android.Widget.EditText(_activity)
            {
                Text = arguments.InitialValue ?? ""
            };
            bool answered = false;
            var builder = new AlertDialog.Builder(_activity)
                .SetTitle(arguments.Title)
                .SetMessage(arguments.Message)
                .SetView(input)
                .SetPositiveButton(arguments.Accept, (s, e) =>
                {
                    answered = true;
                    arguments.SetResult(input.Text);
                })
                .SetNegativeButton(arguments.Cancel, (s, e) =>
                {
                    answered = true;
                    arguments.SetResult(null);
                });
            Show(builder, () =>
            {
                if (!answered)
                {
                    arguments.SetResult(null);
                }
            });
        }

        void Show(AlertDialog.Builder builder, Action dismissed)
        {
            _activity.RunOnUiThread(() =>
            {
                var dialog = builder.Create();
                dialog.DismissEvent += (s, e) => dismissed();
                dialog.Show();
            });
        }
    }

    /// <summary>
    /// What a CollectionView's renderer does: a view for each group header and item, made from
    /// its template with the group or item as binding context and added as the items view's
    /// logical child, made again when the items change.
    /// </summary>
    sealed class ItemViews
    {
        readonly ItemsView _itemsView;
        readonly global::Android.App.Activity _activity;
        readonly Action<Element> _render;
        readonly List<Element> _views = new List<Element>();
        readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();

        public ItemViews(ItemsView itemsView, global::Android.App.Activity activity, Action<Element> render)
        {
            _itemsView = itemsView;
            _activity = activity;
            _render = render;
            itemsView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName)
                {
                    _activity.RunOnUiThread(Remake);
                }
            };
            Remake();
        }

        void Remake()
        {
            _observed.ForEach(items => items.CollectionChanged -= OnCollectionChanged);
            _observed.Clear();
            _views.ForEach(_itemsView.RemoveLogicalChild);
            _views.Clear();
            var grouped = (_itemsView as GroupableItemsView)?.IsGrouped == true;
            // Every item gets a view at once; the real renderer's RecyclerView makes views only
            // for items on screen.
            foreach (var item in Observe(_itemsView.ItemsSource))
            {
                if (grouped)
                {
                    Add(((GroupableItemsView)_itemsView).GroupHeaderTemplate, item);
                    foreach (var member in Observe(item as IEnumerable))
                    {
                        Add(_itemsView.ItemTemplate, member);
                    }
                }
                else
                {
                    Add(_itemsView.ItemTemplate, item);
                }
            }
        }

        IEnumerable Observe(IEnumerable items)
        {
            if (items is INotifyCollectionChanged observed)
            {
                observed.CollectionChanged += OnCollectionChanged;
                _observed.Add(observed);
            }
            return items ?? new object[0];
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change remakes every view; the real renderer updates only the changed items.
            _activity.RunOnUiThread(Remake);
        }

        void Add(DataTemplate template, object item)
        {
            if (template?.CreateContent(item, _itemsView) is Element view)
            {
                view.BindingContext = item;
                _itemsView.AddLogicalChild(view);
                _views.Add(view);
                _render(view);
            }
        }
    }
}

/*
 * A Grid-based tab button that shows a label, an optional icon, a separator and a badge, styled
 * differently on Android, iOS and UWP. The constructor stores text, icon, index and two colors,
 * then applies the platform color scheme. TabButton_OnClicked re-raises a click as
 * TabButtonClicked. A container then calls UpdateTabButtonState with the selected index on each
 * tab to switch between the selected and unselected look.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabButton : Grid
    {
        string tabText;
        string icon;
        int buttonTabIndex;
        Color primaryColor;
        Color secondaryColor;

        public event EventHandler<EventArgs> TabButtonClicked;

        public string TabText
        {
            get => tabText;
            private set
            {
                // Ordinal comparison: assigning an equal string raises no PropertyChanged; the
                // other setters follow the same rule.
                if (string.Equals(tabText, value, StringComparison.Ordinal))
                {
                    return;
                }

                tabText = value;
                OnPropertyChanged(nameof(TabText));
            }
        }
        public string Icon
        {
            get => icon;
            private set
            {
                if (string.Equals(icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
        public int ButtonTabIndex
        {
            get => buttonTabIndex;
            private set
            {
                if (buttonTabIndex == value)
                {
                    return;
                }

                buttonTabIndex = value;
                OnPropertyChanged(nameof(ButtonTabIndex));
            }
        }

        public Color PrimaryColor
        {
            get => primaryColor;
            private set
            {
                if (primaryColor == value)
                {
                    return;
                }

                primaryColor = value;
                OnPropertyChanged(nameof(PrimaryColor));
            }
        }
        public Color SecondaryColor
        {
            get => secondaryColor;
            private set
            {
                if (secondaryColor == value)
                {
                    return;
                }

                secondaryColor = value;
                OnPropertyChanged(nameof(SecondaryColor));
            }
        }

        /// <summary>
        /// InitializeComponent must run first because the later steps use the named views, such as
        /// TabLabelView and TabButtonView.
        /// </summary>
        public TabButton(string tabText, string icon, int tabIndex, Color primaryColor, Color secondaryColor, bool isSelectedByDefault, bool IsBadgeVisible)
        {
            InitializeComponent();

            TabText = tabText;
            Icon = icon;
            ButtonTabIndex = tabIndex;
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
            // The label gets the text as stored, and Android's color scheme then uppercases it.
            TabLabelView.Text = TabText;
            TabImageView.Source = Icon;
            // A null or empty icon hides the image, so a text-only tab takes no space for it.
            TabImageView.IsVisible = !string.IsNullOrEmpty(Icon);

            // Every tab except index 0 shows the separator; with tabs 0, 1 and 2, only the first
            // has none.
            if(buttonTabIndex != 0) VerticalSeparator.IsVisible = true;
            
            // UWP starts at 0.35 opacity, the same value SetUnselectedTabState uses, so a new tab
            // looks unselected.
            if (Device.RuntimePlatform == Device.UWP)
            {
                TabLabelView.Opacity = 0.35;
            }

            SetUpColorScheme();

            // SendClicked simulates a tap on TabButtonView for a tab that starts selected.
            if (isSelectedByDefault) TabButtonView.SendClicked();
            UpdateBadgeVisibility(IsBadgeVisible);
        }

        /// <summary>
        /// Android and UWP paint the background in PrimaryColor with SecondaryColor text, and iOS
        /// inverts the pair. This resets the background that the selected state sets, so
        /// UpdateTabButtonState is needed afterward to restore the selected look.
        /// </summary>
        void SetUpColorScheme()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                TabButtonView.BackgroundColor = PrimaryColor;
                // The application resources must contain "AccentGreenColor"; otherwise the
                // dictionary indexer throws.
                HorizontalIndicator.Color = (Color)Xamarin.Forms.Application.Current.Resources["AccentGreenColor"];
                TabLabelView.TextColor = SecondaryColor;
                // Uppercasing again on a later color update leaves already-uppercase text
                // unchanged.
                TabLabelView.Text = TabLabelView.Text.ToUpperInvariant();
                VerticalSeparator.BackgroundColor = Color.FromHex("#1AF3F1E9");
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                TabLabelView.FontSize = Device.GetNamedSize(NamedSize.Small, TabLabelView);
                TabButtonView.BackgroundColor = SecondaryColor;
                TabLabelView.TextColor = PrimaryColor;
                VerticalSeparator.BackgroundColor = PrimaryColor;
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                TabLabelView.FontSize = Device.GetNamedSize(NamedSize.Small, TabLabelView);
                TabButtonView.BackgroundColor = PrimaryColor;
                TabLabelView.TextColor = SecondaryColor;
            }
        }

        void TabButton_OnClicked(object sender, EventArgs e)
        {
            SendTabButtonClicked();
        }

        /// <summary>
        /// On iOS the selected look swaps the colors from the scheme; on Android it shows the
        /// indicator and sets the same translucent color the separator uses.
        /// </summary>
        void SetSelectedTabState()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                HorizontalIndicator.IsVisible = true;
                TabButtonView.BackgroundColor = Color.FromHex("#1AF3F1E9");
                TabImageView.Opacity = 1.0;
                TabLabelView.Opacity = 1.0;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                TabButtonView.BackgroundColor = PrimaryColor;
                TabLabelView.TextColor = SecondaryColor;
            }
            else if (Device.RuntimePlatform == Device.UWP)
            {
                TabLabelView.Opacity = 1.0;
            }
        }

        /// <summary>
        /// This mirrors SetSelectedTabState: Android hides the indicator and dims to 0.8, and iOS
        /// restores the unselected color pairing.
        /// </summary>
        void SetUnselectedTabState()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                HorizontalIndicator.IsVisible = false;
                TabButtonView.BackgroundColor = Color.Transparent;
                TabImageView.Opacity = 0.8;
                TabLabelView.Opacity = 0.8;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                TabButtonView.BackgroundColor = SecondaryColor;
                TabLabelView.TextColor = PrimaryColor;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == Device.UWP)
            {
                TabLabelView.Opacity = 0.35;
            }
        }

        void SendTabButtonClicked()
        {
            TabButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exactly one of the two states is applied; on other platforms both methods change
        /// nothing.
        /// </summary>
        public void UpdateTabButtonState(int selectedTabIndex)
        {
            if (selectedTabIndex != ButtonTabIndex) SetUnselectedTabState();
            else SetSelectedTabState();
        }

        /// <summary>
        /// Colors go through the private setters, which raise change notifications, before the
        /// scheme is reapplied with the new values.
        /// </summary>
        public void UpdateTabButtonColors(Color primaryColor, Color secondaryColor)
        {
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
            SetUpColorScheme();
        }

        public void UpdateBadgeVisibility(bool isVibsible)
        {
            TabBadgeView.IsVisible = isVibsible;
        }
        public void UpdateBadgeValue(int value)
        {
            // The count is stored as text, so 5 shows as "5".
            TabBadgeView.BadgeValue = value.ToString();
        }
    }
}

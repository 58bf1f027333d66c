/*
 * Provides a slide-to-act control, sized from the device's main display, that runs a bindable
 * command when the slide completes. The constructor loads the XAML, then sizes the grid, the slide
 * view and a round thumb from the display height; the slide-completed handler runs Command with
 * CommandParameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnlockSlider : Grid
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(UnlockSlider), null, BindingMode.OneWay, null, null, null);
		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}
			set
			{
				if (Equals(Command, value))
					return;

				SetValue(CommandProperty, value);
				OnPropertyChanged(nameof(Command));
			}
		}

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(UnlockSlider), null, BindingMode.OneWay, null, null, null);
		public object CommandParameter
		{
			get
			{
				return GetValue(CommandParameterProperty);
			}
			set
			{
				if (Equals(CommandParameter, value))
					return;
				SetValue(CommandParameterProperty, value);
				OnPropertyChanged(nameof(CommandParameter));
			}
		}

		public UnlockSlider()
		{
			InitializeComponent();

			// Pixels divided by density give device-independent units: 2400 px at density 3 gives
			// 800, so the grid requests 80 and the slider 48.
			double mainDisplayHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
			HeightRequest = mainDisplayHeight * 0.10;
			MinimumHeightRequest = mainDisplayHeight * 0.10;

			double sliderHeight = mainDisplayHeight * 0.06;
			slideView.HeightRequest = sliderHeight;
			slideView.MinimumHeightRequest = sliderHeight;

			// The thumb is 8 units smaller than the slider, so with a 48 slider it is 40 wide, and
			// a radius of 20 makes it a circle.
			double thumbSize = sliderHeight - 8;
			thumbFrame.HeightRequest = thumbSize;
			thumbFrame.MinimumHeightRequest = thumbSize;

			thumbFrame.WidthRequest = thumbSize;
			thumbFrame.CornerRadius = (float)thumbSize / 2;

		}

		private void SlideToActView_SlideCompleted(object sender, EventArgs e)
		{
			// If no command is bound, completing the slide does nothing.
			Command?.Execute(CommandParameter);
		}
	}
}

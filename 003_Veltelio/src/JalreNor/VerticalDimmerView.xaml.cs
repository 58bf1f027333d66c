/*
 * Snaps the slider to half steps when the binding context is a CustomizeHeatViewModel, then slides
 * the value label upward in proportion to the slider's position.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalDimmerView : Xamarin.Forms.Grid
    {
        public bool IsSlidertextVisible
        {
            get { return (bool)GetValue(IsSlidertextVisibleProperty); }
            set
            {
                // Equal values return early so no redundant change notification is raised.
                if (IsSlidertextVisible == value)
                    return;

                SetValue(IsSlidertextVisibleProperty, value);
                OnPropertyChanged();
            }
        }
        public static readonly BindableProperty IsSlidertextVisibleProperty = BindableProperty.Create(
            nameof(IsSlidertextVisible), typeof(bool), typeof(VerticalDimmerView), true,
            BindingMode.TwoWay);
        private double _stepValue = 0.5;
        public VerticalDimmerView()
        {
            InitializeComponent();
        }

        private void slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var slider = (Xamarin.Forms.Slider)sender;
            if (slider != null)
            {
                if(this.BindingContext is CustomizeHeatViewModel vm)
                {
                    // For example, 2.3 / 0.5 = 4.6 rounds to 5, giving 2.5; assigning Value raises
                    // ValueChanged again, and that pass leaves the snapped value unchanged.
                    var val = Math.Round((e.NewValue / _stepValue));
                    slider.Value = val * _stepValue;
                }

                // The offset is the value's share of the range times WidthRequest minus 40; for a
                // range of 0–10, a value of 5 and a width of 240 it is 100, so the label rises 100
                // units over 100 ms.
                var value = (slider.Value - slider.Minimum) * ((slider.WidthRequest - 40) / (slider.Maximum - slider.Minimum));
                lblValue.TranslateTo(0, -value, 100);
            }
        }
    }
}

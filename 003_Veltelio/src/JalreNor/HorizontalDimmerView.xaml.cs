/*
 * Grid whose slider handler snaps each new value to the nearest multiple of 0.5, but only while
 * the binding context is a CustomizeHeatViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace JalreNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalDimmerView : Grid
    {
        double _stepValue = 0.5;

        public HorizontalDimmerView()
        {
            InitializeComponent();
        }

        void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (this.BindingContext is CustomizeHeatViewModel customizeHeatVM)
            {
                // For example, 1.3 / 0.5 = 2.6 rounds to 3, giving 1.5; Math.Round rounds halves
                // to even, so 1.25 becomes 1.0.
                var newStep = Math.Round(e.NewValue / _stepValue);
                ((Slider)sender).Value = newStep * _stepValue;
            }
        }
    }
}

// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms): a plain Xamarin.Forms view
// holding a list of items and the selected one, with the look properties the app's style sets.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : View
    {
        public static readonly BindableProperty ComboBoxSourceProperty =
            BindableProperty.Create(nameof(ComboBoxSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: OnComboBoxSourceChanged);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: OnSelectedIndexChanged);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty ShowBorderProperty =
            BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfComboBox), true);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownBackgroundColorProperty =
            BindableProperty.Create(nameof(DropDownBackgroundColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(SfComboBox), 14d);

        public static readonly BindableProperty DropDownTextColorProperty =
            BindableProperty.Create(nameof(DropDownTextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty SelectedDropDownItemColorProperty =
            BindableProperty.Create(nameof(SelectedDropDownItemColor), typeof(Color), typeof(SfComboBox), Color.Default);

        /// <summary>
        /// Raised whenever <see cref="SelectedIndex"/> changes.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ComboBoxSource
        {
            get => (IEnumerable)GetValue(ComboBoxSourceProperty);
            set => SetValue(ComboBoxSourceProperty, value);
        }

        /// <summary>
        /// Position of the selected item in <see cref="ComboBoxSource"/>, -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// The item at <see cref="SelectedIndex"/>. Setting an item of the source selects it; setting
        /// anything else is undone, leaving the selection as it is.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Color DropDownBackgroundColor
        {
            get => (Color)GetValue(DropDownBackgroundColorProperty);
            set => SetValue(DropDownBackgroundColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        public Color DropDownTextColor
        {
            get => (Color)GetValue(DropDownTextColorProperty);
            set => SetValue(DropDownTextColorProperty, value);
        }

        public Color SelectedDropDownItemColor
        {
            get => (Color)GetValue(SelectedDropDownItemColorProperty);
            set => SetValue(SelectedDropDownItemColorProperty, value);
        }

        private static void OnComboBoxSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            comboBox.SelectedItem = comboBox.ItemAt(comboBox.SelectedIndex);
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            comboBox.SelectedItem = comboBox.ItemAt((int)newValue);
            // Handlers get empty arguments here, unlike Syncfusion's SelectionChangedEventArgs,
            // which carries the selected Value.
            comboBox.SelectionChanged?.Invoke(comboBox, new SelectionChangedEventArgs());
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var comboBox = (SfComboBox)bindable;
            if (Equals(comboBox.ItemAt(comboBox.SelectedIndex), newValue))
            {
                return;
            }

            var index = comboBox.IndexOf(newValue);
            if (index >= 0)
            {
                comboBox.SelectedIndex = index;
            }
            else
            {
                // Not an item of the source: the selection stays, and so does its item.
                comboBox.SelectedItem = comboBox.ItemAt(comboBox.SelectedIndex);
            }
        }

        private object ItemAt(int index)
        {
            if (index < 0 || ComboBoxSource == null)
            {
                return null;
            }

            var position = 0;
            foreach (var item in ComboBoxSource)
            {
                if (position++ == index)
                {
                    return item;
                }
            }

            return null;
        }

        private int IndexOf(object value)
        {
            if (value == null || ComboBoxSource == null)
            {
                return -1;
            }

            var position = 0;
            foreach (var item in ComboBoxSource)
            {
                if (Equals(item, value))
                {
                    return position;
                }

                position++;
            }

            return -1;
        }
    }

    /// <summary>
    /// Arguments of <see cref="SfComboBox.SelectionChanged"/>; the handlers read the combo box itself.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }
}

// Stand-in for Syncfusion's SfBarcode (Syncfusion.SfBarcode.XForms): a plain Xamarin.Forms view
// holding the text to encode, its symbology and the symbology's settings. It draws nothing.
using Xamarin.Forms;

namespace Syncfusion.SfBarcode.XForms
{
    public class SfBarcode : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfBarcode), null);

        public static readonly BindableProperty SymbologyProperty =
            BindableProperty.Create(nameof(Symbology), typeof(BarcodeSymbology), typeof(SfBarcode), BarcodeSymbology.QRCode);

        public static readonly BindableProperty SymbologySettingsProperty =
            BindableProperty.Create(nameof(SymbologySettings), typeof(SymbologySettings), typeof(SfBarcode), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBarcode), Color.Default);

        public static readonly BindableProperty TextFontProperty =
            BindableProperty.Create(nameof(TextFont), typeof(double), typeof(SfBarcode), 14d);

        /// <summary>
        /// The text the barcode encodes.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public BarcodeSymbology Symbology
        {
            get => (BarcodeSymbology)GetValue(SymbologyProperty);
            set => SetValue(SymbologyProperty, value);
        }

        public SymbologySettings SymbologySettings
        {
            get => (SymbologySettings)GetValue(SymbologySettingsProperty);
            set => SetValue(SymbologySettingsProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Size of the text shown under the barcode.
        /// </summary>
        public double TextFont
        {
            get => (double)GetValue(TextFontProperty);
            set => SetValue(TextFontProperty, value);
        }
    }

    public enum BarcodeSymbology
    {
        QRCode
    }

    /// <summary>
    /// Base of the per-symbology settings that <see cref="SfBarcode.SymbologySettings"/> holds.
    /// </summary>
    public abstract class SymbologySettings
    {
    }

    public class QRBarcodeSettings : SymbologySettings
    {
        /// <summary>
        /// Width of one module (dot) of the code.
        /// </summary>
        public float XDimension { get; set; }

        public QRVersion Version { get; set; }
    }

    /// <summary>
    /// QR code version (size); each value is the version number, 0 letting the text decide.
    /// </summary>
    public enum QRVersion
    {
        Auto = 0,
        Version03 = 3
    }
}

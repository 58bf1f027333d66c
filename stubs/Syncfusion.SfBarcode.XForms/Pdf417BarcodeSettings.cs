// Stand-in for the Syncfusion.SfBarcode.XForms.Pdf417 namespace, which the app names only in a
// using directive: one settings type so that the namespace exists.
namespace Syncfusion.SfBarcode.XForms.Pdf417
{
    public class Pdf417BarcodeSettings : SymbologySettings
    {
    }
}

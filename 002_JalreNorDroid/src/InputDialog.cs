/*
 * Wraps an Android alert dialog holding one password-style text field, so the shared code can ask
 * the user for a value. Init must run first: it creates the builder and the field. Title, message
 * and buttons go to the builder until the first Show, which creates the dialog and drops the
 * builder. After that, title and message go to the live dialog, and callers get the typed text
 * through the yes button's callback.
 */
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Android.Views;
using Android.Text;
using Android.Text.Method;
using JalreNor.Droid;
using Java.Lang;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Xamarin.CommunityToolkit.Extensions;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Gestures;
using Android.Text.Style;

namespace JalreNor.Droid
{
    public class InputDialog : IInputDialog, System.IDisposable
    {
        AlertDialog.Builder _alertDialogBuilder;
        AlertDialog _alertDialog;
        /// <summary>
        /// Set by Dispose so that its own dismiss is not reported as a user dismissal.
        /// </summary>
        bool _notDismissedByUser;

        public EditText Input; 
        public void Init()
        {
            _alertDialogBuilder = new AlertDialog.Builder(MainActivity._singleton);
            Input = new EditText(MainActivity._singleton);
            // The password variation hides the typed characters.
            Input.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
            var frameLayout = new FrameLayout(MainActivity._singleton);
            var layoutParms = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Margins are in pixels and keep the field 20 px in from each side of the dialog.
            layoutParms.LeftMargin = 20;
            layoutParms.RightMargin = 20;
            Input.LayoutParameters = layoutParms;
            frameLayout.AddView(Input);
            _alertDialogBuilder.SetView(frameLayout);
        }

        public void SetTitle(string text)
        {
            if (_alertDialogBuilder != null)
                _alertDialogBuilder.SetTitle(text);
            else 
                _alertDialog.SetTitle(text);
        }

        public void SetText(string text)
        {
            if (_alertDialogBuilder != null)
                _alertDialogBuilder.SetMessage(text);
            else
                _alertDialog.SetMessage(text);
        }

        public void SetValue(string textValue)
        {
            Input.Text = textValue;
        }

        /// <summary>
        /// Works on the builder only, so buttons must be set before the first Show. The callback
        /// receives the field's text as it is at click time.
        /// </summary>
        public void SetYesButton(string text, System.Action<string> action = null)
        {
            _alertDialogBuilder.SetPositiveButton(text, delegate {
                action?.Invoke(Input.Text);
            });
        }

        public void SetNoButton(string text, System.Action action = null)
        {
            _alertDialogBuilder.SetNegativeButton(text, delegate {
                action?.Invoke();
            });
        }

        public void Show()
        {
            if (_alertDialogBuilder != null)
            {
                _alertDialog = _alertDialogBuilder.Show();
                _alertDialogBuilder = null;
            }
            else
                _alertDialog.Show();
        }

        public void Hide()
        {
            _alertDialog?.Hide();
        }

        /// <summary>
        /// Needs the dialog created by Show. The handler skips the action when Dispose caused the
        /// dismissal.
        /// </summary>
        public void OnDismissedByUser(System.Action action)
        {
            _alertDialog.DismissEvent += delegate {
                if (!_notDismissedByUser)
                {
                    action();
                }
            };
        }

        public void Dispose()
        {
            _notDismissedByUser = true;
            _alertDialog?.Dismiss();
        }
    }       
}

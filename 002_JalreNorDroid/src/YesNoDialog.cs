/*
 * Wraps an Android alert dialog with a title, a message and yes and no buttons for the shared
 * code. The constructor creates the builder, and title, message and buttons go to it before Show.
 * Show creates and shows the dialog on the UI thread. Callbacks registered for a user dismissal
 * before then are held until that dialog exists.
 */
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Android.Views;
using JalreNor.Droid;
using Java.Lang;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace JalreNor.Droid
{
    public  class YesNoDialog : IYesNoDialog, System.IDisposable
    {
        AlertDialog.Builder _alertDialogBuilder;
        AlertDialog _alertDialog;
        /// <summary>
        /// Set by Dispose so that its own dismiss does not run the user-dismiss callbacks.
        /// </summary>
        bool _notDismissedByUser;
        /// <summary>
        /// Dismiss callbacks registered before Show created the dialog, combined into one delegate.
        /// </summary>
        System.Action _pendingDismissedByUser;

        public YesNoDialog()
        {
            _alertDialogBuilder = new AlertDialog.Builder(MainActivity._singleton);
        }

        public void SetTitle(string text)
        {
            if( _alertDialogBuilder != null)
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

        /// <summary>
        /// Works on the builder only, so buttons must be added before Show.
        /// </summary>
        public void SetYesButton(string text, System.Action action = null)
        {
            _alertDialogBuilder.SetPositiveButton(text, (sender, e) =>  action?.Invoke());
        }

        public void SetNoButton(string text, System.Action action = null)
        {
            _alertDialogBuilder.SetNegativeButton(text, (sender, e) => action?.Invoke());
        }

        public void Show()
        {
            var activity = MainActivity._singleton;
            activity.RunOnUiThread(() => {
                // If the activity is finishing or destroyed, no dialog is created, so _alertDialog
                // stays null and pending callbacks stay queued.
                if (activity.IsFinishing || activity.IsDestroyed)
                    return;
                _alertDialog = _alertDialogBuilder.Create();
                var pending = _pendingDismissedByUser;
                _pendingDismissedByUser = null;
                if (pending != null)
                    OnDismissedByUser(pending);
                Utils.ShowDialog(activity, _alertDialog);
            });
        }

        public void Hide()
        {
            _alertDialog?.Hide();
        }

        /// <summary>
        /// Needs _alertDialog, which Show assigns later on the UI thread. While it is still null,
        /// the action is kept and attached once Show creates the dialog.
        /// </summary>
        public void OnDismissedByUser(System.Action action)
        {
            if (_alertDialog == null)
            {
                _pendingDismissedByUser += action;
                return;
            }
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

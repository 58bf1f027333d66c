// Stand-in for AndroidX AppCompat (AppCompatActivity, AppCompatDelegate, AlertDialog): a dialog
// that keeps its title, message, items, view and buttons; shown dialogs are listed in
// StandInDevice.Dialogs, and a host answers them with ClickPositive, ClickNegative or ClickItem.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }

    public static class AppCompatDelegate
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public class AlertDialog : Java.Lang.Object
    {
        EventHandler<DialogClickEventArgs> _positive;
        EventHandler<DialogClickEventArgs> _negative;
        EventHandler<DialogClickEventArgs> _itemClick;
        bool _shown;

        AlertDialog(Builder builder)
        {
            Title = builder.Title;
            Message = builder.Message;
            View = builder.View;
            Items = builder.Items;
            PositiveButtonText = builder.PositiveText;
            NegativeButtonText = builder.NegativeText;
            _positive = builder.Positive;
            _negative = builder.Negative;
            _itemClick = builder.ItemClick;
        }

        public event EventHandler DismissEvent;

        public string Title { get; private set; }

        public string Message { get; private set; }

        public View View { get; }

        /// <summary>
        /// The list of choices, or null.
        /// </summary>
        public IReadOnlyList<string> Items { get; }

        /// <summary>
        /// The button's text, or null when the dialog has no such button.
        /// </summary>
        public string PositiveButtonText { get; }

        public string NegativeButtonText { get; }

        public bool IsShowing { get; private set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void Show()
        {
            _shown = true;
            IsShowing = true;
            StandInDevice.DialogShown(this, true);
        }

        /// <summary>
        /// Takes the dialog off the screen without dismissing it.
        /// </summary>
        public void Hide()
        {
            IsShowing = false;
            StandInDevice.DialogShown(this, false);
        }

        /// <summary>
        /// Closes a shown dialog and raises DismissEvent; a dialog not shown is left as it is.
        /// </summary>
        public void Dismiss()
        {
            if (!_shown)
            {
                return;
            }
            _shown = false;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Host side: the user taps the positive button; its handler runs, then the dialog closes.
        /// </summary>
        public void ClickPositive()
        {
            Click(_positive, -1);
        }

        /// <summary>
        /// Host side: the user taps the negative button.
        /// </summary>
        public void ClickNegative()
        {
            Click(_negative, -2);
        }

        /// <summary>
        /// Host side: the user taps the item at that index.
        /// </summary>
        public void ClickItem(int which)
        {
            Click(_itemClick, which);
        }

        void Click(EventHandler<DialogClickEventArgs> handler, int which)
        {
            handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            internal string Title { get; private set; }

            internal string Message { get; private set; }

            internal View View { get; private set; }

            internal IReadOnlyList<string> Items { get; private set; }

            internal string PositiveText { get; private set; }

            internal string NegativeText { get; private set; }

            internal EventHandler<DialogClickEventArgs> Positive { get; private set; }

            internal EventHandler<DialogClickEventArgs> Negative { get; private set; }

            internal EventHandler<DialogClickEventArgs> ItemClick { get; private set; }

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                View = view;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                Items = items;
                ItemClick = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                PositiveText = text;
                Positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                NegativeText = text;
                Negative = handler;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

/*
 * Base for bindable objects. It raises INotifyPropertyChanged events, carries a shared IsLoading
 * busy flag, and offers a SetProperty helper. Both OnPropertyChanged and SetProperty take the
 * caller's member name by default, so a call from inside a setter names that property
 * automatically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace JalreNor
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the current one under the default
        /// comparer, or when validateValue rejects it. For example, with a validator (old, value)
        /// =&gt; value &gt;= 0 and a new value of -1, the store is left unchanged. On success it
        /// stores the value, runs onChanged before notifying, and returns true.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null,
            Func<T, T, bool> validateValue = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

/*
 * Gives a list view model one way to load its items: the refresh command and Start both call
 * RefeshAsync, which awaits the overridable GetItemsAsync and swaps in a new Items collection.
 * IsRefreshing also guards against re-entry, so a refresh requested while one is running returns
 * at once. Stop clears the busy flags, and a failed load only sets IsError while the previous
 * items stay in place.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// Base abstract for a view model that holds a list of items to show.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseListViewModel<T> : BaseViewModel
    {
        /// <summary>
        /// The field is static in a generic class, so each closed type such as
        /// BaseListViewModel&lt;string&gt; gets its own lock, shared by all instances of that type.
        /// </summary>
        protected readonly static object ItemsSyncRoot = new object();

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set => this.SetProperty(ref _isRefreshing, value);
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            private set => this.SetProperty(ref _refreshCommand, value);
        }

        private ObservableCollection<T> _items;
        public ObservableCollection<T> Items
        {
            get => _items;
            private set
            {
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;
                OnItemsChanged();
                this.OnPropertyChanged();
            }
        }

        #region Constructor

        public BaseListViewModel() : base()
        {
            // Errors from GetItemsAsync are caught inside RefeshAsync and reported through
            // IsError, not through this command.
            RefreshCommand = new Command(async () => await RefeshAsync().ConfigureAwait(false));
        }

        #endregion

        #region Abstract Implementation

        /// <summary>
        /// This method should be overriden to provide the items for the list.
        /// </summary>
        /// <returns>A task used to get an array of items of type T</returns>
        protected virtual Task<T[]> GetItemsAsync()
        {
            // A null result makes RefeshAsync keep the current Items, so a subclass that does not
            // override this never fills the list.
            return Task.FromResult<T[]>(null);
        }

        #endregion

        protected void OnItemsChanged()
        {
            OnPropertyChanged(nameof(Items));
        }

        #region Life Cycle Methods

        public override void Start()
        {
            base.Start();

            // The load runs on the thread pool, and Start returns without waiting for it.
            Task.Run(async () =>
            {
                await this.RefeshAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public override void Stop()
        {
            // Clearing IsRefreshing also lets the next RefeshAsync call get past its guard.
            IsLoading = IsRefreshing = false;

            base.Stop();
        }

        #endregion

        public async Task RefeshAsync()
        {
            if (this.IsRefreshing)
            {
                return;
            }

            try
            {
                this.IsRefreshing = true;
                this.IsLoading = false;

                // Because of ConfigureAwait(false), the rest of this method, including the Items
                // setter and its change notices, may run off the UI thread.
                var items = await GetItemsAsync().ConfigureAwait(false);

                if (items != null)
                {
                    lock (ItemsSyncRoot)
                    {
                        // A new collection replaces the old one instead of being edited in place,
                        // so bindings see one Items change rather than one event per item.
                        Items = new ObservableCollection<T>(items);
                    }
                }

                // IsError is cleared only on success. An exception sets IsError and leaves Items
                // as they were.
                this.IsError = false;
            }
            catch (Exception)
            {
                this.IsError = true;
            }
            finally
            {
                this.IsLoading = this.IsRefreshing = false;
            }
        }
    }
}

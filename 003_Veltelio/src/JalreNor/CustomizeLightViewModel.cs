/*
 * A view model listing light controls that wraps each dimmer and each on/off switch from CCManager
 * in a child view model. Each list is sorted by trimmed friendly name. The underlying devices are
 * also registered in ModelControllerObjects, and Start and Stop are passed on to every child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalreNor {
    public class CustomizeLightViewModel : BaseLightViewModel {

        /// <summary>
        /// Filled once in the constructor. The setter compares by Equals, so assigning the same
        /// collection raises nothing.
        /// </summary>
        ObservableCollection<LightDimmerViewModel> _Dimmers = new ObservableCollection<LightDimmerViewModel>();
        public ObservableCollection<LightDimmerViewModel> Dimmers {
            set {
                if (!Equals(Dimmers, value)) {
                    _Dimmers = value;
                    OnPropertyChanged(nameof(Dimmers));
                }
            }
            get {
                return _Dimmers;
            }
        }

        ObservableCollection<LightOnOffSwitchViewModel> _OnOffSwitchs = new ObservableCollection<LightOnOffSwitchViewModel>();
        public ObservableCollection<LightOnOffSwitchViewModel> OnOffSwitchs {
            set {
                if (!Equals(OnOffSwitchs, value)) {
                    _OnOffSwitchs = value;
                    OnPropertyChanged(nameof(OnOffSwitchs));
                }
            }
            get {
                return _OnOffSwitchs;
            }
        }


        #region Init & Cleanup
        
        public CustomizeLightViewModel() {

            ModelControllerObjects.AddRange(CCManager?.Dimmers);
            ModelControllerObjects.AddRange(CCManager?.OnOffSwitchs);

            // Trimming means names that differ only in surrounding spaces sort side by side. Null
            // names give null keys, which the default string ordering places first. Each child
            // receives this view model as its parent.
            CCManager?.Dimmers?
                .OrderBy(d => d.FriendlyName?.Trim())
                .ForEach(dimmer =>
                    Dimmers.Add(new LightDimmerViewModel(this, dimmer)));

            CCManager?.OnOffSwitchs?
                .OrderBy(d => d.FriendlyName?.Trim())
                .ForEach(onoffswitch =>
                    OnOffSwitchs.Add(new LightOnOffSwitchViewModel(this, onoffswitch)));
        }

        #endregion


        #region ViewModel Lifetime

        /// <summary>
        /// base.Start runs before the children start, and Stop reverses the order by stopping the
        /// children before base.Stop.
        /// </summary>
        public override void Start() {
            base.Start();

            OnOffSwitchs?.ForEach(onoffswitch => onoffswitch.Start());
            Dimmers?.ForEach(dimmer => dimmer.Start());
        }


        public override void Stop() {
            OnOffSwitchs?.ForEach(onoffswitch => onoffswitch.Stop());
            Dimmers?.ForEach(dimmer => dimmer.Stop());

            base.Stop();
        }

        #endregion
    }
}

/*
 * Drives a chained login. Credentials yield a token, the token yields the project list, and a
 * project yields its zones that carry a patient signal alarm. The zone and panel type are then
 * persisted with the token before navigating to the lock page. Each step focuses the Picker passed
 * in from the view, so the user moves straight on to the next choice. The constructor prefills
 * username, site and hostname from the first stored TempLogin row. IsLoading blocks re-entry and
 * drives the busy state. ProjectData.Global carries the token and the chosen project between
 * steps.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;

using Veltelio;
using Veltelio.UnityWebService.Client;

using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace JalreNor
{
    public class LoginViewModel : BaseViewModel
    {
        public Project SelectedProject
        {
            get
            {
                return _selectedProject;
            }

            set
            {
                if (Equals(_selectedProject, value))
                {
                    return;
                }
                _selectedProject = value;
                OnPropertyChanged(nameof(SelectedProject));
            }
        }

        public Zone SelectedZone
        {
            get
            {
                return _selectedZone;
            }

            set
            {
                if (Equals(_selectedZone, value))
                {
                    return;
                }
                _selectedZone = value;
                OnPropertyChanged(nameof(SelectedZone));
            }
        }
        public System.Collections.Generic.IEnumerable<Project> Projects
        {
            get => _projects;
            set
            {
                if (Equals(Projects, value))
                {
                    return;
                }
                _projects = value;
                OnPropertyChanged(nameof(Projects));
            }
        }
        public System.Collections.Generic.List<Zone> Zones
        {
            get => _zones;
            set
            {
                if (Equals(Zones, value))
                {
                    return;
                }
                _zones = value;
                OnPropertyChanged(nameof(Zones));
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                {
                    return;
                }

                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string Hostname
        {
            get
            {
                return _hostname;
            }

            set
            {
                if (string.Equals(_hostname, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hostname = value;
                OnPropertyChanged(nameof(Hostname));
            }
        }

        public string Sitename
        {
            get
            {
                return _sitename;
            }

            set
            {
                if (string.Equals(_sitename, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sitename = value;
                OnPropertyChanged(nameof(Sitename));
            }
        }
        public string Telephone
        {
            get => _telephone;

            set
            {
                if (string.Equals(_telephone, value, StringComparison.Ordinal))
                {
                    return;
                }

                _telephone = value;
                OnPropertyChanged(nameof(Telephone));
            }
        }

        private Project _selectedProject;
        private Zone _selectedZone;
        private System.Collections.Generic.IEnumerable<Project> _projects;
        private System.Collections.Generic.List<Zone> _zones;

        private string _username;

        private string _password;

        private string _hostname;

        private string _sitename;
        private string _telephone;

        /// <summary>
        /// Sitename is optional. A whitespace-only value in any of the three required fields counts
        /// as missing.
        /// </summary>
        private bool IsReadyForLogin()
        {
            return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Hostname);
        }

        /// <summary>
        /// Resolved through DependencyService on every read.
        /// </summary>
        public string DeviceId => DependencyService.Get<IDeviceDetails>().DeviceId();

        public LoginViewModel()
        {
            // Runs without being awaited. Because of ConfigureAwait(false), the setters and their
            // change notifications run on a pool thread.
            Task.Run(async () =>
            {
                TempLogin templogin = await DbHelper.Connection.Table<TempLogin>().FirstOrDefaultAsync().ConfigureAwait(false);
                if (templogin == null)
                    return;
                Username = templogin.Username;
                // The password is never prefilled, so it must always be typed again.
                Password = null;
                Sitename = templogin.Site;
                Hostname = templogin.Hostname;
            });
        }

        public ICommand LoginCommand => new Command<Picker>(async picker =>
        {
            // The IsLoading check drops repeated taps while a login is in flight.
            if (IsLoading || !IsReadyForLogin())
            {
                return;
            }

            IsLoading = true;

            if (Hostname.StartsWith("http://"))
                Hostname = Hostname.Substring("http://".Length);
            else if (Hostname.StartsWith("https://"))
                Hostname = Hostname.Substring("https://".Length);

            Token token;
            try
            {
                // A null Sitename is sent as an empty string. The device id, OS version and
                // platform identify the panel to the token endpoint. The returned token becomes
                // the base of App.Client.
                token = await new Veltelio.WebClient(Hostname.Trim(), null, false).AppTokensClient.GetToken(Hostname.Trim(), Username.Trim(), Password.Trim(), (Sitename ?? string.Empty).Trim(), Utils.AppVersion(), null, DependencyService.Get<IDeviceDetails>().DeviceId(), DeviceInfo.VersionString, Device.RuntimePlatform, "WallPanelG2");
                App.Client = new JalreNorClient(token);
            }
            catch (Exception e)
            {
                IsLoading = false;

                // Maps failures to messages. A 401 status gives the user/password text and a 500
                // status gives the server error text. An HttpRequestException wrapping a TLS trust
                // failure gives the SSL message. Anything else shows the raw exception message.
                ApiException exception = e as ApiException;
                if (exception?.StatusCode == 401)
                {
                    DisplayMessage(AppResources.LoginFail, AppResources.LoginFailUserPassText);
                }
                else if (exception?.StatusCode == 500)
                {
                    DisplayMessage(AppResources.LoginFail, AppResources.LoginFail500Text);
                }
                else if (e is HttpRequestException httpEx && httpEx.InnerException is WebException webEx && webEx.Status == WebExceptionStatus.TrustFailure)
                {
                    DisplayMessage(AppResources.SSLFail, AppResources.SSLFailText);
                }
                else DisplayMessage(AppResources.LoginFail, e.Message);

                return;
            }

            try
            {
                // If AppClient is null, the awaited value is null. Awaiting it throws, and the
                // catch below reports that as a login failure.
                System.Collections.Generic.IEnumerable<Project> projects = await AppClient?.GetProjectsAsync();
                Projects = projects;
                // The token is stored globally only when at least one project came back. The
                // project picker then gets focus so the user can choose one.
                if (Projects != null && Projects.Any())
                {
                    ProjectData.Global.Token = token;
                    picker.Focus();
                }
            }
            catch (Exception e)
            {
                IsLoading = false;

                DisplayMessage(AppResources.LoginFail, e.Message);
                return;
            }

            // Clears IsLoading on the successful path; both failure paths clear it themselves
            // before returning.
            IsLoading = false;

        });

        /// <summary>
        /// Lets each entry's return key move focus to the next field given as the command
        /// parameter.
        /// </summary>
        public ICommand EntryReturnCommand => new Command<View>(view =>
        {
            view.Focus();
        });
        /// <summary>
        /// Loads the selected project's details, then keeps only the zones whose ControllerObjects
        /// hold an Alarm of type PatientSignalAlarmState. For example, a project with three zones
        /// where only one has such an alarm yields a one-item Zones list. The zone picker is then
        /// focused.
        /// </summary>
        public async Task OnProjectSelected(Picker picker)
        {
            if (SelectedProject == null)
            {
                return;
            }

            try
            {
                IsLoading = true;

                Token token = ProjectData.Global.Token;
                await AppClient.GetProjectDetailsAsync(SelectedProject);
                Zones = SelectedProject.Zones.Values.Where(z => z.ControllerObjects.OfType<Alarm>().Where(a => a.AlarmType == AlarmType.PatientSignalAlarmState).Any()).ToList();
                if (Zones.Any())
                {
                    picker.Focus();
                }
            }
            catch (Exception ex)
            {
                DisplayMessage(AppResources.LoginFail, ex.Message);
            }
            finally
            {
                // The finally block clears IsLoading whether the details loaded or failed.
                IsLoading = false;
            }

        }
        /// <summary>
        /// A null selection does nothing. Otherwise focus moves on to the next picker.
        /// </summary>
        public void OnZoneSelected(Picker picker)
        {
            if (SelectedZone == null)
            {
                return;
            }

            picker.Focus();
        }
        /// <summary>
        /// Maps the chosen localized label to a WallPanelType. A label that matches none of the
        /// three leaves App.PanelType unchanged. The token, project id, zone id and panel type (as
        /// an int) are then saved through DbHelper before navigating to the lock page. Any failure,
        /// including a null SelectedZone, is shown as a login failure.
        /// </summary>
        public async Task OnTypeSelected(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            try
            {
                IsLoading = true;

                Token token = ProjectData.Global.Token;
                // The project is stored globally before the database write, so it is set even if
                // that write fails.
                ProjectData.Global.Project = SelectedProject;
                if (type == AppResources.Inside)
                {
                    App.PanelType = WallPanelType.Inside;
                }
                else if (type == AppResources.Outside)
                {
                    App.PanelType = WallPanelType.Outside;
                }
                else if (type == AppResources.HCWC)
                {
                    App.PanelType = WallPanelType.HcWc;
                }


                await DbHelper.RefreshDbToken(token, SelectedProject.Id, SelectedZone.Id, (int)App.PanelType);

                App.NavigateToLockPage();
                IsLoading = false;
            }
            catch (Exception ex)
            {
                DisplayMessage(AppResources.LoginFail, ex.Message);
            }
            finally
            {
                IsLoading = false;
            }

        }
    }
}

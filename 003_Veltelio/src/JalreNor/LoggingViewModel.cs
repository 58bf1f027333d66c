/*
 * Shows the in-memory back log newest first, copies a tapped entry to the clipboard, and exports
 * logs to a file for sharing. Items is rebuilt from BackLog.BackLogList on every read.
 * DownloadLogsCommand copies the device log file into the download folder, writes the back log in
 * its original order into a minute-stamped file, and opens the share sheet for that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalreNor
{
    public class LoggingViewModel : BaseViewModel
    {
        private string _selectedItem;

        public LoggingViewModel()
        {
        }

        /// <summary>
        /// Each read returns a new reversed copy, so reversing it later leaves BackLog.BackLogList
        /// in its original order.
        /// </summary>
        public List<string> Items => BackLog.BackLogList.AsEnumerable().Reverse().ToList();

        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (string.Equals(_selectedItem, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                // A null value only clears the selection and stops here. This is also how the
                // recursive reset further down ends.
                if (_selectedItem == null)
                {
                    return;
                }

                OnPropertyChanged(nameof(Items));
                // The clipboard write runs on a pool thread and is not awaited.
                Task.Run(() => Clipboard.SetTextAsync(value));
                // Resetting to null re-enters this setter and clears the list selection, so the
                // same entry can be tapped again.
                SelectedItem = null;
            }
        }

        public ICommand ViewDeviceLogCommand => new Command(async () =>
        {
            string logsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PanelDevice.log");
            if (!File.Exists(logsPath))
                return;
            File.ReadAllText(logsPath);
        });

        public ICommand DownloadLogsCommand => new Command(async () =>
        {
            string logsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PanelDevice.log");
            // Android uses the folder from Utils.BaseUrl.DownloadDirectory(), and other platforms
            // use Documents. A null or empty folder means nothing is exported.
            string folderDownloadPath = Device.RuntimePlatform == Device.Android ? Utils.BaseUrl.DownloadDirectory() : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(folderDownloadPath))
                return;
            string targetFile = Path.Combine(folderDownloadPath, "PanelDevice.log.txt");
            // The file name is a date and hour-minute stamp, then " - ", then PanelDevice.log.txt.
            // Exports in different minutes therefore get separate files.
            string fileName = DateTime.Now.ToString($"yyyy-MM-dd HHmm{" - "}") + $"{"PanelDevice.log.txt"}";
            string timePath = Path.Combine(folderDownloadPath, fileName);
            try
            {
                if (File.Exists(logsPath))
                {
                    // File.Copy throws if the target already exists, so any earlier copy is
                    // deleted first. File.Delete does nothing for a missing file.
                    File.Delete(targetFile);
                    File.Copy(logsPath, targetFile);
                }
                // The file is appended to below, so an export from the same minute is removed
                // first rather than extended.
                File.Delete(timePath);
                List<string> reverselist = Items;
                // Items is newest first, so this reversal writes the entries oldest first.
                reverselist.Reverse();
                string contents = string.Join(Environment.NewLine, reverselist.ToArray());
                File.AppendAllText(timePath, contents);
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = timePath,
                    File = new ShareFile(timePath)
                });
            }
            catch (Exception)
            {
                // Any failure in copying, writing or sharing ends with the generic failure
                // message.
                DisplayMessage(AppResources.Fail);
            }
        });

        public ICommand ReportLogCommand => new Command(async () =>
        {
            List<string> backLogs = BackLog.BackLogList;
            // Returns while another operation holds IsLoading or when the back log has no entries.
            if (IsLoading || backLogs?.Count <= 0)
            {
                return;
            }

            IsLoading = true;

            IsLoading = false;
        });
    }
}

/*
 * Declares contracts for asset streams, battery state, base URL and download directory, device
 * identity, input and yes/no dialogs, locale, media playback and native system control, plus the
 * touch event delegate and touch action enum.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace JalreNor
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    /// <summary>
    /// Declaration order fixes the underlying values, Entered at 0 through Cancelled at 5.
    /// </summary>
    public enum TouchActionType { Entered, Pressed, Moved, Released, Exited, Cancelled };

    public interface IAssetStream
    {
        Stream GetAssetStream(string fileName);
    }

    /// <summary>
    /// Values as Android's battery status extra reports them, so the platform value casts directly.
    /// </summary>
    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 };

    /// <summary>
    /// Unlike BatteryStatus, values start at zero, so Unknown is also what an unassigned
    /// PowerSource field holds.
    /// </summary>
    public enum PowerSource { Unknown, Battery, Ac, Usb, Wireless };

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        BatteryStatus Status { get; }
        PowerSource PowerSource { get; }
    }

    public interface IBaseUrl
    {
        string Get();
        string DownloadDirectory();
    }

    public interface IDeviceDetails
    {
        string DeviceId();
        string Build();
    }

    public interface IInputDialog
    {
        void Init();
        void SetTitle(string text);
        void SetText(string text);
        void SetValue(string textValue);
        /// <summary>
        /// The yes handler receives a string while the no handler takes none; both handlers are
        /// optional and default to null.
        /// </summary>
        void SetYesButton(string text, Action<string> action = null);
        void SetNoButton(string text, Action action = null);
        void Show();
        void Hide();
        void OnDismissedByUser(Action action);
        /// <summary>
        /// A plain member: neither dialog interface extends IDisposable, so a using statement
        /// cannot wrap one.
        /// </summary>
        void Dispose();
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }

    public interface IMedia
    {
        /// <summary>
        /// Volume is read as a float but set through an int level.
        /// </summary>
        float MediaVolume { get; }

        int MediaMaxVolume { get; }

        void SetMediaVolume(int level);

        void StartPlaying(string mediaFile, bool isLooping);

        void StopPlaying();
    }

    public interface INativeService
    {
        void InstallApk(string filePath);
        void SetSystemVisibilityOff();
        int Brightness { get; set; }
        bool BrightnessAuto { get; set; }
        void WakeLockScreenOn();
        void WakeLockScreenOff();

        /// <summary>
        /// The command is passed as a string array, with an optional subCommand that defaults to
        /// null.
        /// </summary>
        bool ExecCommand(string[] command, string subCommand = null);
        void QuitApp();
    }

    public interface IYesNoDialog
    {
        void SetTitle(string text);
        void SetText(string text);
        void SetYesButton(string text, Action action = null);
        void SetNoButton(string text, Action action = null);
        void Show();
        void Hide();
        void OnDismissedByUser(Action action);
        void Dispose();
    }
}

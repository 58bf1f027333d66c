// Stand-in for Acr.UserDialogs (shared part): toasts. UserDialogs.Instance shows none; it keeps
// the last toast asked for.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ToastRecorder();
    }

    /// <summary>
    /// <see cref="UserDialogs.Instance"/>: shows nothing, keeps the last toast.
    /// </summary>
    public class ToastRecorder : IUserDialogs
    {
        public ToastConfig LastToast { get; private set; }

        public void Toast(ToastConfig config)
        {
            LastToast = config;
        }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
    }

    public enum ToastPosition
    {
        Bottom,
        Top
    }
}

// Stand-in for Android.Media (Mono.Android): AudioManager over the stand-in device's music volume,
// and MediaPlayer, which plays nothing but keeps whether it plays and loops.
using Android.Content;
using Android.StandIn;

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    [global::System.Flags]
    public enum VolumeNotificationFlags
    {
        // The head passes 0 (no UI, no sound).
    }

    /// <summary>
    /// Only the music stream is modelled: StandInDevice.MusicVolume out of MusicMaxVolume.
    /// </summary>
    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager()
        {
        }

        public int GetStreamVolume(Stream streamType)
        {
            return StandInDevice.MusicVolume;
        }

        public int GetStreamMaxVolume(Stream streamType)
        {
            return StandInDevice.MusicMaxVolume;
        }

        /// <summary>
        /// Sets the volume, kept within 0 and the maximum.
        /// </summary>
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            StandInDevice.MusicVolume = global::System.Math.Max(0, global::System.Math.Min(index, StandInDevice.MusicMaxVolume));
        }
    }

    /// <summary>
    /// Only the music stream is modelled, so the attributes carry nothing.
    /// </summary>
    public sealed class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder SetLegacyStreamType(Stream streamType)
            {
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }

    /// <summary>
    /// A player of one raw resource. Live players are in StandInDevice.MediaPlayers; a sound plays
    /// until it is stopped.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        MediaPlayer()
        {
        }

        public bool IsPlaying { get; private set; }

        public bool Looping { get; set; }

        /// <summary>
        /// A player for the raw resource; null for id 0, which names no resource.
        /// </summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            if (resid == 0)
            {
                return null;
            }
            var player = new MediaPlayer();
            StandInDevice.PlayerLive(player, true);
            return player;
        }

        public void SetAudioAttributes(AudioAttributes attributes)
        {
        }

        public void SetOnCompletionListener(IOnCompletionListener listener)
        {
        }

        public void Start()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Reset()
        {
            IsPlaying = false;
            Looping = false;
        }

        public void Release()
        {
            IsPlaying = false;
            StandInDevice.PlayerLive(this, false);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}

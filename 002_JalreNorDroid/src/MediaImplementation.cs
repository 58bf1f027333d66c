/*
 * Plays the app's built-in alert sounds and controls the music stream volume. StartPlaying and
 * StopPlaying share one lock and one MediaPlayer field. Starting first stops and releases any
 * current player. The object registers itself as completion listener, and a finished non-looping
 * sound releases its player there. Progress and errors are written to BackLog and the Android log.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Provider;
using Android.Util;
using JalreNor.Droid;

namespace JalreNor.Droid
{
    public class MediaImplementation : Java.Lang.Object, IMedia, MediaPlayer.IOnCompletionListener
    {
        AudioManager _audioManager;
#pragma warning disable CS0618
        MediaPlayer _mediaPlayer;
#pragma warning restore CS0618
        /// <summary>
        /// Lock object shared by StartPlaying and StopPlaying.
        /// </summary>
        static Object lockerMediaPlayer;

        public MediaImplementation() {
            BackLog.AddDebugBackLog("MediaImplementation.MediaImplementation(): start");
            lockerMediaPlayer = new Object();
            _audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            BackLog.AddDebugBackLog("MediaImplementation.MediaImplementation(): end");
        }

        public float MediaVolume
        {
            get
            {
                BackLog.AddDebugBackLog("MediaImplementation.MediaVolume: start");
                // Returns the current music-stream volume index, from 0 up to MediaMaxVolume.
                return _audioManager.GetStreamVolume(Stream.Music);
            }
        }

        public int MediaMaxVolume
        {
            get
            {
                BackLog.AddDebugBackLog("MediaImplementation.MediaMaxVolume: start");
                return _audioManager.GetStreamMaxVolume(Stream.Music);
            }
        }

        public void SetMediaVolume(int level)
        {
            BackLog.AddDebugBackLog("MediaImplementation.SetMediaVolume: start");
            // Flags of 0 set the volume without showing the system volume UI.
            _audioManager.SetStreamVolume(Stream.Music, level, 0);
            BackLog.AddDebugBackLog("MediaImplementation.SetMediaVolume: end");
        }

#pragma warning disable CS0618
        public void StartPlaying(string mediaFile, bool isLooping)
        {
            BackLog.AddDebugBackLog("MediaImplementation.StartPlaying: start");
            lock (lockerMediaPlayer)
            {
                // The caller already holds the lock here, so the unlocked helper is used.
                StopPlayingImpl();

                try
                {
                    int resID = 0;
                    // Names match case-insensitively: EMERGENCY or STATE select a raw resource,
                    // and any other name leaves the ID at 0.
                    switch (mediaFile.ToUpperInvariant()) 
                    {
                        case "EMERGENCY":
                            resID = Resource.Raw.emergency_siren_short_1;
                            break;
                        case "STATE":  // See also start_siren_switch_on
                            resID = Resource.Raw.start_siren_switch_on;
                            break;
                        default:
                            break;
                    }
                    _mediaPlayer = MediaPlayer.Create(global::Android.App.Application.Context, resID);
                    try
                    {
                        // Routes playback through the legacy music stream so the volume set by
                        // SetMediaVolume applies. A failure here is ignored, and playback
                        // continues with the default attributes.
                        _mediaPlayer.SetAudioAttributes(new AudioAttributes.Builder()
                            .SetLegacyStreamType(Stream.Music)
                            .Build());
                    }
                    catch
                    {
                        // ignored
                    }

                    _mediaPlayer.Start();
                }
                catch (Java.Lang.Exception ex)
                {
                    Log.Error("action", "Error mediaplayer" + ex);
                    BackLog.AddBackLogError("MediaImplementation.startPlaying - Exception: " + ex.Message);
                    // On a Java exception the method returns before setting looping and the
                    // completion listener.
                    return;
                }

                // Looping is set after Start. A looping player does not raise completion, so it
                // keeps playing until StopPlaying.
                _mediaPlayer.Looping = isLooping;
                _mediaPlayer.SetOnCompletionListener(this);
                BackLog.AddDebugBackLog("MediaImplementation.startPlaying: end");
            }
        }
#pragma warning restore CS0618

        public void StopPlaying()
        {
            lock (lockerMediaPlayer) {
                StopPlayingImpl();
            }
        }

        /// <summary>
        /// Must be called while holding the lock. Stops the player, waits for it to report not
        /// playing, then resets, releases and clears the field.
        /// </summary>
        void StopPlayingImpl()
        {
            Log.Debug("action", "Stop playing ");
            BackLog.AddDebugBackLog("MediaImplementation.stopPlaying: start");
            BackLog.AddDebugBackLog("MediaImplementation.stopPlaying _mediaPlayer:" + (_mediaPlayer == null ? "Is Null" : (_mediaPlayer.IsPlaying ? "Is Playing" : "is Not playing")));
            
            try
            {
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Looping = false;
                    if (_mediaPlayer.IsPlaying)
                    {
                        BackLog.AddDebugBackLog("Mediaplayer was playing");
                    }
                    _mediaPlayer.Stop();
                    int playerStopTryTimes = 0;
                    // Polls up to 10 times with 200 ms waits, so it moves on after at most about
                    // 2000 ms even if the player still reports playing.
                    while (_mediaPlayer.IsPlaying)
                    {
                        Wait(200);
                        playerStopTryTimes++;
                        if (playerStopTryTimes >= 10)
                        {
                            break;
                        }
                        BackLog.AddDebugBackLog(string.Format("Waiting for player to stop playing - waited {0} ms", playerStopTryTimes * 200));
                    }
                    _mediaPlayer.Reset();
                    _mediaPlayer.Release();
                    _mediaPlayer = null;
                }
            }
            catch { /* ignore */ }
            BackLog.AddDebugBackLog("MediaImplementation.StopPlaying: end");
        }

        #region IOnCompletionListener implementation

        /// <summary>
        /// Called by the player when a non-looping sound ends. It releases that player and clears
        /// the field, so the next StopPlaying finds nothing to stop.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            BackLog.AddDebugBackLog("MediaImplementation.onCompletion: Beginning");
            try {
                mp.Reset();
                mp.Release();
                _mediaPlayer = null;
            } 
            catch (Java.Lang.Exception ex)
            {
                BackLog.AddDebugBackLog("MediaImplementation.OnCompletion Exception: " + ex.Message);    
            }

            BackLog.AddDebugBackLog("MediaImplementation.onComplion: end");
        }
        #endregion
    }
}

/*
 * Reads the device's battery state for the shared code. Each property asks Android for the latest
 * battery-changed broadcast and reads integer extras from it. It then turns them into a charge
 * percentage, a charging status or a power source. No receiver is kept between calls, so every
 * read is a fresh snapshot, and two properties read one after the other can disagree if the state
 * changes in between.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;
using Android.Hardware;
using AndroidX.AppCompat.App;
using Android.Graphics;
using Android.Views;
using Android.Telephony;
using JalreNor.Droid;
using R = Android.Resource;
using Android.Util;
using Java.Util;
using Android.OS;
using PowerManager = Android.OS.PowerManager;
using Android.Provider;
using Uri = Android.Net.Uri;
using Java.Interop;
using Android.Media;
using Android.Views.Animations;
using FFImageLoading.Gif;
using Byte = System.Byte;
using Android.Graphics.Drawables;
using AndroidX.Core.App;
using Process = Java.Lang.Process;
using Runtime = Java.Lang.Runtime;
using static Android.Manifest;
using AndroidX.Core.OS;

namespace JalreNor.Droid
{
    public class BatteryImplementation : IBattery
    {
        public BatteryImplementation() { }
        /// <summary>
        /// Percentage of charge, rounded down: level 37 on scale 50 gives floor(3700 / 50) = 74.
        /// </summary>
        public int RemainingChargePercent
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    using (var battery = Application.Context.RegisterReceiver(null, filter))
                    {
                        var level = battery.GetIntExtra(BatteryManager.ExtraLevel, -1);
                        var scale = battery.GetIntExtra(BatteryManager.ExtraScale, -1);
                        return (int)Math.Floor(level * 100D / scale);
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Any plug type reported as AC, USB or wireless wins over the raw status, so a phone that
        /// is plugged in and reports Full returns Charging. Only when unplugged is the raw status
        /// passed through. Codes outside the five listed values, including -1 when the extra is
        /// missing, end as Unknown.
        /// </summary>
        public BatteryStatus Status
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    using (var battery = Application.Context.RegisterReceiver(null, filter))
                    {
                        var status = (BatteryStatus)battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                        var isCharging = status == BatteryStatus.Charging || status == BatteryStatus.Full;

                        // how are we charging?
                        var chargePlug = (BatteryPlugged)battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                        var usbCharge = chargePlug == BatteryPlugged.Usb;
                        var acCharge = chargePlug == BatteryPlugged.Ac;
#pragma warning disable CA1416
                        var wirelessCharge = chargePlug == BatteryPlugged.Wireless;
#pragma warning restore CA1416

                        // Overwrites the status-based value: from here, charging means only that
                        // one of the three plug types was detected.
                        isCharging = usbCharge || acCharge || wirelessCharge;

                        if (isCharging)
                        {
                            return BatteryStatus.Charging;
                        }
                        else
                        {
                            switch (status)
                            {
                                case BatteryStatus.Charging:
                                    return BatteryStatus.Charging;
                                case BatteryStatus.Discharging:
                                    return BatteryStatus.Discharging;
                                case BatteryStatus.Full:
                                    return BatteryStatus.Full;
                                case BatteryStatus.NotCharging:
                                    return BatteryStatus.NotCharging;
                                case BatteryStatus.Unknown:
                                    return BatteryStatus.Unknown;
                            }
                        }

                        // Shouldn't be hit
                        return BatteryStatus.Unknown;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same plug-type test as Status. Unplugged gives Battery; otherwise the matching
        /// plug type is returned, checked in the order AC, USB, wireless.
        /// </summary>
        public PowerSource PowerSource
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    using (var battery = Application.Context.RegisterReceiver(null, filter))
                    {
                        var status = (BatteryStatus)battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                        var isCharging = status == BatteryStatus.Charging || status == BatteryStatus.Full;

                        // how are we charging?
                        var chargePlug = (BatteryPlugged)battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                        var usbCharge = chargePlug == BatteryPlugged.Usb;
                        var acCharge = chargePlug == BatteryPlugged.Ac;
#pragma warning disable CA1416
                        var wirelessCharge = chargePlug == BatteryPlugged.Wireless;
#pragma warning restore CA1416

                        isCharging = usbCharge || acCharge || wirelessCharge;

                        // are we charging?
                        if (!isCharging)
                            return PowerSource.Battery;

                        if (acCharge)
                            return PowerSource.Ac;
                        if (usbCharge)
                            return PowerSource.Usb;
#pragma warning restore CA1416
                        if (wirelessCharge)
                            return PowerSource.Wireless;
#pragma warning restore CA1416

                        // Shouldn't be hit
                        return PowerSource.Unknown;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}

// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init, which
// installs the platform services Xamarin.Forms needs off-device, Forms.SetFlags, and
// ExportRendererAttribute.
using System;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Android.StandIn;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Sets Device.PlatformServices (main looper dispatch, timers, named sizes, "Android"),
        /// Device.Info and the idiom from the stand-in screen, registers the system resources
        /// provider in DependencyService, and registers the renderers the app exports.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            // Xamarin.Forms.Xaml holds the resource loader that style sheets use; it must be loaded
            // before DependencyService first looks through the assemblies.
            _ = typeof(Xaml.StaticExtension).Assembly;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new StandInDeviceInfo();
            var smallestWidth = Math.Min(StandInDevice.ScreenWidthPixels, StandInDevice.ScreenHeightPixels) / StandInDevice.ScreenDensity;
            Device.SetIdiom(smallestWidth >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

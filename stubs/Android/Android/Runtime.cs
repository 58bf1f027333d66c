// Stand-in for Android.Runtime (Mono.Android): the attribute the head carries, and
// ResourceIdManager.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On a device this copies the app's resource ids into its libraries' Resource classes;
        /// the stand-in libraries have none, so there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

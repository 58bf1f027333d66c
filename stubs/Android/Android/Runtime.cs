// Stand-in for Android.Runtime (Mono.Android): the attributes the head and its Resource designer
// carry, and ResourceIdManager.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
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

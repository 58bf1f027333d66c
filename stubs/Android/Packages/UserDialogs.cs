// Stand-in for Acr.UserDialogs' Android part: UserDialogs.Init(activity). The UserDialogs class
// itself is the shared part's, in stubs/Packages (one type cannot live in two assemblies the head
// sees), so Init is added to it as a static extension member (C# 14). The shared part's default
// Instance keeps the toasts, which is all a stand-in activity shows of them.
using Android.App;

namespace Acr.UserDialogs
{
    public static class UserDialogsAndroid
    {
        extension(UserDialogs)
        {
            public static void Init(Activity activity)
            {
            }
        }
    }
}

/*
 * Opens a named file from the app's Android assets as a readable stream.
 */
using System.IO;
using Android.App;
using JalreNor.Droid;

namespace JalreNor.Droid
{
    public class AssetStreamImplementation : IAssetStream
    {
        public Stream GetAssetStream(string fileName)
        {
            return Application.Context.Assets.Open(fileName);
        }
    }
}

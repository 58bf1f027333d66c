// Stand-in for Xamarin.Essentials Share, ShareFileRequest and ShareFile: sharing a file. There is
// no share target off the device, so a request for an existing file completes with nothing shared;
// a missing file fails as it does on the device.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (!File.Exists(request.File.FullPath))
            {
                throw new FileNotFoundException("File to share not found.", request.File.FullPath);
            }

            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

/*
 * Reads a URL into memory in 64 KB blocks. After each block it reports a DownloadBytesProgress
 * that pairs the bytes kept so far with the Content-Length header.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalreNor
{
    /// <summary>
    /// How far a download has come; PercentComplete runs from 0 to 100.
    /// </summary>
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(long bytesReceived, long totalBytes)
        {
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public long BytesReceived { get; }

        public long TotalBytes { get; }

        /// <summary>
        /// Reading 32768 of 131072 bytes gives 25. With TotalBytes at 0 the result stays 0, which
        /// avoids dividing by zero.
        /// </summary>
        public float PercentComplete => TotalBytes > 0 ? 100f * BytesReceived / TotalBytes : 0;
    }

    public static class DownloadHelper
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Downloads the file, reporting progress after each block read; a failed answer throws.
        /// </summary>
        public static async Task<byte[]> CreateDownloadTask(string url, System.Action<DownloadBytesProgress> progress, CancellationToken cancellationToken)
        {
            // ResponseHeadersRead lets GetAsync return as soon as the headers arrive, so the loop
            // below reads the body in blocks instead of waiting for all of it to be buffered
            // first.
            using (var httpClient = new HttpClient())
            using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                // When the server sends no Content-Length, the total becomes 0, and every progress
                // report then shows 0 percent.
                var totalBytes = response.Content.Headers.ContentLength ?? 0;
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var data = new MemoryStream())
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        // data.Length is the running total. If every read fills the buffer, a
                        // 200000-byte body reports at 65536, 131072, 196608 and 200000.
                        progress?.Invoke(new DownloadBytesProgress(data.Length, totalBytes));
                    }

                    return data.ToArray();
                }
            }
        }
    }
}

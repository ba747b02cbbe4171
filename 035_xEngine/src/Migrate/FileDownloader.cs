using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AsyncTypes;

namespace FileDownloader
{
    public enum DownloadState
    {
        None,
        Complete,
        Error
    };

    /// <summary>
    /// Downloads a file over HTTP, reporting Start, Work (bytes total and done), Stop, or Error.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Gets url_ into destination_ (its folder is created); false when the server does not
        /// answer within timeout_, answers with an error, or the download is cancelled.
        /// </summary>
        public async Task<bool> StartDownload(string url_, string destination_, CancellationToken token_, TimeSpan timeout_, Action<State, string, long, long> progress_)
        {
            try
            {
                using (var client = new HttpClient { Timeout = timeout_ })
                using (var response = await client.GetAsync(url_, HttpCompletionOption.ResponseHeadersRead, token_))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? -1;
                    progress_?.Invoke(AsyncTypes.State.Start, string.Empty, total, 0);

                    string dir = Path.GetDirectoryName(Path.GetFullPath(destination_));
                    Directory.CreateDirectory(dir);
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(destination_))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token_)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read, token_);
                            done += read;
                            progress_?.Invoke(AsyncTypes.State.Work, string.Empty, total, done);
                        }
                    }
                }
                progress_?.Invoke(AsyncTypes.State.Stop, string.Empty, 0, 0);
                return true;
            }
            catch (Exception ex)
            {
                progress_?.Invoke(AsyncTypes.State.Error, "Download of " + url_ + " failed: " + ex.Message, 0, 0);
                return false;
            }
        }
    }
}

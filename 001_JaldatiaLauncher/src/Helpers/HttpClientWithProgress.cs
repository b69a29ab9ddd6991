/*
 * Streams one HTTP response body into a file and passes whole-number percentages to a callback.
 * Both public constructors reduce the progress target to that callback: a ProgressDto labelled as
 * downloading, or a ProgressStep's SetPercentage.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using Jaldatia.Launcher.Dtos;

namespace Jaldatia.Launcher.Helpers;

/// <summary>
/// Downloads one file to disk and reports the percentage received.
/// </summary>
public class HttpClientWithProgress
{
    private readonly string _downloadUrl;
    private readonly string _destinationFilePath;
    private readonly Action<int> _reportPercentage;

    public HttpClientWithProgress(string downloadUrl, string destinationFilePath, ProgressDto progress)
        : this(downloadUrl, destinationFilePath, percentage => progress.SetProgress(percentage, UiLabels.Downloading))
    {
    }

    public HttpClientWithProgress(string downloadUrl, string destinationFilePath, ProgressStep step)
        : this(downloadUrl, destinationFilePath, step.SetPercentage)
    {
    }

    private HttpClientWithProgress(string downloadUrl, string destinationFilePath, Action<int> reportPercentage)
    {
        _downloadUrl = downloadUrl;
        _destinationFilePath = destinationFilePath;
        _reportPercentage = reportPercentage;
    }

    /// <summary>
    /// Returns false when the server has no such file; other failures throw and leave no file.
    /// </summary>
    public async Task<bool> StartDownload()
    {
        using var httpClient = new HttpClient { Timeout = TimeSpan.FromHours(1) };
        // Reading only the headers first lets the body be streamed in chunks, so progress can be
        // reported while it arrives.
        using var response = await httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead);
        // A 404 returns false before any file is created.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
        response.EnsureSuccessStatusCode();

        // When the server sends no length, every chunk reports 0, and only the final 100 follows.
        var totalBytes = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync();
        try
        {
            await using var destination = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            var buffer = new byte[81920];
            long received = 0;
            var lastPercentage = -1;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                // Integer division truncates. For example, 81,920 of 1,000,000 bytes gives 8192000
                // / 1000000 = 8.
                var percentage = totalBytes > 0 ? (int)(received * 100 / totalBytes.Value) : 0;
                // Reporting only a changed percentage keeps several chunks within one percent from
                // calling the callback repeatedly.
                if (percentage != lastPercentage)
                {
                    lastPercentage = percentage;
                    _reportPercentage(percentage);
                }
            }
        }
        catch
        {
            // A partial file would pass for a finished download on the next start.
            File.Delete(_destinationFilePath);
            throw;
        }
        // Reached only after the whole stream is written. It may repeat 100 if the last chunk
        // already reported it.
        _reportPercentage(100);
        return true;
    }
}

/*
 * Installs one version from a zip archive. It downloads code_build.zip from the branch folder of
 * the download URL into the application directory, unless a non-empty copy is already there. It
 * then extracts the archive into the version folder, unblocks executables on Windows, deletes the
 * zip, and prunes installed versions to the set given at construction. Progress shows the download
 * percentage first, then fixed 100% stages labelled Updating, Finished and Launching. A failed
 * download returns false, while errors during extraction or deletion propagate.
 */
using System.IO.Compression;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Managers;

public class ZipVersionInstaller : IVersionInstaller
{
    private readonly string _downloadUrl;
    private readonly string _branch;
    private readonly string _applicationDirectory;
    private readonly string _versionPath;
    private readonly string _zipFileName;
    private readonly ILocalVersionManager _localVersionManager;
    private readonly IReadOnlyCollection<SemanticVersion> _currentVersions;

    public ZipVersionInstaller(string downloadUrl, string branch, string applicationDirectory, string versionPath, string applicationCode, string buildVersion, ILocalVersionManager localVersionManager, IReadOnlyCollection<SemanticVersion> currentVersions)
    {
        _downloadUrl = downloadUrl;
        _branch = branch;
        _applicationDirectory = applicationDirectory;
        _versionPath = versionPath;
        // Example: code RM with build 1.4.2 gives RM_1.4.2.zip, fetched from
        // downloadUrl/branch/RM_1.4.2.zip.
        _zipFileName = applicationCode + "_" + buildVersion + ".zip";
        _localVersionManager = localVersionManager;
        _currentVersions = currentVersions;
    }

    private string ZipFileWithFullPath => Path.Combine(_applicationDirectory, _zipFileName);

    private string DownloadUrl => $"{_downloadUrl}/{_branch}/{_zipFileName}";

    private void EnsureFolderExists(string dir)
    {
        if (!Directory.Exists(dir))
        {
            Logger.Info("Folder created : " + dir);
            Directory.CreateDirectory(dir);
        }
    }

    public async Task<bool> DownloadAndInstall(SemanticVersion version, ProgressDto progressDto)
    {
        Logger.Info($"Starting download : {DownloadUrl}");

        EnsureFolderExists(_applicationDirectory);

        // A non-empty zip already present is reused without downloading; a zero-length file is
        // downloaded again.
        if (File.Exists(ZipFileWithFullPath) && new FileInfo(ZipFileWithFullPath).Length > 0)
        {
            Logger.Info($"No download needed. Zip already downloaded to: {ZipFileWithFullPath}");
        }
        else
        {
            var tracker = new ProgressTracker(progressDto.SetProgress);
            var downloadStep = tracker.Add(UiLabels.Downloading, weight: 100);

            var httpClient = new HttpClientWithProgress(DownloadUrl, ZipFileWithFullPath, downloadStep);
            var downloaded = await httpClient.StartDownload();
            if (!downloaded)
            {
                Logger.Info($"Download failed: {DownloadUrl}");
                return false;
            }

            await Task.Delay(100);
            // Unblock-File removes the downloaded-from-the-internet mark from the zip.
            MarkAsSafe(ZipFileWithFullPath);
            await Task.Delay(100);

            Logger.Info($"Download finished and saved to: {ZipFileWithFullPath}");
        }

        Logger.Info($"Starting extract of {ZipFileWithFullPath} to folder {_versionPath}");
        EnsureFolderExists(_versionPath);

        progressDto.SetProgress(100, UiLabels.Updating);
        await Task.Delay(100);
        // Overwriting lets a repeated run extract over a partly populated version folder.
        ZipFile.ExtractToDirectory(ZipFileWithFullPath, _versionPath, true);
        progressDto.SetProgress(100, UiLabels.Finished);
        await Task.Delay(100);

        // Only executables directly in the version folder are unblocked; nested ones are not.
        var allFiles = Directory.GetFiles(_versionPath, "*.exe", SearchOption.TopDirectoryOnly);
        foreach (var file in allFiles)
        {
            MarkAsSafe(file);
        }

        progressDto.SetProgress(100, UiLabels.Launching);
        await Task.Delay(100);
        Logger.Info($"Extract finished");

        // Reached only after a successful extract. If extraction throws, the zip stays and the
        // next call reuses it.
        File.Delete(ZipFileWithFullPath);
        Logger.Info($"File deleted : {ZipFileWithFullPath}");

        // Removes every installed version folder outside the set supplied at construction; an
        // empty set leaves all of them.
        _localVersionManager.PruneInstalledVersions(_currentVersions);

        return true;
    }

    /// <summary>
    /// Acts only on Windows and waits for PowerShell to exit. Any failure is logged and ignored, so
    /// installation continues.
    /// </summary>
    private void MarkAsSafe(string filePath)
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var psi = new ProcessStartInfo("powershell", $"-Command \"Unblock-File -Path '{EscapeForSingleQuotes(filePath)}'\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                Logger.Info($"Marking file as safe: {filePath}");
                Process.Start(psi)?.WaitForExit();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Could not mark file as safe: " + filePath, ex);
        }
    }

    /// <summary>
    /// Example: a path containing it's becomes it''s inside the single-quoted -Path argument, since
    /// $0$0 repeats each matched quote.
    /// </summary>
    private static string EscapeForSingleQuotes(string value)
    {
        // PowerShell treats these characters as single quotes; doubling them keeps them literal.
        return Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0");
    }
}

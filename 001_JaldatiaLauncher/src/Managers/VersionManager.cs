using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Managers
{
    /// <summary>
    /// In the AppData local folder, a JALDATIA folder will be created, 
    /// and below that folder the ApplicationCode folder (e.g. RCT)
    /// and below that all versions that are required by tenants of a certain application will be stored.
    /// </summary>
    public class VersionManager
    {
        private const string ZipExtension = ".zip";
        private readonly string _applicationCode, _versionPrefix, _versionName, _downloadUrl;

        public VersionManager(string buildVersion, string applicationCode, string downloadUrl)
        {
            _applicationCode = applicationCode;
            _versionPrefix = $"{applicationCode}_";
            _versionName = _versionPrefix + buildVersion;
            _downloadUrl = downloadUrl;

            var appDirFull = Path.GetFullPath(AppDir);
            var versionDirFull = Path.GetFullPath(Path.Combine(appDirFull, _versionName));
            if (!string.Equals(Path.GetDirectoryName(versionDirFull), appDirFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Build version '{buildVersion}' does not resolve to a folder inside {appDirFull}", nameof(buildVersion));
            }
        }

        /// <summary>
        /// Returns the full path to the Application folder where the zip and version is stored
        /// </summary>
        private string AppDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JALDATIA", _applicationCode);

        /// <summary>
        /// Returns the name of the zip file
        /// </summary>
        private string ZipName => _versionName + ZipExtension;

        /// <summary>
        /// Returns the full path including the file of the zip file
        /// </summary>
        private string ZipFileWithFullPath => Path.Combine(AppDir, ZipName);

        /// <summary>
        /// Returns the root where the downloadURL is pointed to, so the file location can be constructed
        /// </summary>
        private string DownloadUrl => _downloadUrl + ZipName;

        /// <summary>
        /// The full path to the version folder where the version should be installed to
        /// </summary>
        public string VersionPath => Path.Combine(AppDir, _versionName);

        /// <summary>
        /// Returns true if the archive does exist
        /// </summary>
        public bool DoesVersionExist()
        {
            if (!Directory.Exists(VersionPath)) return false;
            
            var directory = new DirectoryInfo(VersionPath);
            // Version Path can exist without containing any files, in such a case, we require to still attempt to redownload it.
            if (directory.GetFileSystemInfos().Length == 0) return false;

            return true;
        }

        /// <summary>
        /// Ensures the given <paramref name="dir"/> will be created, so it does exists for sure
        /// </summary>
        /// <param name="dir"></param>
        public void EnsureFolderExists(string dir)
        {
            if (Directory.Exists(dir)) return;

            Logger.Info("Folder created : " + dir);
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Downloads the content and saves it to the Version directory along with the zip file named the same as the version
        /// </summary>
        /// <param name="progressDto"></param>
        public async Task Download(ProgressDto progressDto)
        {
            Logger.Info("Starting download : " + DownloadUrl);

            EnsureFolderExists(AppDir);

            if (File.Exists(ZipFileWithFullPath) && new FileInfo(ZipFileWithFullPath).Length > 0)
            {
                return;
            }

            var httpClient = new HttpClientWithProgress(DownloadUrl, ZipFileWithFullPath, progressDto);
            if (!await httpClient.StartDownload())
            {
                throw new InvalidOperationException("Version not found at " + DownloadUrl + ".");
            }

            await Task.Delay(100); //let the progress ui update before finishing off

            MarkAsSafe(ZipFileWithFullPath);

            await Task.Delay(100); //let the progress ui update before finishing off

            Logger.Info("Download finished and saved to  : " + ZipFileWithFullPath);
        }

        /// <summary>
        /// Extracts the content of the downloaded zip file and copies the content to the Version directory
        /// </summary>
        /// <param name="progressDto"></param>
        public async Task Extract(ProgressDto progressDto)
        {
            Logger.Info($"Starting extract of {ZipFileWithFullPath} to folder {VersionPath}");

            EnsureFolderExists(VersionPath);

            progressDto.SetProgress(100, "Updating");
            await Task.Delay(100);

            ZipFile.ExtractToDirectory(ZipFileWithFullPath, VersionPath, overwriteFiles: true);

            progressDto.SetProgress(100, "Finished");
            await Task.Delay(100);

            // try to unblock the extracted files, should be executed most of the time
            foreach (var file in Directory.GetFiles(VersionPath, "*.exe", SearchOption.TopDirectoryOnly))
            {
                MarkAsSafe(file);
            }

            progressDto.SetProgress(100, "Launching");
            await Task.Delay(100);

            Logger.Info("Extract finished");

            // Delete Zip after Success
            File.Delete(ZipFileWithFullPath);
            Logger.Info("File deleted : " + ZipFileWithFullPath);
        }

        private void MarkAsSafe(string filePath)
        {
            try
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return;
                }

                var escapedPath = filePath.Replace("'", "''");
                var psi = new ProcessStartInfo("powershell", $"-Command \"Unblock-File -Path '{escapedPath}'\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                Logger.Info("Marking file as safe: " + filePath);
                Process.Start(psi)?.WaitForExit();
            }
                
            catch
            {
                //ignore
            }
        }

        public void CleanupPreviousVersions(IEnumerable<string> currentBuildVersions)
        {
            if (currentBuildVersions == null)
            {
                throw new ArgumentNullException(nameof(currentBuildVersions));
            }

            if (!Directory.Exists(AppDir))
            {
                Logger.Info($"App folder {AppDir} does not exist yet, skipping cleanup");
                return;
            }

            var keep = new HashSet<string>(
                currentBuildVersions
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => _versionPrefix + x), //  ensure prefix format
                StringComparer.OrdinalIgnoreCase);

            if (keep.Count == 0)
            {
                Logger.Info($"No buildversions were passed to CleanupPreviousVersions, so aborting the cleanup");
                return;
            }

            Logger.Info($"CleanupPreviousVersions started with active {keep.Count} version(s) of the tenants : {string.Join(" - ", keep)}");

            // All directories that start with "Prefix_"
            var versions = Directory.GetDirectories(AppDir, _versionPrefix + "*", SearchOption.TopDirectoryOnly);

            Logger.Info($"Found {versions.Length} installed version(s) in {_applicationCode} folder : {string.Join(" - ", versions.Select(Path.GetFileName))}");
            var cleanupCount = 0;

            foreach (var dir in versions)
            {
                var folderName = Path.GetFileName(dir); // e.g. "RCT_4.42.100"
                if (!keep.Contains(folderName))
                {
                    try
                    {
                        Directory.Delete(dir, recursive: true);
                        Logger.Info("Deleted version that is no longer used: " + dir);
                        cleanupCount++;
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"Failed to delete directory {dir}: {e.Message}");
                        throw;
                    }
                }
            }

            Logger.Info($"CleanupPreviousVersions finished, {cleanupCount} old version(s) deleted");
        }
    }
}

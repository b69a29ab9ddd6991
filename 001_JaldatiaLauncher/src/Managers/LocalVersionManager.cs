/*
 * Manages the on-disk layout of installed versions and cached packages under one application
 * directory. Each version lives in a folder named by the application code, a hyphen and the
 * version. Packages sit in a packages subfolder named code-version-full.nupkg or
 * code-version-delta.nupkg. The class lists what is installed or cached, builds paths for new
 * versions and packages, and deletes whatever is not in a retention set. Deletion failures are
 * logged and swallowed, so a locked folder or file stays until a later prune. A null retention set
 * throws, and an empty one deletes nothing.
 */
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Managers;

public class LocalVersionManager : ILocalVersionManager
{
    private readonly string _applicationDirectory;
    private readonly string _applicationCode;
    /// <summary>
    /// For code RM the prefix is "RM-"; every version folder and package name begins with it.
    /// </summary>
    private readonly string _versionPrefix;
    private readonly string _packagesDir;

    public LocalVersionManager(string applicationDirectory, string applicationCode)
    {
        _applicationDirectory = applicationDirectory;
        _applicationCode = applicationCode;
        _versionPrefix = applicationCode + "-";
        _packagesDir = Path.Combine(applicationDirectory, "packages");
    }

    public string ApplicationDirectory => _applicationDirectory;

    /// <summary>
    /// The folder name uses the version's ToString form. Listing and pruning parse the text after
    /// the prefix back into a version.
    /// </summary>
    public string GetVersionPath(SemanticVersion version)
    {
        return Path.Combine(_applicationDirectory, $"{_versionPrefix}{version}");
    }

    /// <summary>
    /// Creates the packages folder as a side effect, so callers can write to the returned path
    /// directly.
    /// </summary>
    public string GetFullPackagePath(SemanticVersion version)
    {
        Directory.CreateDirectory(_packagesDir);
        return Path.Combine(_packagesDir, $"{_versionPrefix}{version}-full.nupkg");
    }

    public string GetDeltaPackagePath(SemanticVersion version)
    {
        Directory.CreateDirectory(_packagesDir);
        return Path.Combine(_packagesDir, $"{_versionPrefix}{version}-delta.nupkg");
    }

    /// <summary>
    /// Returns a bare file name, not a path.
    /// </summary>
    public string GetBaseManifestFileName(SemanticVersion version)
    {
        return $"{_versionPrefix}{version}-base.json";
    }

    /// <summary>
    /// Returns an empty list when the application directory is missing. Matching folders whose
    /// remainder does not parse, such as RM-notes, are skipped.
    /// </summary>
    public List<SemanticVersion> GetInstalledVersions()
    {
        var versions = new List<SemanticVersion>();
        if (!Directory.Exists(_applicationDirectory))
        {
            return versions;
        }

        foreach (var directory in Directory.GetDirectories(_applicationDirectory, _versionPrefix + "*", SearchOption.TopDirectoryOnly))
        {
            var name = Path.GetFileName(directory);
            if (SemanticVersion.TryParse(name.Substring(_versionPrefix.Length), out var version) && version != null)
            {
                versions.Add(version);
            }
        }

        return versions;
    }

    /// <summary>
    /// Maps each version to its full package file. Only files whose parsed id equals the
    /// application code, ignoring case, are kept; files for another code and names that do not
    /// parse are logged and skipped.
    /// </summary>
    public Dictionary<SemanticVersion, string> GetCachedFullPackages()
    {
        var result = new Dictionary<SemanticVersion, string>();
        if (!Directory.Exists(_packagesDir))
        {
            return result;
        }

        foreach (var file in Directory.GetFiles(_packagesDir, "*-full.nupkg", SearchOption.TopDirectoryOnly))
        {
            if (TryParsePackageFileName(file, out var packageId, out var version, out var isDelta) && !isDelta &&
                string.Equals(packageId, _applicationCode, StringComparison.OrdinalIgnoreCase))
            {
                result[version] = file;
            }
            else
            {
                Logger.Info($"Skipping cached package: {Path.GetFileName(file)}");
            }
        }

        return result;
    }

    public bool UpdateExeExists()
    {
        return File.Exists(Path.Combine(_applicationDirectory, "Update.exe"));
    }

    /// <summary>
    /// Removes only the full package of that version; delta packages are left to
    /// PruneCachedPackages.
    /// </summary>
    public void DeleteCachedPackage(SemanticVersion version)
    {
        if (GetCachedFullPackages().TryGetValue(version, out var file))
        {
            TryDeleteFile(file);
        }
    }

    /// <summary>
    /// Deletes every version folder not in the set. The empty-set check means an empty retention
    /// list can never wipe all installed versions.
    /// </summary>
    public void PruneInstalledVersions(IEnumerable<SemanticVersion> versionsToRetain)
    {
        if (versionsToRetain == null)
        {
            throw new ArgumentNullException(nameof(versionsToRetain));
        }

        if (!Directory.Exists(_applicationDirectory))
        {
            Logger.Info($"Application directory {_applicationDirectory} does not exist yet, skipping installed-version prune");
            return;
        }

        var retentionSet = new HashSet<SemanticVersion>(versionsToRetain);
        if (retentionSet.Count == 0)
        {
            Logger.Info("No versions were passed to PruneInstalledVersions, aborting");
            return;
        }

        Logger.Info($"PruneInstalledVersions retaining {retentionSet.Count} version(s): {string.Join(", ", retentionSet)}");
        PruneVersionDirectories(retentionSet);
    }

    /// <summary>
    /// Deletes every delta package of this code, plus every full package whose version is not
    /// retained. Unparseable files and files of other codes stay.
    /// </summary>
    public void PruneCachedPackages(IEnumerable<SemanticVersion> versionsToRetain)
    {
        if (versionsToRetain == null)
        {
            throw new ArgumentNullException(nameof(versionsToRetain));
        }

        if (!Directory.Exists(_packagesDir))
        {
            Logger.Info($"Packages directory {_packagesDir} does not exist yet, skipping package prune");
            return;
        }

        var retentionSet = new HashSet<SemanticVersion>(versionsToRetain);
        if (retentionSet.Count == 0)
        {
            Logger.Info("No versions were passed to PruneCachedPackages, aborting");
            return;
        }

        Logger.Info($"PruneCachedPackages retaining {retentionSet.Count} version(s): {string.Join(", ", retentionSet)}");
        foreach (var file in Directory.GetFiles(_packagesDir, "*.nupkg", SearchOption.TopDirectoryOnly))
        {
            if (ShouldDeletePackage(file, retentionSet))
            {
                TryDeleteFile(file);
            }
        }
    }

    /// <summary>
    /// Only successful deletions are counted toward the summary log.
    /// </summary>
    private void PruneVersionDirectories(HashSet<SemanticVersion> retentionSet)
    {
        var candidates = Directory.GetDirectories(_applicationDirectory, _versionPrefix + "*", SearchOption.TopDirectoryOnly);
        Logger.Info($"Found {candidates.Length} installed version(s): {string.Join(", ", candidates.Select(Path.GetFileName))}");

        var deleted = 0;
        foreach (var directory in candidates)
        {
            if (ShouldDeleteVersionDirectory(directory, retentionSet))
            {
                if (TryDeleteDirectory(directory))
                {
                    deleted++;
                }
            }
        }

        if (deleted > 0)
        {
            Logger.Info($"Pruned {deleted} obsolete version(s)");
        }
    }

    /// <summary>
    /// Example with prefix RM- and set {1.2.0}: RM-1.1.0 gives true, RM-1.2.0 gives false, and both
    /// RM-notes and any name without the prefix give false. The prefix check ignores case.
    /// </summary>
    internal bool ShouldDeleteVersionDirectory(string directory, HashSet<SemanticVersion> retentionSet)
    {
        var name = Path.GetFileName(directory);
        if (!name.StartsWith(_versionPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!SemanticVersion.TryParse(name.Substring(_versionPrefix.Length), out var version) || version == null)
        {
            return false;
        }

        return !retentionSet.Contains(version);
    }

    /// <summary>
    /// Delta packages are always deleted once they parse and match the code, whatever their
    /// version.
    /// </summary>
    internal bool ShouldDeletePackage(string file, HashSet<SemanticVersion> retentionSet)
    {
        if (!TryParsePackageFileName(file, out var packageId, out var version, out var isDelta))
        {
            return false;
        }

        if (!string.Equals(packageId, _applicationCode, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (isDelta)
        {
            return true;
        }

        return !retentionSet.Contains(version);
    }

    /// <summary>
    /// Outputs are reset first so they hold defined values on every false return. Example:
    /// RM-1.2.0-beta-delta.nupkg loses its extension and the -delta suffix, leaving RM-1.2.0-beta.
    /// The id is the text before the first hyphen (RM), and the version is 1.2.0-beta, so
    /// hyphenated prerelease tags stay in the version.
    /// </summary>
    private static bool TryParsePackageFileName(string file, out string packageId, out SemanticVersion version, out bool isDelta)
    {
        packageId = string.Empty;
        version = null;
        isDelta = false;

        var name = Path.GetFileNameWithoutExtension(file);
        isDelta = name.EndsWith("-delta", StringComparison.OrdinalIgnoreCase);
        var isFull = name.EndsWith("-full", StringComparison.OrdinalIgnoreCase);
        if (!isDelta && !isFull)
        {
            return false;
        }

        var suffix = isDelta ? "-delta" : "-full";
        var stripped = name.Substring(0, name.Length - suffix.Length);
        var separator = stripped.IndexOf('-');
        if (separator < 0)
        {
            return false;
        }

        packageId = stripped.Substring(0, separator);
        return SemanticVersion.TryParse(stripped.Substring(separator + 1), out version) && version != null;
    }

    /// <summary>
    /// Recursive delete. Errors such as a file in use are logged and returned as false instead of
    /// thrown.
    /// </summary>
    private static bool TryDeleteDirectory(string directory)
    {
        try
        {
            Directory.Delete(directory, true);
            Logger.Info("Deleted obsolete version: " + Path.GetFileName(directory));
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error("Could not delete directory " + Path.GetFileName(directory) + " (will retry on next launch)", exception);
            return false;
        }
    }

    private static bool TryDeleteFile(string file)
    {
        try
        {
            File.Delete(file);
            Logger.Info("Deleted package: " + Path.GetFileName(file));
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error("Could not delete package " + Path.GetFileName(file) + " (will retry on next launch)", exception);
            return false;
        }
    }
}

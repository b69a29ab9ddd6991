/*
 * Declares the contract for local version storage: per-version path lookups, listing installed
 * versions and cached full packages keyed by version, checking for the update executable, and
 * deleting or pruning versions and cached packages.
 */
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Managers;

public interface ILocalVersionManager
{
    string ApplicationDirectory { get; }
    string GetVersionPath(SemanticVersion version);
    string GetFullPackagePath(SemanticVersion version);
    string GetDeltaPackagePath(SemanticVersion version);
    string GetBaseManifestFileName(SemanticVersion version);
    List<SemanticVersion> GetInstalledVersions();
    Dictionary<SemanticVersion, string> GetCachedFullPackages();
    bool UpdateExeExists();
    void DeleteCachedPackage(SemanticVersion version);
    /// <summary>
    /// Both prune methods take the versions to keep, not those to remove.
    /// </summary>
    void PruneInstalledVersions(IEnumerable<SemanticVersion> versionsToRetain);
    void PruneCachedPackages(IEnumerable<SemanticVersion> versionsToRetain);
}

using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Velopack;

/// <summary>
/// Provides access to Velopack package files (.nupkg).
/// </summary>
public interface IVelopackPackageProvider
{
    /// <summary>
    /// Gets the base manifest for a given version.
    /// </summary>
    Task<VelopackBaseManifest?> GetBaseManifest(SemanticVersion version);

    /// <summary>
    /// Returns the path to a full nupkg for the given version.
    /// </summary>
    Task<string?> DownloadFullPackage(SemanticVersion version, ProgressStep step);

    /// <summary>
    /// Returns the path to a delta nupkg for the given version.
    /// </summary>
    Task<string?> DownloadDeltaPackage(SemanticVersion version, ProgressStep step);
}

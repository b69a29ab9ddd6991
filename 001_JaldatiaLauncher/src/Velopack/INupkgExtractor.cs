namespace Jaldatia.Launcher.Velopack;

/// <summary>
/// Extracts content from Velopack .nupkg packages.
/// </summary>
public interface INupkgExtractor
{
    /// <summary>
    /// Extracts the app folder from a .nupkg into the destination directory.
    /// </summary>
    void ExtractAppFolder(string nupkgPath, string destDir);

    /// <summary>
    /// Extracts the update executable from a .nupkg into the destination directory.
    /// </summary>
    void ExtractUpdateExe(string nupkgPath, string destDir);
}

namespace Jaldatia.Launcher.Velopack;

/// <summary>
/// Invokes the update executable to combine packages.
/// </summary>
public interface IUpdateExeRunner
{
    /// <summary>
    /// Patches the base package with the delta packages into the output package.
    /// </summary>
    Task RunPatchAsync(string basePackagePath, List<string> deltaPackagePaths, string outputPackagePath);
}

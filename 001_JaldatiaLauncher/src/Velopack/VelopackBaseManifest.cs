namespace Jaldatia.Launcher.Velopack;

/// <summary>
/// The base manifest of a released version (its "-base.json" file), from which delta packages are applied.
/// </summary>
public class VelopackBaseManifest
{
}

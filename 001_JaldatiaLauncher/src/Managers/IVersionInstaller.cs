/*
 * Declares an async download-and-install of one version that returns a bool.
 */
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Managers;

public interface IVersionInstaller
{
    Task<bool> DownloadAndInstall(SemanticVersion version, ProgressDto progressDto);
}

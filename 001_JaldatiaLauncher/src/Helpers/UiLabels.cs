/*
 * Status texts used as progress labels, both for ProgressTracker steps and for direct SetProgress
 * calls.
 */
namespace Jaldatia.Launcher.Helpers;

public static class UiLabels
{
    public const string Downloading = "Downloading…";
    public const string Installing = "Installing…";
    public const string DownloadingInstaller = "Downloading installer…";
    public const string Updating = "Updating…";
    public const string Launching = "Launching…";
    public const string Finished = "Finished";
}

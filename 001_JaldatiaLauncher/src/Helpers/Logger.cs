using System.IO;

namespace Jaldatia.Launcher.Helpers;

/// <summary>
/// The launcher's log: one timestamped line per message in a file under the local application data folder.
/// </summary>
public static class Logger
{
    private static readonly object Lock = new();

    public static string LogFilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JALDATIA", "Launcher", "launcher.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Error(string message, Exception? exception) => Write("ERROR", exception == null ? message : message + Environment.NewLine + exception);

    private static void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}";
        lock (Lock)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
                File.AppendAllText(LogFilePath, line);
            }
            catch (IOException)
            {
                // logging never stops the launcher
            }
        }
    }
}

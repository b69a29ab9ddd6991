using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Jaldatia.Launcher.Shared;

/// <summary>
/// The client's start-up log: a file started anew at each start, holding the configuration the client starts with
/// and every exception that stops the start, so that a start that fails without a window can be diagnosed.
/// </summary>
public class StartupDump
{
    private static readonly string[] HiddenKeys = [LauncherConstants.TokenCache, LauncherConstants.AccountId];
    private readonly string _filePath;
    private readonly object _lock = new();

    public StartupDump(string filePath)
    {
        _filePath = filePath;
    }

    public void Initialize()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        File.WriteAllText(_filePath, $"[{DateTime.Now:O}] Start of {Environment.ProcessPath} on {Environment.MachineName} ({Environment.OSVersion})\n");
    }

    /// <summary>
    /// Writes each setting with its value; the token cache and account handed over by the launcher stay out.
    /// </summary>
    public void LogConfiguration(IConfiguration configuration)
    {
        var settings = configuration.AsEnumerable()
            .Where(x => x.Value != null && !HiddenKeys.Contains(x.Key, StringComparer.OrdinalIgnoreCase))
            .OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
            .Select(x => $"  {x.Key} = {x.Value}");
        Append("Configuration:\n" + string.Join("\n", settings));
    }

    public void LogException(Exception exception, string source) => Append($"Exception in {source}:\n{exception}");

    public void LogMessage(string source, string message) => Append($"{source}: {message}");

    private void Append(string text)
    {
        lock (_lock)
        {
            File.AppendAllText(_filePath, $"[{DateTime.Now:O}] {text}\n");
        }
    }
}

/*
 * Describes launch settings: an executable path plus configuration and property maps, with log
 * formatting.
 */
namespace Jaldatia.Launcher.Launchers;

public interface ILaunchArguments
{
	string JaldatiaExecutableWithFullPath { get; }
	public Dictionary<string, string> GetLaunchConfiguration();
	Dictionary<string, string> GetPropertiesAsDictionary();
	string GetPropertiesAsFormattedStringForLogging();
}

/*
 * Contract for components that start a launch through one parameterless call.
 */
namespace Jaldatia.Launcher.Launchers;

public interface ILauncher
{
	void Launch();
}

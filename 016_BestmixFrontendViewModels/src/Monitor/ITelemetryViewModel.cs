/*
 * Telemetry view model contract exposing only a getter-only header string.
 */
namespace Bestmix.Frontend.ViewModels.Monitor;

public interface ITelemetryViewModel
{
    string Header { get; }
}

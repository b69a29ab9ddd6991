/*
 * Caliburn.Micro screen that gives the telemetry view the fixed header "Cache".
 */
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Monitor;

public class CacheViewModel : Screen, ITelemetryViewModel
{
    public string Header => "Cache";
}

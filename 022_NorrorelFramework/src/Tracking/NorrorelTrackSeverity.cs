/*
 * Severities run from Verbose (0) to Critical (4) and are stored in a byte.
 */
namespace Norrorel.Framework.Tracking;

// map to Logging.SeverityLevel
public enum NorrorelTrackSeverity: byte
{
    Verbose,
    Information,
    Warning,
    Error,
    Critical
}

/*
 * Availability is Disabled (0), Enabled (1), or DecidedByMandatory (2), which defers to a
 * mandatory setting.
 */
namespace Bestmix.Domain.Attributes;

public enum AvailabilitySetting
{
    Disabled = 0,
    Enabled = 1,
    DecidedByMandatory = 2
}

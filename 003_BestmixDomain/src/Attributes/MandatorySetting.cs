/*
 * Mandatory state is Disabled (0), Enabled (1) or SystemMandatory (2), so the default value 0 is
 * Disabled.
 */
namespace Bestmix.Domain.Attributes;

public enum MandatorySetting
{
    Disabled = 0,
    Enabled = 1,
    SystemMandatory = 2
}

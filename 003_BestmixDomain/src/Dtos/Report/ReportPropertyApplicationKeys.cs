using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// The application setting keys the report properties name in [ReportPropertyApplicationSettingKey].
/// </summary>
public static class ReportPropertyApplicationKeys
{
    public const string UsePremix = nameof(BestmixApplicationSettingKey.UsePremix);
}

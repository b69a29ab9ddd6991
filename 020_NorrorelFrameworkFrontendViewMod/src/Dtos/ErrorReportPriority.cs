/*
 * Pairs a translate token with a bug severity; Description shows the token's translated text,
 * while Severity carries the underlying value.
 */
using Norrorel.Framework.NorrorelEnums;
using Jaldatia.CustomerService.Tfs;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos;

public class ErrorReportPriority(NorrorelTranslateToken translateToken, BugSeverity severity)
{
    public NorrorelTranslateToken TranslateToken { get; } = translateToken;
    public BugSeverity Severity { get; set; } = severity;

    public string Description => TranslateToken.TokenTranslatedValue;
}

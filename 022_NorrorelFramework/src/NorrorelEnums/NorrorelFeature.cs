using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

/// <summary>
/// The display text comes from TranslateToken, with Name as the fallback.
/// </summary>
public class NorrorelFeature : NorrorelEnum, IHasTranslateToken
{
    public NorrorelTranslateToken TranslateToken { get; set; }
}

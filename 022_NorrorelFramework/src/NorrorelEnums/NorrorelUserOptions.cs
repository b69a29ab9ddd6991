/*
 * An option type that carries only a translate token and declares no values itself.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelUserOptions : NorrorelEnum, IHasTranslateToken
{
    public NorrorelTranslateToken TranslateToken { get; set; }
}

/*
 * Abstract enum base that adds a settable plural translation token next to the inherited Name.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public abstract class NorrorelEnumWithPluralName : NorrorelEnum, IHasTranslateTokenPlural
{

    public NorrorelTranslateToken TranslateTokenPlural { get; set; }
}

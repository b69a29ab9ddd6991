/*
 * Holds a settable translate token for an object.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasTranslateToken
{
    NorrorelTranslateToken TranslateToken { get; set; }
}

/*
 * Holds a settable translate token for the plural form.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasTranslateTokenPlural
  {
    NorrorelTranslateToken TranslateTokenPlural { get; set; }
  }
}

/*
 * Holds a settable user setting category.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasUserSettingCategory
  {
    NorrorelUserSettingCategory UserSettingCategory { get; set; }
  }
}

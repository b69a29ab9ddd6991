/*
 * Pairs a settable user setting key name with a read-only typed user setting key.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasUserSettingKey 
  {
    string UserSettingKeyName { get; set; }
    NorrorelUserSettingKey UserSettingKey { get; }
  }
}

/*
 * Describes an application setting as a typed value with a data type, a settable string key, and a
 * typed application setting key.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjects.Common;

public interface IApplicationSetting : ITypedValue, IHasDataType
{
  string Key { get; set; }
  NorrorelApplicationSettingKey ApplicationSettingKey { get; }
}

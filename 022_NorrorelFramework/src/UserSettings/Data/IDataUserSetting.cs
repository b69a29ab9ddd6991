/*
 * A user setting that holds an untyped Data value described by DataType.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.UserSettings.Data
{
    public interface IDataUserSetting : IUserSetting
    {
        NorrorelDataType DataType { get; }
        object Data { get; set; }
    }
}

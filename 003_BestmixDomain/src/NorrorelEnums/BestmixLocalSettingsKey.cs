/*
 * Adds one Bestmix local settings key, whose attributes describe its value as a blob object of
 * type EquationModelSettingCollection stored under the key "LocalSettings_CNCPSSettings".
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// User setting keys used by Bestmix.
    /// </summary>
    public class BestmixLocalSettingsKey : NorrorelLocalSettingsKey
    {
        #region properties

        [DataType("BlobObject")]
        [BlobDataType(typeof(EquationModelSettingCollection))]
        [UserSettingKey("LocalSettings_CNCPSSettings")]
        public static NorrorelLocalSettingsKey CNCPSSettings;

        #endregion properties
    }
}

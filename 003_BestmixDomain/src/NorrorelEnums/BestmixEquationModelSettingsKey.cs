/*
 * Lists the four keys of equation model settings, each declared as a blob-backed value whose blob
 * type is EquationModelSettingCollection.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix related equation model setting entity keys.
    /// </summary>
    public class BestmixEquationModelSettingsKey : NorrorelEnum
    {
        /// <summary>
        /// Every key uses the same DataType and BlobDataType pair, so a new key that follows this
        /// pattern repeats both attributes.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(EquationModelSettingCollection))]
        [DefaultTranslation("Settings")]
        public static BestmixEquationModelSettingsKey Settings;

        [DataType("BlobObject")]
        [BlobDataType(typeof(EquationModelSettingCollection))]
        [DefaultTranslation("Nutrients")]
        public static BestmixEquationModelSettingsKey Nutrients;

        [DataType("BlobObject")]
        [BlobDataType(typeof(EquationModelSettingCollection))]
        [DefaultTranslation("Input parameters")]
        public static BestmixEquationModelSettingsKey InputParameters;

        /// <summary>
        /// Unlike most enum classes alongside it, this one declares no GetByName or GetAll helpers.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(EquationModelSettingCollection))]
        [DefaultTranslation("Result parameters")]
        public static BestmixEquationModelSettingsKey ResultParameters;
    }
}

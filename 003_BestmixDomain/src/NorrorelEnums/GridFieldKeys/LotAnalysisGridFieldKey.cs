using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys
{
    /// <summary>
    /// Available field keys for analysis grids
    /// </summary>
    public class LotAnalysisGridFieldKey : BestmixGridFieldKey
    {
        /// <summary>
        /// The warning and error bounds come in min and max pairs for a lot's analysis values.
        /// </summary>
        [DefaultTranslation("Min warning")]
        public static LotAnalysisGridFieldKey MinWarning;

        [DefaultTranslation("Max warning")]
        public static LotAnalysisGridFieldKey MaxWarning;

        [DefaultTranslation("Min error")]
        public static LotAnalysisGridFieldKey MinError;

        [DefaultTranslation("Max error")]
        public static LotAnalysisGridFieldKey MaxError;

        public static LotAnalysisGridFieldKey GetByName(string name)
        {
            // Looks the key up by name through the shared base lookup typed to this class.
            return GetByName<LotAnalysisGridFieldKey>(name);
        }

        public static List<LotAnalysisGridFieldKey> GetAll()
        {
            // Takes every key of this class from NorrorelEnum without filtering by domain type,
            // since none of these fields has a GridFieldSetting.
            return NorrorelEnum.GetAll<LotAnalysisGridFieldKey>();
        }
    }
}

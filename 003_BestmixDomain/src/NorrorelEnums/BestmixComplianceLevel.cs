using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Severity of a compliance result. It derives from NorrorelDomainSubType rather than NorrorelEnum
    /// and has no TranslateToken.
    /// </summary>
    public class BestmixComplianceLevel : NorrorelDomainSubType
    {
        [DefaultTranslation("Error")]
        public static BestmixComplianceLevel Error;

        [DefaultTranslation("Warning")]
        public static BestmixComplianceLevel Warning;

        /// <summary>
        /// Field names are the lookup keys, so renaming Error or Warning changes which name
        /// resolves.
        /// </summary>
        public static BestmixComplianceLevel GetByName(string name)
        {
            return GetByName<BestmixComplianceLevel>(name);
        }

        public static List<BestmixComplianceLevel> GetAll()
        {
            return GetAll<BestmixComplianceLevel>();
        }
    }
}

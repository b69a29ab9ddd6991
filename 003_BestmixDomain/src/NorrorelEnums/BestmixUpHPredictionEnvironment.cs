using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {

    /// <summary>
    /// Environments for the UpH prediction service. Unlike the unit types, this derives from
    /// NorrorelEnum and carries its own translate token, and it has no DisplaySequence or ImageName
    /// attributes.
    /// </summary>
    public class BestmixUpHPredictionEnvironment : NorrorelEnum, IHasTranslateToken {

        [DefaultTranslation("Development")]
        public static BestmixUpHPredictionEnvironment Development;

        [DefaultTranslation("Preproduction")]
        public static BestmixUpHPredictionEnvironment Preproduction;

        [DefaultTranslation("Production")]
        public static BestmixUpHPredictionEnvironment Production;

        /// <summary>
        /// Required by IHasTranslateToken. It has a public setter, so the token is assigned from
        /// outside this class.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// A name lookup, so renaming a member changes the string that resolves to it.
        /// </summary>
        public static BestmixUpHPredictionEnvironment GetByName(string name) {
            return GetByName<BestmixUpHPredictionEnvironment>(name);
        }

        public static List<BestmixUpHPredictionEnvironment> GetAll() {
            return GetAll<BestmixUpHPredictionEnvironment>();
        }
    }
}

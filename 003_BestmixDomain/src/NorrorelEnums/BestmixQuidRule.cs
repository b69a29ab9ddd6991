/*
 * Lists three rules for computing a QUID percentage. Each member's default text gives its ratio:
 * ingoing weight over total weight, rehydrated weight over total rehydrated weight, or ingoing
 * weight over evaporated weight. The class itself does not compute the ratios. Members carry
 * translate tokens, and the typed lookups forward to the base enum.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixQuidRule : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("Ingoing weight / total weight")]
        public static BestmixQuidRule IngoingWeightOverTotalWeight;

        /// <summary>
        /// The divisor here is the total rehydrated weight, so both the numerator and the
        /// denominator are on a rehydrated basis.
        /// </summary>
        [DefaultTranslation("Rehydrated weight / total rehydrated weight")]
        public static BestmixQuidRule RehydratedWeightOverTotalRehydratedWeight;

        [DefaultTranslation("Ingoing weight / evaporated weight")]
        public static BestmixQuidRule IngoingWeightOverEvaporatedWeight;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It holds the translated text shown for the rule.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region NorrorelEnum Members

        public new static BestmixQuidRule GetByName(string name)
        {
            return (BestmixQuidRule)GetByName<BestmixQuidRule>(name);
        }

        public static System.Collections.Generic.List<BestmixQuidRule> GetAll()
        {
            return GetAll<BestmixQuidRule>();
        }

        #endregion
    }
}

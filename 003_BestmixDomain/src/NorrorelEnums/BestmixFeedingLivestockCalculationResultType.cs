/*
 * Defines a translatable NorrorelEnum with a single member, BalancedMaterialsNutrients, plus typed
 * GetByName and GetAll wrappers that forward to the base generic lookups and are hidden from
 * IntelliSense.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFeedingLivestockCalculationResultType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation(@"Balanced materials and nutrients")]
        public static BestmixFeedingLivestockCalculationResultType BalancedMaterialsNutrients;

        /// <summary>
        /// Required by IHasTranslateToken; a plain auto-property with no logic, null until
        /// assigned.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }


        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFeedingLivestockCalculationResultType GetByName(string name)
        {
            return GetByName<BestmixFeedingLivestockCalculationResultType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixFeedingLivestockCalculationResultType> GetAll()
        {
            return GetAll<BestmixFeedingLivestockCalculationResultType>();
        }
        #endregion
    }
}

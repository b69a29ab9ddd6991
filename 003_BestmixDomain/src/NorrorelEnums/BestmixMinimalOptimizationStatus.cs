/*
 * Minimum optimization level a formula must reach to count as compliant, ordered None, Suboptimal,
 * Optimal by DisplaySequence. CheckStatusForCompliancy tests a formula's
 * BestmixFormulaOptimizationStatus against that minimum, using GetByMinimumStatus to list the
 * formula statuses that meet it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMinimalOptimizationStatus : NorrorelEnum, IHasTranslateToken
    {
        #region properties

        [DefaultTranslation("None")]
        [DisplaySequence(1)]
        public static BestmixMinimalOptimizationStatus None;

        [DefaultTranslation("Suboptimal")]
        [DisplaySequence(2)]
        public static BestmixMinimalOptimizationStatus Suboptimal;

        [DefaultTranslation("Optimal")]
        [DisplaySequence(3)]
        public static BestmixMinimalOptimizationStatus Optimal;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #region public static methods

        public static BestmixMinimalOptimizationStatus GetByName(string name) => GetByName<BestmixMinimalOptimizationStatus>(name);

        public static List<BestmixMinimalOptimizationStatus> GetAll() => GetAll<BestmixMinimalOptimizationStatus>();

        #endregion public static methods

        #region public static methods

        public static bool CheckStatusForCompliancy(BestmixMinimalOptimizationStatus minimalStatusForCompliancy, BestmixFormulaOptimizationStatus statusToCheck)
        { 
            // None sets no requirement, so every status passes, null included, and
            // GetByMinimumStatus is not consulted.
            if (minimalStatusForCompliancy == None) return true;

            if (minimalStatusForCompliancy == Suboptimal)
            {
                return GetByMinimumStatus(Suboptimal).Contains(statusToCheck);
            }

            if (minimalStatusForCompliancy == Optimal)
            {
                return GetByMinimumStatus(Optimal).Contains(statusToCheck);
            }

            // Reached only for a minimum that is none of the three fields, such as null, so such a
            // minimum never passes.
            return false;
        }

        /// <summary>
        /// Suboptimal yields formula statuses Suboptimal and Optimal, Optimal yields only Optimal,
        /// and None or any other value yields an empty list; a new list is returned on each call.
        /// </summary>
        public static IEnumerable<BestmixFormulaOptimizationStatus> GetByMinimumStatus(BestmixMinimalOptimizationStatus status) 
        {
            if (status == Optimal)
            {
                return new List<BestmixFormulaOptimizationStatus>() { BestmixFormulaOptimizationStatus.Optimal };
            }

            if (status == Suboptimal)
            {
                return new List<BestmixFormulaOptimizationStatus>() { BestmixFormulaOptimizationStatus.Suboptimal, BestmixFormulaOptimizationStatus.Optimal };
            }

            return new List<BestmixFormulaOptimizationStatus>();
        }

        #endregion public static methods
    }
}

/*
 * Picks, for a formula handled within a main formula, whether the ration or the recipe variant of
 * three production-parameter application settings applies. All three public extension methods go
 * through one private decision, so changing that decision moves all three settings together.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Domain.Helpers
{
    public static class ApplicationSettingsHelper
    {
        private static bool IsConcentrateLinkedToCompound(Formula mainFormula, Formula formula)
        {
            // Both must hold: the main formula passes the shared check and this formula is itself
            // a concentrate.
            return SharedFormulaHelper.IsConcentrateLinkedToCompound(mainFormula) && formula.IsConcentrate;
        }

        private static bool IsDefaultConcentrateRecipeForConcentrateRation(Formula formula)
        {
            // Matches only a concentrate Recipe whose Id is -1.
            return formula is Recipe && formula.IsConcentrate && formula.Id == -1;
        }

        private static bool UseRationProductionParameterApplicationSetting(Formula mainFormula, Formula formula)
        {
            // Since && binds tighter than ||, this reads as (Ration and not linked) or the -1
            // concentrate recipe; a concentrate Ration under a linked main formula therefore gets
            // the recipe settings.
            return formula is Ration && !IsConcentrateLinkedToCompound(mainFormula, formula) || IsDefaultConcentrateRecipeForConcentrateRation(formula);
        }

        /// <summary>
        /// Returns the ration flag when the shared decision is true and the recipe flag otherwise;
        /// the two methods below follow the same pattern.
        /// </summary>
        public static bool UseRoundingFactorAsStepValue(this ApplicationSettings applicationSettings, Formula mainFormula, Formula formula)
        {
            return UseRationProductionParameterApplicationSetting(mainFormula, formula)
                ? applicationSettings.RationUseRoundingFactorAsStepValue
                : applicationSettings.RecipeUseRoundingFactorAsStepValue;
        }

        public static bool UseThresholdAsProductionMinimum(this ApplicationSettings applicationSettings, Formula mainFormula, Formula formula)
        {
            return UseRationProductionParameterApplicationSetting(mainFormula, formula)
                ? applicationSettings.RationUseThresholdAsProductionMinimum
                : applicationSettings.RecipeUseThresholdAsProductionMinimum;
        }

        public static bool UseMaterialMaxCapacityForOptimization(this ApplicationSettings applicationSettings, Formula mainFormula, Formula formula)
        {
            return UseRationProductionParameterApplicationSetting(mainFormula, formula)
                ? applicationSettings.RationUseMaterialMaxCapacityForOptimization
                : applicationSettings.RecipeUseMaterialMaxCapacityForOptimization;
        }
    }
}

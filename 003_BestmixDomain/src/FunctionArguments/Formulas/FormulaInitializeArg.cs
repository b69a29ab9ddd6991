/*
 * Builds the options object for initializing a formula, either through its constructors or through
 * HydrateArg. HydrateArg reads user settings to decide on snapshots, premix calculation and
 * constraint updates. It starts from a minimal argument and replaces it with a fuller one for
 * entities implementing IHasPremixOption. It then sets the snapshot and refresh flags on whichever
 * instance it ended up with.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaInitializeArg : CustomFunctionArgument
    {
        public static FormulaInitializeArg HydrateArg<TFormula>(
            TFormula entity,
            bool isRecipe,
            bool formulaOpenedFromProject,
            bool removeFormulaMaterialsWithoutPermission,
            NorrorelUserSettingKey calculateSettingKey,
            NorrorelUserSettingKey updateConstraintsSettingKey,
            IUserSettingsService userSettingsService,
            bool avoidCalculationPrice,
            bool formulaSetSnapshot,
            bool refreshFormulaRelatedData
        ) where TFormula : Formula
        {
            // Recipes and rations each read their own snapshot setting, and a null bool? result
            // counts as true. Any other formula gets false, so FormulaSetSnapshot ends false for
            // it.
            var takeAutomaticallySnapshotSetting = isRecipe
                ? userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_TakeAutomaticallySnapshot.Name)
                    .FromJson<bool?>().GetValueOrDefault(true)
                : entity is Ration
                    ? userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_TakeAutomaticallySnapshot.Name)
                        .FromJson<bool?>().GetValueOrDefault(true)
                    : false;

            // The caller's request survives only if the setting allows it. A true request with the
            // setting false gives false, and a false request stays false whatever the setting.
            formulaSetSnapshot &= takeAutomaticallySnapshotSetting;
            var argToCreate = new FormulaInitializeArg(formulaOpenedFromProject);
            if (entity is IHasPremixOption)
            {
                // A missing setting gives null through the null-conditional, and that null becomes
                // false.
                var calculateKeySetting = userSettingsService.Data.GetValueForKey(calculateSettingKey.Name)?.FromJson<bool>() ?? false;
                // Calculation on load needs both a premix entity and the setting, so Premix true
                // with the setting false gives false.
                var calculateOnLoad = entity.Premix && calculateKeySetting;
                // Only recipes pass an update-constraints option name; every other entity gets
                // null.
                var updateConstraintsOption = isRecipe
                    ? userSettingsService.Data.GetValueForKey(updateConstraintsSettingKey.Name)
                    : null;
                // The argument is replaced here, so the caller's FormulaOpenedFromProject flag is
                // carried over to the new one.
                argToCreate = new FormulaInitializeArg(false, calculateOnLoad, updateConstraintsOption, removeFormulaMaterialsWithoutPermission, avoidCalculationPrice);
                argToCreate.FormulaOpenedFromProject = formulaOpenedFromProject;
            }
            else
            {
                // On this path only the removal flag is copied from the parameters.
                // EntityFullyInitialized, CalculateAnalysisOnEndProduct,
                // UpdateConstraintsOptionName and AvoidPriceCalculation keep their defaults.
                argToCreate.RemoveFormulaMaterialsWithoutPermission = removeFormulaMaterialsWithoutPermission;
            }

            // Set after the branch, so both paths get the same snapshot and refresh values.
            argToCreate.FormulaSetSnapshot = formulaSetSnapshot;
            argToCreate.RefreshFormulaRelatedData = refreshFormulaRelatedData;
            
            return argToCreate;
        }

        [JsonConstructor]
        public FormulaInitializeArg()
        {
        }

        /// <summary>
        /// Private, and used by HydrateArg as the starting argument. Every other flag stays at its
        /// default.
        /// </summary>
        private FormulaInitializeArg(bool formulaOpenedFromProject)
        {
            FormulaOpenedFromProject = formulaOpenedFromProject;
        }
        
        public FormulaInitializeArg(
            bool entityFullyInitialized, 
            bool calculateAnalysisOnEndProduct, 
            string updateConstraintsOptionName,
            bool removeFormulaMaterialsWithoutPermission,
            bool avoidPriceCalculation = false)
        {
            EntityFullyInitialized = entityFullyInitialized;
            CalculateAnalysisOnEndProduct = calculateAnalysisOnEndProduct;
            UpdateConstraintsOptionName = updateConstraintsOptionName;
            RemoveFormulaMaterialsWithoutPermission = removeFormulaMaterialsWithoutPermission;
            AvoidPriceCalculation = avoidPriceCalculation;
        }

        public bool EntityFullyInitialized { get; set; }
        
        public bool CalculateAnalysisOnEndProduct { get; set; }
        
        /// <summary>
        /// Neither constructor nor HydrateArg sets this, so it stays false unless assigned
        /// afterwards.
        /// </summary>
        public bool RecalculateProductAnalysis { get; set; }
        
        public string UpdateConstraintsOptionName { get; set; }
        
        public bool FormulaSetSnapshot { get; set; }
        
        public bool RemoveFormulaMaterialsWithoutPermission { get; set; }
        
        public bool FormulaOpenedFromProject { get; set; }
        
        public bool AvoidPriceCalculation { get; set; }
        
        public bool RefreshFormulaRelatedData { get; set; }
    }
}

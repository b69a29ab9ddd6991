/*
 * Builds and hands out NorrorelUserSettingKey values that identify per-user settings, each filed
 * under a BestmixUserSettingCategory. A few keys are fixed static fields; the rest are composed at
 * call time from type names, ids or flags plus a fixed suffix and passed to
 * NorrorelUserSettingKey.GetOrCreateKey, mostly through one private helper per feature area that
 * owns the category and the name layout. The Create...SelectConfigurationUserSettingKeys methods
 * pair a "use existing configuration" key with a "chosen configuration" key and wrap their names
 * in a SelectConfigurationUserSettingKeys. Two methods at the end map a domain category onto the
 * fixed fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Selections;
using System;

namespace Bestmix.Domain.NorrorelEnums
{
    public partial class UserSettingKey : NorrorelUserSettingKey
    {
        /// <summary>
        /// BatchProcessing and ListReports are fixed keys, each tagged with the category of the
        /// same name; the per-type keys built by the helpers below are filed under these same
        /// categories.
        /// </summary>
        [UserSettingCategory(nameof(BestmixUserSettingCategory.BatchProcessing))]
        public static NorrorelUserSettingKey BatchProcessing;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.ListReports))]
        public static NorrorelUserSettingKey ListReports;

        /// <summary>
        /// The three navigation keys and the three MostRecentEntityType keys below all sit in the
        /// General category; they are the values returned by
        /// GetEntityManagementNavigationSettingsForCategory and GetUserSettingForCategory.
        /// </summary>
        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey Main_EntityManagement_Navigation;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey Management_EntityManagement_Navigation;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey Dratavik_EntityManagement_Navigation;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey MostRecentEntityTypeMainApplication;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey MostRecentEntityTypeManagementApplication;

        [UserSettingCategory(nameof(BestmixUserSettingCategory.General))]
        public static NorrorelUserSettingKey MostRecentEntityTypeDratavikApplication;

        // region ItemReport

        private static NorrorelUserSettingKey GetOrCreateKeyWithItemReportSuffix(string keySuffix, string mainTypeName)
        {
            // The name is the main type name, an underscore, then the suffix, in the ItemReports
            // category; e.g. "Recipe" with "ItemReports_Settings" gives
            // "Recipe_ItemReports_Settings".
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ItemReports, mainTypeName + "_" + keySuffix);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForItemReportsUseExistingConfiguration(string mainTypeName)
        {
            return GetOrCreateKeyWithItemReportSuffix("ItemReports_UseExistingConfiguration", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForItemReportsSettings(string mainTypeName)
        {
            return GetOrCreateKeyWithItemReportSuffix("ItemReports_Settings", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForItemReportsChosenConfiguration(string mainTypeName)
        {
            return GetOrCreateKeyWithListReportSuffix("ItemReports_ChosenConfiguration", mainTypeName);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForItemReports(string mainTypeName)
        {
            // The use-existing key name goes first and the chosen-configuration key name second;
            // only the Name strings are passed, so the returned object carries names, not key
            // objects.
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForItemReportsUseExistingConfiguration(mainTypeName).Name,
                GetOrCreateKeyForItemReportsChosenConfiguration(mainTypeName).Name);
        }

        // endregion ItemReports
        // region ListReport

        public static NorrorelUserSettingKey GetOrCreateKeyForListReportsUseExistingConfiguration(string mainTypeName)
        {
            // The ListReports methods share GetOrCreateKeyWithListReportSuffix, so names read like
            // "Recipe_ListReports_UseExistingConfiguration".
            return GetOrCreateKeyWithListReportSuffix("ListReports_UseExistingConfiguration", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForListReportsSettings(string mainTypeName)
        {
            return GetOrCreateKeyWithListReportSuffix("ListReports_Settings", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForListReportsChosenConfiguration(string mainTypeName)
        {
            return GetOrCreateKeyWithListReportSuffix("ListReports_ChosenConfiguration", mainTypeName);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForListReports(string mainTypeName)
        {
            // Same argument order as the item-report pair: use-existing name first,
            // chosen-configuration name second.
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForListReportsUseExistingConfiguration(mainTypeName).Name,
                GetOrCreateKeyForListReportsChosenConfiguration(mainTypeName).Name);
        }

        // endregion ListReports
        // region CompareEntity
        public static ISelectConfigurationUserSettingKeys GetOrCreateKeyForEntityCompareConfigurationStep(NorrorelDomainType domainType)
        {
            // Goes through the list-report helper, so the key lands in the ListReports category
            // under the domain type's Name; a type named "Recipe" gives
            // "Recipe_Compare_UseExistingConfiguration". A null domainType throws
            // NullReferenceException on the Name access.
            var useExistingConfigurationKey = GetOrCreateKeyWithListReportSuffix("Compare_UseExistingConfiguration", domainType.Name);
            var chosenConfigurationKey = GetOrCreateKeyWithListReportSuffix("Compare_ChosenConfiguration", domainType.Name);
            return new SelectConfigurationUserSettingKeys(useExistingConfigurationKey.Name, chosenConfigurationKey.Name);
        }

        // endregion CompareEntity
        // region EntityPrices

        public static ISelectConfigurationUserSettingKeys GetOrCreateKeyForEntityPricesConfigurationStep(NorrorelDomainType domainType)
        {
            // The Prices keys use the same layout with a "Prices_" suffix, so compare and price
            // keys for one domain type stay distinct within ListReports.
            var useExistingConfigurationKey = GetOrCreateKeyWithListReportSuffix("Prices_UseExistingConfiguration", domainType.Name);
            var chosenConfigurationKey = GetOrCreateKeyWithListReportSuffix("Prices_ChosenConfiguration", domainType.Name);
            return new SelectConfigurationUserSettingKeys(useExistingConfigurationKey.Name, chosenConfigurationKey.Name);
        }

        // endregion EntityPrices
        // region CompareEntity
        public static NorrorelUserSettingKey GetOrCreateKeyForEntityCompareWizard(NorrorelDomainType domainType)
        {
            // Shares the category and type-name prefix with the Compare configuration keys and
            // differs only by the "Compare_Wizard" suffix.
            return GetOrCreateKeyWithListReportSuffix("Compare_Wizard", domainType.Name);
        }
        // endregion CompareEntity

        // region EntityPrices
        public static NorrorelUserSettingKey GetOrCreateKeyForEntityPricesWizard(NorrorelDomainType domainType)
        {
            // Same layout as the compare wizard key, told apart only by the "Prices_Wizard"
            // suffix.
            return GetOrCreateKeyWithListReportSuffix("Prices_Wizard", domainType.Name);
        }

        // endregion EntityPrices
        // region QueryDefinition
        public static ISelectConfigurationUserSettingKeys GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(string queryDefinitionTypeName)
        {
            // Both names are built in the QueryDefinition category from the same type name, so
            // they differ only in suffix.
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForQueryDefinitionFindUseExistingConfiguration(queryDefinitionTypeName).Name,
                GetOrCreateKeyForQueryDefinitionFindChosenConfiguration(queryDefinitionTypeName).Name);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForQueryDefinitionFindUseExistingConfiguration(string queryDefinitionTypeName)
        {
            // E.g. "MyQuery" gives "MyQuery_QueryDefinitionFind_UseExistingConfiguration".
            return GetOrCreateKeyWithQueryDefinitionFindSuffix("QueryDefinitionFind_UseExistingConfiguration", queryDefinitionTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForQueryDefinitionFindChosenConfiguration(string queryDefinitionTypeName)
        {
            return GetOrCreateKeyWithQueryDefinitionFindSuffix("QueryDefinitionFind_ChosenConfiguration", queryDefinitionTypeName);
        }

        // endregion QueryDefinition
        // region BatchProcessing
        public static NorrorelUserSettingKey GetOrCreateKeyForSampleProcessingParametersConfiguration(string mainTypeName)
        {
            // Unlike the helper-based keys, this concatenates its suffix directly, leading
            // underscore included, in the Sample category.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Sample, mainTypeName + "_SampleProcessing_ParametersConfiguration");
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForConfigurationGrid(Type type)
        {
            // Only the simple Type.Name is used, with no namespace or generic arguments;
            // typeof(List<int>) and typeof(List<string>) both give "List`1_Configuration_Grid".
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Configuration, type.Name + "_Configuration_Grid");
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForEntityProcessingGrid(string mainTypeName, string subTypeName)
        {
            // E.g. ("Ration", "Mix") gives "Ration_Mix_EntityProcessing_Grid"; a null subTypeName
            // concatenates as an empty string, giving "Ration__EntityProcessing_Grid".
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.BatchProcessing, mainTypeName + "_" + subTypeName + "_EntityProcessing_Grid");
        }

        /// <summary>
        /// Make sure this key is the same in different assemblies, so you can jump from one to the other, as the id's must be available
        /// </summary>
        private static NorrorelUserSettingKey GetOrCreateKeyWithBatchProcessingSuffix(string keySuffix, string mainTypeName, string subTypeName, string overlayTypeName = null, string customTypeName = null)
        {
            // The name always has five underscore-joined parts in fixed order. A missing overlay
            // or custom name becomes the literal text "null", but a null mainTypeName or
            // subTypeName interpolates as an empty string; e.g. ("Ration", null) with suffix
            // "BatchProcessing_Wizard" gives "Ration__null_null_BatchProcessing_Wizard".
            var category = BestmixUserSettingCategory.BatchProcessing;

            return NorrorelUserSettingKey.GetOrCreateKey(category, $"{mainTypeName}_{subTypeName}_{overlayTypeName ?? "null"}_{customTypeName ?? "null"}_{keySuffix}");
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForBatchProcessingWizard(string mainTypeName, string subTypeName = null, string overlayTypeName = null, string customTypeName = null)
        {
            // subTypeName is optional here but required in the UseExisting, Chosen and Settings
            // methods; all six public batch-processing methods pass their four names straight
            // through, so only the suffix tells their keys apart.
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing_Wizard", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForBatchProcessingUseExistingConfiguration(string mainTypeName, string subTypeName, string overlayTypeName = null, string customTypeName = null)
        {
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing_UseExistingConfiguration", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForBatchProcessingChosenConfiguration(string mainTypeName, string subTypeName, string overlayTypeName = null, string customTypeName = null)
        {
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing_ChosenConfiguration", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForBatchProcessingProcessingPage(string mainTypeName, string subTypeName = null, string overlayTypeName = null, string customTypeName = null)
        {
            // The processing-page suffix is just "BatchProcessing", so this key ends in
            // "_BatchProcessing" with nothing after it.
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForBatchProcessingWrapperWindow(string mainTypeName, string subTypeName = null, string overlayTypeName = null, string customTypeName = null)
        {
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing_Window", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForConfigurationSettings(string mainTypeName, string subTypeName, string overlayTypeName = null, string customTypeName = null)
        {
            // Goes through the batch-processing helper, so it lives in the BatchProcessing
            // category with a "BatchProcessing_Settings" suffix.
            return GetOrCreateKeyWithBatchProcessingSuffix("BatchProcessing_Settings", mainTypeName, subTypeName, overlayTypeName, customTypeName);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForBatchProcessing(string mainTypeName, string subTypeName = null, string overlayTypeName = null, string customTypeName = null)
        {
            // The same four names must reach both calls so that the two key names differ only in
            // their suffix.
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForBatchProcessingUseExistingConfiguration(mainTypeName, subTypeName, overlayTypeName, customTypeName).Name,
                GetOrCreateKeyForBatchProcessingChosenConfiguration(mainTypeName, subTypeName, overlayTypeName, customTypeName).Name);
        }

        // endregion BatchProcessing
        // region MaterialEvaluation

        private static NorrorelUserSettingKey GetOrCreateKeyWithMaterialEvaluationSuffix(string keySuffix, string mainTypeName)
        {
            // Main type name, underscore, suffix in the MaterialEvaluation category; e.g. "Feed"
            // gives "Feed_MaterialEvaluation_Wizard".
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.MaterialEvaluation, mainTypeName + "_" + keySuffix);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForMaterialEvaluationUseExistingConfiguration(string mainTypeName)
        {
            return GetOrCreateKeyWithMaterialEvaluationSuffix("MaterialEvaluation_UseExistingConfiguration", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForMaterialEvaluationChosenConfiguration(string mainTypeName)
        {
            return GetOrCreateKeyWithMaterialEvaluationSuffix("MaterialEvaluation_ChosenConfiguration", mainTypeName);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForMaterialEvaluation(string mainTypeName)
        {
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForMaterialEvaluationUseExistingConfiguration(mainTypeName).Name,
                GetOrCreateKeyForMaterialEvaluationChosenConfiguration(mainTypeName).Name);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForMaterialEvaluationWizard(string mainTypeName)
        {
            return GetOrCreateKeyWithMaterialEvaluationSuffix("MaterialEvaluation_Wizard", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForMaterialEvaluationWizardStepIngredients(string mainTypeName)
        {
            // The wizard-step keys leave out the word "Wizard" and use
            // "MaterialEvaluation_Ingredients" and "MaterialEvaluation_Result", distinct from the
            // wizard key itself.
            return GetOrCreateKeyWithMaterialEvaluationSuffix("MaterialEvaluation_Ingredients", mainTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForMaterialEvaluationWizardStepResult(string mainTypeName)
        {
            return GetOrCreateKeyWithMaterialEvaluationSuffix("MaterialEvaluation_Result", mainTypeName);
        }

        // endregion MaterialEvaluation
        // region ImportExport
        private static NorrorelUserSettingKey GetOrCreateKeyForImportExportSuffix(string keySuffix, bool isImport, string typeName)
        {
            // bool plus string concatenates bool.ToString() with no separator, so true and
            // "Recipe" give "TrueRecipe_ImportExport_Wizard" and false gives
            // "FalseRecipe_ImportExport_Wizard", keeping import and export keys for one type
            // apart.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ImportExport, isImport + typeName + "_" + keySuffix);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForImportExportUseExistingConfiguration(bool isImport, string typeName)
        {
            return GetOrCreateKeyForImportExportSuffix("ImportExport_UseExistingConfiguration", isImport, typeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForImportExportWizard(bool isImport, string typeName)
        {
            return GetOrCreateKeyForImportExportSuffix("ImportExport_Wizard", isImport, typeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForImportExportChosenConfiguration(bool isImport, string typeName)
        {
            return GetOrCreateKeyForImportExportSuffix("ImportExport_ChosenConfiguration", isImport, typeName);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForImportExport(bool isImport, string typeName)
        {
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForImportExportUseExistingConfiguration(isImport, typeName).Name,
                GetOrCreateKeyForImportExportChosenConfiguration(isImport, typeName).Name);
        }

        // endregion ImportExport
        // region Parametrics
        private static NorrorelUserSettingKey GetOrCreateKeyForParametricsSuffix(string keySuffix, string parametricsTypeName, string templateDomainTypeName, int templateId)
        {
            // E.g. ("Par", "Recipe", 42) with "Parametrics_Wizard" gives
            // "Par_Recipe_42_Parametrics_Wizard"; the template id makes the key specific to one
            // template.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Parametrics, $"{parametricsTypeName}_{templateDomainTypeName}_{templateId}_{keySuffix}");
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForParametricsWizard(string parametricsTypeName, string templateDomainTypeName, int templateId)
        {
            return GetOrCreateKeyForParametricsSuffix("Parametrics_Wizard", parametricsTypeName, templateDomainTypeName, templateId);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForParametricsUseExistingConfiguration(string parametricsTypeName, string templateDomainTypeName, int templateId)
        {
            return GetOrCreateKeyForParametricsSuffix("Parametrics_UseExistingConfiguration", parametricsTypeName, templateDomainTypeName, templateId);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForParametricsChosenConfiguration(string parametricsTypeName, string templateDomainTypeName, int templateId)
        {
            return GetOrCreateKeyForParametricsSuffix("ImportExport_ChosenConfiguration", parametricsTypeName, templateDomainTypeName, templateId);
        }

        public static ISelectConfigurationUserSettingKeys CreateSelectConfigurationUserSettingKeysForParametrics(string parametricsTypeName, string templateDomainTypeName, int templateId)
        {
            return new SelectConfigurationUserSettingKeys(
                GetOrCreateKeyForParametricsUseExistingConfiguration(parametricsTypeName, templateDomainTypeName, templateId).Name,
                GetOrCreateKeyForParametricsChosenConfiguration(parametricsTypeName, templateDomainTypeName, templateId).Name);
        }

        // endregion Parametrics
        // region Helper methods

        private static NorrorelUserSettingKey GetOrCreateKeyWithListReportSuffix(string keySuffix, string mainTypeName)
        {
            // Used by the ListReports, Compare and Prices methods, so all their keys sit in the
            // ListReports category and are told apart only by type name and suffix.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ListReports, mainTypeName + "_" + keySuffix);
        }

        private static NorrorelUserSettingKey GetOrCreateKeyWithQueryDefinitionFindSuffix(string keySuffix, string queryDefinitionTypeName)
        {
            // Same category and layout as GetOrCreateKeyForQueryDefinitionSuffix, so the find keys
            // and nutrient-dialog keys share the QueryDefinition category and differ only by
            // suffix.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.QueryDefinition, queryDefinitionTypeName + "_" + keySuffix);
        }

        /// <summary>
        /// Returns one of three fixed static fields rather than creating a key, testing Main,
        /// Management and Procision in turn.
        /// </summary>
        public static NorrorelUserSettingKey GetEntityManagementNavigationSettingsForCategory(NorrorelDomainCategory category)
        {
            if (category == BestmixDomainCategory.Main)
            {
                return Main_EntityManagement_Navigation;
            }
            if (category == BestmixDomainCategory.Management)
            {
                return Management_EntityManagement_Navigation;
            }
            // The Procision category maps to the field named Dratavik.
            if (category == BestmixDomainCategory.Procision)
            {
                return Dratavik_EntityManagement_Navigation;
            }
            // For an unsupported category this throws ArgumentOutOfRangeException, while
            // GetUserSettingForCategory throws NorrorelException for the same case.
            throw new ArgumentOutOfRangeException("Unknown category: " + category.Name);
        }
        
        public static NorrorelUserSettingKey GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogGrid(string queryDefintionTypeName, string analysisTypeName = null)
        {
            // A null analysisTypeName falls back to "Analysis", so ("Q", null) gives
            // "Q_SetNutrientConditionsDialog_Grid_Analysis"; the window variant below differs only
            // by "Window" in place of "Grid".
            return GetOrCreateKeyForQueryDefinitionSuffix("SetNutrientConditionsDialog_Grid_" + (analysisTypeName ?? "Analysis"), queryDefintionTypeName);
        }

        public static NorrorelUserSettingKey GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogWindow(string queryDefintionTypeName, string analysisTypeName = null)
        {
            return GetOrCreateKeyForQueryDefinitionSuffix("SetNutrientConditionsDialog_Window_" + (analysisTypeName ?? "Analysis"), queryDefintionTypeName);
        }

        private static NorrorelUserSettingKey GetOrCreateKeyForQueryDefinitionSuffix(string keySuffix, string queryDefinitionTypeName)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.QueryDefinition, queryDefinitionTypeName + "_" + keySuffix);
        }

        public static NorrorelUserSettingKey GetProductMasterSelectionsFilterKey(string prefix, int entityId)
        {
            // Requires a nonzero entityId before the name is built; the id is the only per-entity
            // part, e.g. prefix "P" and id 7 give "P_RecipeSelections_Filter_7" in the Selection
            // category.
            Ensure.That(entityId != 0, "The entity should have a meaningful id.");
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Selection, $"{prefix}_RecipeSelections_Filter_{entityId}");
        }

        /// <summary>
        /// Same three-way mapping as the navigation method, but onto the MostRecentEntityType
        /// fields; an unmatched category throws NorrorelException with code
        /// NorrorelExceptionCode.Enums.
        /// </summary>
        public static NorrorelUserSettingKey GetUserSettingForCategory(NorrorelDomainCategory category)
        {
            if (category == BestmixDomainCategory.Main)
            {
                return MostRecentEntityTypeMainApplication;
            }
            if (category == BestmixDomainCategory.Management)
            {
                return MostRecentEntityTypeManagementApplication;
            }
            if (category == BestmixDomainCategory.Procision)
            {
                return MostRecentEntityTypeDratavikApplication;
            }
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Unknown category: " + category.Name);
        }

        public static NorrorelUserSettingKey GetDeclarationSetEditKey(string prefix, int entityId)
        {
            // The declaration-set edit and alternative-sets keys share the DeclarationSet category
            // and the nonzero-id check; e.g. prefix "P" and id 3 give "P_Edit_3".
            Ensure.That(entityId != 0, "The entity should have a meaningful id.");
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.DeclarationSet, $"{prefix}_Edit_{entityId}");
        }

        public static NorrorelUserSettingKey GetDeclarationSetAvailableAlternativeSetsFilterKey(string prefix, int entityId)
        {
            Ensure.That(entityId != 0, "The entity should have a meaningful id.");
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.DeclarationSet, $"{prefix}_AvailableAlternativeSets_Filter_{entityId}");
        }
    }
}

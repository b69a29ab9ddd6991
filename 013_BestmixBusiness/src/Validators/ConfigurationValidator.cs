/*
 * Validates Configuration entities such as imports, exports, reports, batch processing,
 * post-processing and deviation reports. It works in two ways. The constructor registers per-field
 * rules with the Validator base class. Each rule receives the whole Configuration, checks its
 * configuration type, composed type, domain type names and file layouts to see whether it applies,
 * and returns a translatable error token or null. Wizard-only checks are either registered through
 * AddRuleForWizard or return null early when the wizard flag is off. Separately, the static
 * ValidateBeforeReport, ValidateBeforeExport and ValidateBeforeImport methods collect lists of
 * error tokens just before a run, including file-system checks on export and import paths.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Configuration;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Enums;
    using Bestmix.Business.Helpers.Formulas;
    using Bestmix.Domain.ListObjects;
    using Helpers;

    /// <summary>
    /// Field-level validator for Configuration. Each rule method takes the whole entity, not just
    /// the field it is attached to, because whether a field is required depends on other fields:
    /// the configuration type, the composed type, the domain type names, the chosen file layout and
    /// various checkbox settings.
    /// </summary>
    public class ConfigurationValidator : Validator<Configuration>
    {
        /// <summary>
        /// Set once in the constructor and read twice over. At construction it decides whether
        /// AddRuleForWizard registers anything at all. At validation time many rules use it to
        /// return null early, so outside the wizard those fields are never reported.
        /// </summary>
        private readonly bool _isOpenedFromWizard;

        /// <summary>
        /// Parameter definitions that ValidateReportParameters passes to
        /// AreParameterValueMaxLengthsValid when it checks report parameter value lengths. No other
        /// rule reads this list.
        /// </summary>
        private readonly IList<ListParameter> _allParameters;

        /// <summary>
        /// Builds the whole rule set once per instance, so the wizard flag given here fixes which
        /// AddRuleForWizard rules exist for the lifetime of this validator. Several fields get more
        /// than one rule, for example ReportLanguageId, ImportRecipeFolderId and the two recipe
        /// template ids. The base class receives each registration separately.
        /// </summary>
        public ConfigurationValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters, bool isOpenedFromWizard = false)
            : base(canExecuteApiFunction)
        {
            // Both fields must be assigned before any AddRuleForWizard call below, because that
            // method reads _isOpenedFromWizard immediately to decide whether to register the rule.
            _isOpenedFromWizard = isOpenedFromWizard;
            _allParameters = allParameters;
            this.AddDefaultRules(true);

            // Links UserId with IsPublic through the base class's synchronization mechanism, with
            // UserId passed first and IsPublic second.
            this.AddSynchronization(x => x.UserId, x => x.IsPublic);

            // ValidateComposedType and ValidateSelections test the same type combination. The
            // first reports an unknown combination. The second only checks selection domain types
            // when the combination is known, so an unknown type produces one error, not two.
            this.AddRule(x => x.ConfigurationComposedTypeName, this.ValidateComposedType);
            this.AddRule(x => x.Selections, this.ValidateSelections);
            // ReportLanguageId gets a second rule further down,
            // ValidateMaterialEvaluationRationReportLanguage, for material evaluation rations.
            // Each rule covers different configuration types.
            this.AddRule(x => x.Settings.ReportLanguageId, this.ValidateReportLanguage);
            this.AddRule(x => x.Settings.ReportParameters, this.ValidateReportParameters);

            // These three import unit and currency rules cover ingredient price list imports and
            // stock or forecast list imports. Only the weight unit rule is gated on the wizard
            // flag.
            this.AddRule(x => x.Settings.ImportCurrencyId, this.ValidateImportCurrency);
            this.AddRule(x => x.Settings.ImportPriceWeightUnitId, this.ValidateImportPriceWeightUnit);
            this.AddRule(x => x.Settings.ImportWeightUnitId, this.ValidateImportWeightUnit);

            // The folder and template rules in this block each return null outside the wizard.
            // Most of them delegate to ValidateImportField, which requires the id only for an
            // Import whose main domain type matches and whose ImportCreateNew is true.
            this.AddRule(x => x.Settings.ImportCoefficientFolderId, this.ValidateFolderForNewCoefficients);
            this.AddRule(x => x.Settings.ImportNewSampleFolderId, this.ValidateNewSampleFolder);
            this.AddRule(x => x.Settings.ImportIncompleteSampleFolderId, this.ValidateNewIncompleteSampleFolder);
            this.AddRule(x => x.Settings.ImportNewLotFolderId, this.ValidateNewLotFolder);
            this.AddRule(x => x.Settings.ImportNewLotTemplateId, this.ValidateNewLotTemplate);
            this.AddRule(x => x.Settings.ImportNewIngredientsFolderId, this.ValidateNewIngredientsFolder);
            this.AddRule(x => x.Settings.TemplateForNewIngredientsId, this.ValidateNewIngredientTemplate);
            this.AddRule(x => x.Settings.ImportNewProductionOrderFolderId, this.ValidateNewProductionOrderFolder);
            this.AddRule(x => x.Settings.ImportNewProductionOrderTemplateId, this.ValidateNewProductionOrderTemplate);
            this.AddRule(x => x.Settings.ImportNewStockListFolderId, this.ValidateNewStockListFolder);
            this.AddRule(x => x.Settings.ImportNewForecastListFolderId, this.ValidateNewForeCastListFolder);
            this.AddRule(x => x.Settings.ImportCoefficientSetFolderId, this.ValidateNewCoefficientSetFolder);
            // ImportRecipeFolderId is registered again below with ValidateNewProductRecipeFolder.
            // One rule applies when the main domain type is Recipe, the other when it is Product,
            // so the same folder field is required for both import kinds.
            this.AddRule(x => x.Settings.ImportRecipeFolderId, this.ValidateNewRecipeFolder);
            // Both template id fields share one rule. That rule reports an error only when both
            // templates are missing, and registering it on each field marks both of them.
            this.AddRule(x => x.Settings.ImportNewAbsoluteRecipeTemplateId, this.ValidateNewAbsoluteOrPercentualRecipeTemplate);
            this.AddRule(x => x.Settings.ImportNewPercentualRecipeTemplateId, this.ValidateNewAbsoluteOrPercentualRecipeTemplate);
            this.AddRule(x => x.Settings.ImportProductFolderId, this.ValidateNewProductFolder);
            this.AddRule(x => x.Settings.ImportNewProductMasterTemplateId, this.ValidateNewProductMasterTemplate);
            this.AddRule(x => x.Settings.ImportRecipeFolderId, this.ValidateNewProductRecipeFolder);
            this.AddRule(x => x.Settings.ImportNewAbsoluteRecipeTemplateId, this.ValidateNewProductAbsoluteOrPercentualRecipeTemplate);
            this.AddRule(x => x.Settings.ImportNewPercentualRecipeTemplateId, this.ValidateNewProductAbsoluteOrPercentualRecipeTemplate);
            this.AddRule(x => x.Settings.ImportIngredientPriceListFolderId, this.ValidateNewIngredientPriceListFolder);
            this.AddRule(x => x.Settings.ImportNewContractsFolderId, this.ValidateNewContractsFolder);
            this.AddRule(x => x.Settings.ImportNewAgreementContractTemplateId, this.ValidateNewAgreementOrOptionContractTemplate);
            this.AddRule(x => x.Settings.ImportNewOptionContractTemplateId, this.ValidateNewAgreementOrOptionContractTemplate);

            // The file rules are wizard-only. Import needs a file path. Export needs a file path
            // unless it is a translation export or uses a Bestmix Connect layout, which needs
            // EndpointCode instead.
            this.AddRule(x => x.Settings.ImportFile, this.ValidateImportFile);
            this.AddRule(x => x.Settings.ExportFile, this.ValidateExportFile);
            this.AddRule(x => x.Settings.EndpointCode, this.ValidateEndpointCode);

            // Export currency and price weight unit are required for export configurations on
            // recipe or ingredient price lists. The rule methods only report this inside the
            // wizard.
            this.AddRule(x => x.Settings.ExportCurrencyId, this.ValidateExportCurrency);
            this.AddRule(x => x.Settings.ExportPriceWeightUnitId, this.ValidateExportPriceWeightUnit);

            this.AddRule(x => x.Settings.ImportReportDefinitionFolderId, this.ValidateImportReportDefinitionFolder);
            this.AddRule(x => x.Settings.ImportEquationFolderId, this.ValidateImportEquationFolder);
            this.AddRule(x => x.Settings.FeedingLivestockEquationId, this.ValidateFeedingLivestockEquationFolder);
            this.AddRule(x => x.Settings.FeedingLivestockReportDefinitionId, this.ValidateFeedingLivestockReportDefinitionFolder);
            this.AddRule(x => x.Settings.FeedingLivestockReportLanguageId, this.ValidateFeedingLivestockReportLanguageFolder);

            // For ApproveProductionOrders, a report or export configuration id is required only
            // when its matching checkbox is ticked.
            this.AddRule(x => x.Settings.ApprovePoItemReportConfigurationId, this.ValidateReportConfiguration);
            this.AddRule(x => x.Settings.ExportProductionOrdersConfigurationId, this.ValidateExportConfiguration);

            // Translation exports are checked through ExportFolder and ExportItem instead of
            // ExportFile, which ValidateExportFile skips for them.
            this.AddRule(x => x.Settings.ExportFolder, this.ValidateExportFolder);
            this.AddRule(x => x.Settings.ExportItem, this.ValidateExportItem);

            this.AddRule(x => x.Settings.RecipePriceCalculationEquationId, this.ValidateRecipePriceCalculationEquation);

            // Registered only in wizard mode. Outside the wizard, an empty ExportFields list is
            // never reported by this validator.
            this.AddRuleForWizard(x => x.Settings.ExportFields, this.ValidateExportFields);

            // The recursive-update rules depend on combinations of checkboxes (recalculate prices
            // with recalculate recipe prices, refresh products with recalculate analysis) before
            // requiring an id.
            this.AddRuleForWizard(x => x.Settings.RecursiveUpdateRecipePricelistId, this.RecursiveUpdateValidateRecipePrice);
            this.AddRuleForWizard(x => x.Settings.RecursiveUpdatePostProcessingConfigurationId, this.RecursiveUpdateValidatePostProcessingConfiguration);

            this.AddRuleForWizard(x => x.Settings.UpdateIngredientPricelistId, this.UpdateIngredientValidateIngredientPrice);

            this.AddRule(x => x.Settings.MaterialEvaluationReportDefinitionId, this.ValidateMaterialEvaluationRationReportDefinition);
            this.AddRule(x => x.Settings.ReportLanguageId, this.ValidateMaterialEvaluationRationReportLanguage);

            this.AddRuleForWizard(x => x.Settings.PostProcessingRecipesConfigurationId, this.ValidatePostProcessingRecipesConfiguration);

            // These import-option rules require language, unit system, analysis base, animal type,
            // site and material constraint type depending on the composed type and import file
            // layout, mirroring the checks in ValidateBeforeImport.
            this.AddRule(x => x.Settings.LanguageId, this.ValidateLanguage);
            this.AddRule(x => x.Settings.UnitSystemId, this.ValidateUnitSystem);
            this.AddRule(x => x.Settings.AnalysisBaseName, this.ValidateAnalysisBaseName);
            this.AddRule(x => x.Settings.AnimalTypeId, this.ValidateAnimalType);
            this.AddRule(x => x.Settings.SiteId, this.ValidateSite);
            this.AddRule(x => x.Settings.MaterialConstraintTypeName, this.ValidateMaterialConstraintTypeName);

            // The three CSV separator rules each report NotUnique when their own character clashes
            // with one of the other two, so a single clash marks both fields involved.
            this.AddRule(x => x.Settings.ImportExportDecimalSign, this.ValidateDecimalSign);
            this.AddRule(x => x.Settings.ImportExportDelimiter, this.ValidateDelimiter);
            this.AddRule(x => x.Settings.ImportExportThousandSeparator, this.ValidateThousandSeparator);

            this.AddRule(x => x.Settings.ImportRationTemplateFolderId, this.ValidateImportRationTemplateFolder);
            this.AddRule(x => x.Settings.ImportCompendiumRuleFolderId, this.ValidateImportCompendiumRuleFolder);

            // The post-processing multiblend rules share one pattern: when the configuration type
            // is PostProcessingMultiblend and an option checkbox is set, the matching id must be
            // filled.
            this.AddRule(x => x.Settings.RecipeReportDefinitionId, this.ValidatePPMBMainRecipeReportDefinition);
            this.AddRule(x => x.Settings.SubRecipeReportDefinitionId, this.ValidatePPMBSubRecipeReportDefinition);
            this.AddRule(x => x.Settings.RecipePricesReportConfigurationId, this.ValidatePPMBRecipePricesReportConfiguration);
            this.AddRule(x => x.Settings.RecipeConsumptionReportConfigurationId, this.ValidatePPMBRecipeConsumptionReportConfiguration);

            this.AddRule(x => x.Settings.PPMBSaveAsIngredientPriceListId, this.ValidatePPMBSaveAsIngredientPriceList);
            this.AddRule(x => x.Settings.PPMBSubSaveAsIngredientPriceListId, this.ValidatePPMBSubSaveAsIngredientPriceList);

            this.AddRule(x => x.Settings.PPMBRecipePriceListId, this.ValidatePPMBRecipePriceList);
            this.AddRule(x => x.Settings.PPMBSubRecipePriceListId, this.ValidatePPMBSubRecipePriceList);

            // The same deviation-report rule is attached to each of the three checkbox fields, so
            // when no constraint kind is chosen all three checkboxes show the error together.
            this.AddRuleForWizard(x => x.Settings.CompositionMinMax, this.ValidateCompositionConstraints);
            this.AddRuleForWizard(x => x.Settings.CompositionSwingMinSwingMax, this.ValidateCompositionConstraints);
            this.AddRuleForWizard(x => x.Settings.CompositionLowerLimitUpperLimit, this.ValidateCompositionConstraints);

            this.AddRuleForWizard(x => x.Settings.ConsolidatedCompositionMinMax, this.ValidateConsolidatedCompositionConstraints);
            this.AddRuleForWizard(x => x.Settings.ConsolidatedCompositionLowerLimitUpperLimit, this.ValidateConsolidatedCompositionConstraints);

            this.AddRuleForWizard(x => x.Settings.AnalysisMinMax, this.ValidateAnalysisConstraints);
            this.AddRuleForWizard(x => x.Settings.AnalysisSwingMinSwingMax, this.ValidateAnalysisConstraints);
            this.AddRuleForWizard(x => x.Settings.AnalysisLowerLimitUpperLimit, this.ValidateAnalysisConstraints);

            this.AddRule(x => x.Settings.PPMBExportMultiblendProjectConfigurationId, this.ValidatePPMBExportMultiblendProjectConfiguration);

            // Checks the recipe label settings rows for missing ids and duplicate combinations;
            // see ValidateBatchProcessingRecipesAssignLabelSelections.
            this.AddRule(x => x.Settings.RecipeLabelSettings, this.ValidateBatchProcessingRecipesAssignLabelSelections);

            // External sum, ratio and combination rules only fire when ValidateWith is recipe
            // constraints. Each is attached to every checkbox of its group.
            this.AddRuleForWizard(x => x.Settings.ExternalSumMinMax, this.ValidateExternalSumOptions);
            this.AddRuleForWizard(x => x.Settings.ExternalSumLowerUpper, this.ValidateExternalSumOptions);
            this.AddRuleForWizard(x => x.Settings.ExternalSumSwingMinMax, this.ValidateExternalSumOptions);
            this.AddRuleForWizard(x => x.Settings.ExternalRatioMinMax, this.ValidateExternalRatioOptions);
            this.AddRuleForWizard(x => x.Settings.ExternalRatioLowerUpper, this.ValidateExternalRatioOptions);
            this.AddRuleForWizard(x => x.Settings.ExternalCombinationMinMax, this.ValidateExternalCombinationOptions);

            // Site or customer is required for ingredient item reports depending on which
            // print-value option is selected.
            this.AddRuleForWizard(x => x.Settings.ItemReportIngredientsSiteId, this.ValidateItemReportIngredientsSite);
            this.AddRuleForWizard(x => x.Settings.ItemReportIngredientsCustomerId, this.ValidateItemReportIngredientsCustomer);

            // A PostProcessing configuration must mark at least one tab as default.
            this.AddRule(x => x.Settings.PostProcessingTabSettings, this.ValidateDefaultTab);

            // Wizard-only status requirement for recipe and product imports in the Bestmix XML
            // Simple or JSON layouts when new items are created.
            this.AddRule(x => x.Settings.ImportStatusId, this.ValidateImportStatus);
        }

        /// <summary>
        /// Accepts the configuration only if some entry from GetConfigurationTypes matches all five
        /// names: configuration type, main, second and third domain type, and custom type. A single
        /// differing name, such as a wrong DomainType3Name, fails the whole match.
        /// </summary>
        private TokenWithParameters ValidateComposedType(Configuration entity)
        {
            if (!BestmixConfigurationComposedType.GetConfigurationTypes().Any(x =>
                x.ConfigurationTypeName == entity.ConfigurationTypeName
                && x.MainTypeName == entity.DomainTypeName
                && x.Type2Name == entity.DomainType2Name
                && x.Type3Name == entity.DomainType3Name
                && x.CustomTypeName == entity.CustomTypeName))
            {
                // The error is attached to ConfigurationComposedTypeName even though the check
                // compares the separate name fields.
                return new TokenWithParameters(BestmixToken.ErrMsg_InvalidConfiguration);
            }

            return null;
        }

        /// <summary>
        /// Checks that each of the five selection collections is typed for the matching domain type
        /// name on the entity, so items chosen in ObjectCollection1 belong to DomainTypeName, and
        /// so on up to the fifth.
        /// </summary>
        private TokenWithParameters ValidateSelections(Configuration entity)
        {
            // The same five-name match as ValidateComposedType, used here only as a gate.
            var configurationTypeExists = BestmixConfigurationComposedType.GetConfigurationTypes().Any(x =>
                x.ConfigurationTypeName == entity.ConfigurationTypeName
                && x.MainTypeName == entity.DomainTypeName
                && x.Type2Name == entity.DomainType2Name
                && x.Type3Name == entity.DomainType3Name
                && x.CustomTypeName == entity.CustomTypeName);
            // Compares all five domain type names, including the fourth and fifth, which are not
            // part of the composed type match above.
            var isCorrectSelection = entity.DomainTypeName == entity.Selections.ObjectCollection1.DomainTypeName &&
                                     entity.DomainType2Name == entity.Selections.ObjectCollection2.DomainTypeName &&
                                     entity.DomainType3Name == entity.Selections.ObjectCollection3.DomainTypeName &&
                                     entity.DomainType4Name == entity.Selections.ObjectCollection4.DomainTypeName &&
                                     entity.DomainType5Name == entity.Selections.ObjectCollection5.DomainTypeName;

            // Only a known configuration type with mismatched selections is reported here. An
            // unknown type is left to ValidateComposedType.
            if (configurationTypeExists && !isCorrectSelection)
            {
                return new TokenWithParameters(BestmixToken.ErrMsg_InvalidConfigurationSelections);
            }

            return null;
        }

        /// <summary>
        /// Report language is required for item, flash, overview and list reports, matched by
        /// configuration type, and also for batch recipe price calculation, which is matched by
        /// composed type.
        /// </summary>
        private TokenWithParameters ValidateReportLanguage(Configuration entity)
        {
            if (entity.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                || entity.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name
                || entity.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name
                || entity.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name)
            {
                // The null-conditional means a missing Settings object also counts as no language
                // chosen and yields RequiredValue.
                if (entity.Settings?.ReportLanguageId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Only item, flash and overview reports have their parameter values length-checked. List
        /// reports and other types pass without any check.
        /// </summary>
        private TokenWithParameters ValidateReportParameters(Configuration entity)
        {
            if (entity.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name
                || entity.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name
                || entity.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name)
            {
                // Each report parameter is viewed as IHasParameterValue so the shared extension
                // can compare value lengths against the definitions in _allParameters.
                var parameterValues = entity.Settings?.ReportParameters?.Cast<IHasParameterValue>().ToList();

                if (!parameterValues.AreParameterValueMaxLengthsValid(_allParameters))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
                }
            }

            return null;
        }

        /// <summary>
        /// Currency is required for an Import whose main domain type is IngredientPricelist and
        /// whose second domain type is Ingredient. Any other pairing, for example a price list with
        /// a different second type, skips the check. The rule applies inside and outside the
        /// wizard.
        /// </summary>
        private TokenWithParameters ValidateImportCurrency(Configuration entity)
        {
            var isImport = entity.ConfigurationTypeName == BestmixConfigurationType.Import.Name;
            var isForIngredientPricelists = entity
                                                .DomainTypeName == BestmixDomainType.IngredientPricelist.Name
                                            &&
                                            entity
                                                .DomainType2Name == BestmixDomainType.Ingredient.Name;

            // All three conditions must hold. A missing Settings object makes ImportCurrencyId
            // evaluate to null, so in that case the error is raised as well.
            if (isImport && isForIngredientPricelists && entity.Settings?.ImportCurrencyId == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Same gate as ValidateImportCurrency, applied to the price weight unit. It is not
        /// wizard-gated either.
        /// </summary>
        private TokenWithParameters ValidateImportPriceWeightUnit(Configuration entity)
        {
            var isImport = entity.ConfigurationTypeName == BestmixConfigurationType.Import.Name;
            var isForIngredientPricelists = entity
                                                .DomainTypeName == BestmixDomainType.IngredientPricelist.Name
                                            &&
                                            entity
                                                .DomainType2Name == BestmixDomainType.Ingredient.Name;

            if (isImport && isForIngredientPricelists && entity.Settings?.ImportPriceWeightUnitId == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Static pre-run check for report configurations. It returns a list of error tokens, where
        /// an empty list means the report may start. Unlike the rule methods, it collects every
        /// problem instead of stopping at the first, apart from the export path checks, which
        /// report at most one.
        /// </summary>
        public static List<NorrorelTranslateToken> ValidateBeforeReport(Configuration entity, NorrorelSession session)
        {
            var errors = new List<NorrorelTranslateToken>();
            // ExportFile may contain general placeholders. They are expanded with the session
            // before any path checks, so the checks below look at the real path, not the template.
            var path = entity.Settings?.ExportFile;
            NorrorelTranslateToken error = null;

            path = FileHelper.ApplyGeneralPlaceholders(path, session);

            // The path checks form an else-if chain, so only the first failure is reported. For
            // example, "C:\out\" has an empty file name and gives NeedToSelectExportFile.
            // "report.xlsx" has no directory part and gives ExportPathDoesNotExists. An existing
            // directory without write access gives ExportPathNoAccess.
            if (string.IsNullOrWhiteSpace(path) || Path.GetFileName(path).IsNullOrEmpty())
            {
                error = BestmixToken.UILabel_NeedToSelectExportFile;
            }
            else if (Path.GetDirectoryName(path).IsNullOrEmpty() || !Directory.Exists(Path.GetDirectoryName(path)))
            {
                error = BestmixToken.UILabel_ExportPathDoesNotExists;
            }
            else if (!FileHelper.HasWritePermissionOnDir(Path.GetDirectoryName(path)))
            {
                error = BestmixToken.UILabel_ExportPathNoAccess;
            }

            if (error != null)
            {
                errors.Add(error);
            }

            // The first selection collection must contain at least one entity id. The message
            // names its domain type in lower case.
            if (!entity.Selections.ObjectCollection1.EntityIds.Any())
            {
                errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(entity.Selections.ObjectCollection1.DomainType.TranslateToken));
            }

            // The compare and ingredient analysis-value list reports need a nutrient selection
            // table instead of a second item selection, so the ObjectCollection2 check in the
            // final branch does not run for them.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRationCompare.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductCompare.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAnalysisValues.Name)
            {
                if (!entity.Settings.NutrientSelectionTableForIngredientId.HasValue)
                {
                    errors.Add(BestmixToken.UILabel_YouNeedToSelectNutrientSelectionTable);
                }
            }
            else if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name)
            {
                // Allergen and claim tables are checked independently, so both errors can be added
                // together.
                if (!entity.Settings.AllergenSelectionTableId.HasValue)
                {
                    errors.Add(BestmixToken.UILabel_YouNeedToSelectAllergenSelectionTable);
                }

                if (!entity.Settings.ClaimSelectionTableId.HasValue)
                {
                    errors.Add(BestmixToken.UILabel_YouNeedToSelectClaimSelectionTable);
                }
            }
            else
            {
                // A second selection is required only when ObjectCollection2 has a domain type.
                // Report types with a single collection leave DomainType null and skip this check.
                if (!entity.Selections.ObjectCollection2.EntityIds.Any() && entity.Selections.ObjectCollection2.DomainType != null)
                {
                    errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem
                    .WithParamsToLower(entity.Selections.ObjectCollection2.DomainType.TranslateToken));
                }
                // For ItemReportRecipes, the selected list objects must be ListRecipe for the
                // Cast. One recipe whose status settings forbid printing item reports is enough to
                // add the error.
                if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipes.Name
                    && entity.Selections.ObjectCollection2.ListObjects.Cast<ListRecipe>().Any(x => !StatusSettingsHelper.CanPrintItemReport(x)))
                {
                    errors.Add(BestmixToken.ErrMsg_NotEnabledStatusSetting_CannotPrintItemReports);
                }
            }

            // May hold several tokens, such as a path error plus missing selections.
            return errors;
        }

        /// <summary>
        /// Static pre-run check for exports. When settingsOnly is true, only the file, layout and
        /// settings checks in the local function run, and the item-selection and recipe-status
        /// checks are skipped. This lets the settings be checked before any items are chosen.
        /// </summary>
        public static List<NorrorelTranslateToken> ValidateBeforeExport(Configuration entity, NorrorelSession session, bool settingsOnly)
        {
            var errors = new List<NorrorelTranslateToken>();

            // The local function defined below is called before the early return, so settings
            // errors are always collected, whatever settingsOnly is.
            ValidateAbsoluteExportFilePath();

            if (settingsOnly)
            {
                return errors;
            }

            // Both helpers append to the same list instead of returning their own.
            ValidateItemSelectionImportExport(entity, errors);
            ValidateExportRecipeStatusSetting(entity, errors);

            return errors;

            // Local function that uses entity, session and errors from the enclosing method. It
            // covers the destination (endpoint or file), CSV separators, price export currency and
            // units, and language for XF1 recipe or ingredient exports.
            void ValidateAbsoluteExportFilePath()
            {
                // Bestmix Connect layouts send to an endpoint instead of a file, so they need
                // EndpointCode and skip the file-path checks entirely.
                if (BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(entity.Settings.ExportFileLayoutName))
                {
                    if (string.IsNullOrWhiteSpace(entity.Settings?.EndpointCode))
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectEndpointCode);
                    }
                }
                else
                {
                    var path = entity.Settings?.ExportFile;
                    NorrorelTranslateToken error = null;
                    // Placeholders are expanded first. The following else-if chain then reports at
                    // most one of: missing file name, missing or nonexistent directory, or no
                    // write permission, in that order.
                    path = FileHelper.ApplyGeneralPlaceholders(path, session);

                    if (string.IsNullOrWhiteSpace(path) || Path.GetFileName(path).IsNullOrEmpty())
                    {
                        error = BestmixToken.UILabel_NeedToSelectExportFile;
                    }
                    else if (Path.GetDirectoryName(path).IsNullOrEmpty() || !Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        error = BestmixToken.UILabel_ExportPathDoesNotExists;
                    }
                    else if (!FileHelper.HasWritePermissionOnDir(Path.GetDirectoryName(path)))
                    {
                        error = BestmixToken.UILabel_ExportPathNoAccess;
                    }

                    if (error != null)
                    {
                        errors.Add(error);
                    }
                }

                // CSV separators must be pairwise distinct. For example, delimiter ';', decimal
                // sign ',' and thousand separator ',' fail because the thousand separator equals
                // the decimal sign. A single token covers any of the three clashes.
                if (entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
                {
                    if (entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportDecimalSign ||
                        entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportThousandSeparator ||
                        entity.Settings.ImportExportThousandSeparator == entity.Settings.ImportExportDecimalSign)
                    {
                        errors.Add(BestmixToken.UiLabel_CannotUseSameValueDelimiterSeparatorDecimalSign);
                    }
                }

                // Price exports need currency and price weight unit. The problem is both added to
                // the returned list and recorded as a field error on the entity.
                if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name
                    || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
                {
                    if (entity.Settings?.ExportCurrency == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectCurrencyInTheFile);
                        // The field error is added only if no error for ExportCurrency is already
                        // present, so repeated calls do not pile up duplicate entries for that
                        // field.
                        if (!entity.FieldErrors.Any(x => x.FieldName == nameof(ConfigurationSettings.ExportCurrency)))
                        {
                            entity.AddError(nameof(ConfigurationSettings.ExportCurrency), BestmixToken.UILabel_NeedToSelectCurrencyInTheFile);
                        }
                    }

                    if (entity.Settings?.ExportPriceWeightUnit == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectPriceWeightUnitInTheFile);

                        // Same duplicate guard for the ExportPriceWeightUnit field.
                        if (!entity.FieldErrors.Any(x => x.FieldName == nameof(ConfigurationSettings.ExportPriceWeightUnit)))
                        {
                            entity.AddError(nameof(ConfigurationSettings.ExportPriceWeightUnit), BestmixToken.UILabel_NeedToSelectPriceWeightUnitInTheFile);
                        }
                    }
                }

                // Recipe and ingredient exports require a language only when the export layout is
                // XF1. Other layouts may leave LanguageId empty.
                if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
                {
                    if (entity.Settings?.LanguageId == null)
                    {
                        if (entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                        }
                    }
                }

                if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
                {
                    if (entity.Settings?.LanguageId == null)
                    {
                        if (entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static pre-run check for imports. It returns every error found, grouped by composed
        /// type. Permissions are used for ingredient folder and template create rights and for
        /// recipe template product-master checks. appSettings controls whether recipe statuses are
        /// required and is passed on to the product-master check.
        /// </summary>
        public static List<NorrorelTranslateToken> ValidateBeforeImport(Configuration entity, PermissionSet permissions, ApplicationSettings appSettings)
        {
            var errors = new List<NorrorelTranslateToken>();
            var path = entity.Settings?.ImportFile;

            // An empty path gives NeedToSelectImportFile. Otherwise the file must exist on disk at
            // check time. The path is used as stored, without the placeholder expansion used for
            // export paths.
            if (string.IsNullOrWhiteSpace(path))
            {
                errors.Add(BestmixToken.UILabel_NeedToSelectImportFile);
            }
            else if (!File.Exists(path))
            {
                errors.Add(BestmixToken.UILabel_ImportFileDoesNotExists);
            }

            // Same pairwise-distinct CSV separator rule as on export, applied to the import
            // layout.
            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                if (entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportDecimalSign ||
                    entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportThousandSeparator ||
                    entity.Settings.ImportExportThousandSeparator == entity.Settings.ImportExportDecimalSign)
                {
                    errors.Add(BestmixToken.UiLabel_CannotUseSameValueDelimiterSeparatorDecimalSign);
                }
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportReportDefinitions.Name)
            {
                if (entity.Settings?.ImportReportDefinitionFolderId == null)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectReportDefinitionFolder);
                }
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportEquations.Name)
            {
                if (entity.Settings?.ImportEquationFolderId == null)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectEquationFolder);
                }
            }

            // Sample folders are required only when new samples will be created. Both the complete
            // and incomplete folders are checked, and both errors can appear together.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportSamples.Name)
            {
                if (entity.Settings?.ImportCreateNew == true)
                {
                    if (entity.Settings?.ImportNewSampleFolderId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectFolderNewSamples);
                    }

                    if (entity.Settings?.ImportIncompleteSampleFolderId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToUILabel_NeedToSelectFolderIncompleteSamples);
                    }
                }
            }

            // For ingredient price imports, the folder is required only with ImportCreateNew.
            // Currency and price weight unit are always required, and language is required when
            // descriptions are updated from a CSV file.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredientPrices.Name)
            {
                if (entity.Settings?.ImportIngredientPriceListFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectFolderNewIngredientPriceLists);
                    }
                }

                // With Settings null, the expression yields a null bool?, which is not equal to
                // false, so no error is added. Only an existing Settings without a currency fails.
                if (entity.Settings?.ImportCurrencyId.HasValue == false)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectCurrencyInTheFile);
                }

                if (entity.Settings?.ImportPriceWeightUnitId.HasValue == false)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectPriceWeightUnitInTheFile);
                }

                if (entity.Settings?.LanguageId == null)
                {
                    if (entity.Settings?.ImportUpdateDescriptions == true)
                    {
                        if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                        }
                    }
                }
            }

            // Lot imports check folder, template and, for Bestmix XML only, unit system. All of
            // these checks apply only when new lots are created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportLots.Name)
            {
                if (entity.Settings?.ImportCreateNew == true)
                {
                    if (entity.Settings?.ImportNewLotFolderId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectFolderNewLots);
                    }

                    if (entity.Settings?.UnitSystemId == null)
                    {
                        if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectUnitSystem);
                        }
                    }

                    if (entity.Settings?.ImportNewLotTemplateId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectTemplateNewLotTypeIngredient);
                    }
                }
            }

            // Production order folder and template are both required when new orders are created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProductionOrders.Name)
            {
                if (entity.Settings?.ImportCreateNew == true)
                {
                    if (entity.Settings?.ImportNewProductionOrderFolderId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectFolderNewProductionOrder);
                    }

                    if (entity.Settings?.ImportNewProductionOrderTemplateId == null)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectTemplateNewProductionOrder);
                    }
                }
            }

            // Ingredient imports check create permission on the chosen folder and template, but
            // report it only when new ingredients will be created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name)
            {
                // Fails if the user lacks Create permission for the folder id or if no folder is
                // chosen. Either case adds the same folder error, and only when ImportCreateNew is
                // true.
                if (!permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(
                        BestmixDomainType.Ingredient, nameof(Ingredient.FolderId), entity.Settings?.ImportNewIngredientsFolderId.ToString(), EntityPermission.Create)
                 || entity.Settings?.ImportNewIngredientsFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectFolderForNewIngredients);
                    }
                }

                // Same permission-or-missing test for the template used for new ingredients.
                if (!permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(
                        BestmixDomainType.Ingredient, nameof(Ingredient.TemplateId), entity.Settings?.TemplateForNewIngredientsId.ToString(), EntityPermission.Create)
                 || entity.Settings?.TemplateForNewIngredientsId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectTemplateForNewIngredients);
                    }
                }

                // XF1 and Exp ingredient files need a unit system and an analysis base. Language
                // is needed only when descriptions are updated from Exp or CSV files.
                if (entity.Settings?.UnitSystemId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name
                     || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectUnitSystem);
                    }
                }

                if (entity.Settings?.AnalysisBaseName == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                     || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectAnalysisBase);
                    }
                }

                if (entity.Settings?.LanguageId == null)
                {
                    if (entity.Settings?.ImportUpdateDescriptions == true)
                    {
                        if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                         || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                        }
                    }
                }
            }

            // Stock list imports need a folder only when creating, but always need the weight unit
            // used in the file.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportStockLists.Name)
            {
                if (entity.Settings?.ImportNewStockListFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectFolderForNewStockLists);
                    }
                }

                if (entity.Settings?.ImportWeightUnitId.HasValue == false)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectWeightUnitInTheFile);
                }
            }

            // Forecast lists follow the same rules as stock lists.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportForecastLists.Name)
            {
                if (entity.Settings?.ImportNewForecastListFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectFolderForNewForecastLists);
                    }
                }

                if (entity.Settings?.ImportWeightUnitId.HasValue == false)
                {
                    errors.Add(BestmixToken.UILabel_NeedToSelectWeightUnitInTheFile);
                }
            }

            // Coefficient sets and individual coefficients have separate create flags. Each folder
            // is required only when its own flag is set.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCoefficientSets.Name)
            {
                if (entity.Settings?.ImportCoefficientSetFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectCoefficientSetFolder);
                    }
                }

                if (entity.Settings?.ImportCoefficientFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNewCoefficients == true)
                    {
                        errors.Add(BestmixToken.UILabel_NeedToSelectCoefficientFolder);
                    }
                }
            }

            // Recipe imports have the most layout-dependent requirements. Each check below pairs a
            // missing setting with the file layouts, and sometimes the create flag, under which it
            // is needed.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
            {
                if (entity.Settings?.ImportRecipeFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectRecipeFolder);
                    }
                }

                // One template is enough. The error appears only when both absolute and percentual
                // templates are missing and new recipes will be created.
                if (entity.Settings?.ImportNewAbsoluteRecipeTemplateId == null && entity.Settings?.ImportNewPercentualRecipeTemplateId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectOneRecipeTemplate);
                    }
                }

                // The animal type is required only for Exp files that create new recipes.
                if (entity.Settings?.AnimalTypeId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        if (entity.Settings?.ImportCreateNew == true)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectAnimalType);
                        }
                    }
                }

                // XF1, Exp and Bestmix XML Simple recipe files need a unit system, whether or not
                // new recipes are created.
                if (entity.Settings?.UnitSystemId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name
                        || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                        || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectUnitSystem);
                    }
                }

                // Checks AnalysisBaseName but reports it with the nutrient constraint type
                // message, and only for Exp files.
                if (entity.Settings?.AnalysisBaseName == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectNutrientConstraintType);
                    }
                }

                if (entity.Settings?.MaterialConstraintTypeName == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                     || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectMaterialConstraintType);
                    }
                }

                if (entity.Settings?.LanguageId == null)
                {
                    if (entity.Settings?.ImportUpdateDescriptions == true)
                    {
                        if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                        }
                    }
                }

                // A site is required only for the Bestmix XML Simple layout.
                if (entity.Settings?.SiteId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectSite);
                    }
                }

                // Once ImportCreateNew is true here, Settings is known to be non-null, so the
                // template checks below can access it without null-conditionals.
                if (entity.Settings?.ImportCreateNew == true)
                {
                    // Status is required only when the application uses recipe statuses and the
                    // layout is Bestmix XML Simple or JSON.
                    if (appSettings.UseRecipeStatuses)
                    {
                        if (entity.Settings?.ImportStatusId == null)
                        {
                            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name
                                || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name)
                            {
                                errors.Add(BestmixToken.UiLabel_NeedToSelectStatus);
                            }
                        }
                    }

                    // Each chosen template is checked separately with
                    // RecipeProductMasterValidationHelper. A failure reports the template's code
                    // and description through the ImportNewAbsoluteRecipeTemplate navigation
                    // property, so that property must be loaded along with the id.
                    if (entity.Settings.ImportNewAbsoluteRecipeTemplateId != null)
                    {
                        if (!RecipeProductMasterValidationHelper.ValidateProductMasterCreation(entity.Settings.ImportNewAbsoluteRecipeTemplateId.Value, permissions, appSettings))
                        {
                            var template = entity.Settings.ImportNewAbsoluteRecipeTemplate;
                            errors.Add(new TokenWithParameters(BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate)
                                .WithParameter(template.Code).WithParameter(template.DescriptionOrNoDescription));
                        }
                    }

                    if (entity.Settings.ImportNewPercentualRecipeTemplateId != null)
                    {
                        if (!RecipeProductMasterValidationHelper.ValidateProductMasterCreation(entity.Settings.ImportNewPercentualRecipeTemplateId.Value, permissions, appSettings))
                        {
                            var template = entity.Settings.ImportNewPercentualRecipeTemplate;
                            errors.Add(new TokenWithParameters(BestmixToken.ErrMsg_MissingFieldsForRecipeTemplate)
                                .WithParameter(template.Code).WithParameter(template.DescriptionOrNoDescription));
                        }
                    }
                }
            }

            // Product imports require product and recipe folders when creating. The product master
            // template is required when creating. Unit system, material constraint type and
            // language are required for Exp files, and language for XF1 as well.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
            {
                if (entity.Settings?.ImportProductFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectProductFolder);
                    }
                }

                if (entity.Settings?.ImportRecipeFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectRecipeFolder);
                    }
                }

                // Unlike recipe imports, the missing-template error here does not depend on
                // ImportCreateNew. A product import with neither template set always fails.
                if (entity.Settings?.ImportNewAbsoluteRecipeTemplateId == null && entity.Settings?.ImportNewPercentualRecipeTemplateId == null)
                {
                    errors.Add(BestmixToken.UiLabel_NeedToSelectOneRecipeTemplate);
                }

                if (entity.Settings?.ImportNewProductMasterTemplateId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectProductTemplate);
                    }
                }

                if (entity.Settings?.AnimalTypeId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        if (entity.Settings?.ImportCreateNew == true)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectAnimalType);
                        }
                    }
                }

                if (entity.Settings?.UnitSystemId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectUnitSystem);
                    }
                }

                if (entity.Settings?.MaterialConstraintTypeName == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectMaterialConstraintType);
                    }
                }

                if (entity.Settings?.LanguageId == null)
                {
                    if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                     || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectLanguage);
                    }
                }

                // The status requirement for product imports applies only to the JSON layout,
                // while recipe imports also cover Bestmix XML Simple. The product check is also
                // not tied to ImportCreateNew.
                if (appSettings.UseRecipeStatuses)
                {
                    if (entity.Settings?.ImportStatusId == null)
                    {
                        if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name)
                        {
                            errors.Add(BestmixToken.UiLabel_NeedToSelectStatus);
                        }
                    }
                }
            }

            // The ration template folder is needed only when new ration templates will be created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRationTemplates.Name)
            {
                if (entity.Settings?.ImportCreateNew == true)
                {
                    if (entity.Settings?.ImportRationTemplateFolderId == null)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectRationTemplateFolder);
                    }
                }
            }

            // The compendium rule folder is required unconditionally for this composed type.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCompendiumRules.Name)
            {
                if (entity.Settings?.ImportCompendiumRuleFolderId == null)
                {
                    errors.Add(BestmixToken.UiLabel_NeedToSelectCompendiumRuleFolder);
                }
            }

            // Contract imports need at least one of the agreement or option templates, plus a
            // folder, and both only when new contracts are created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportContracts.Name)
            {
                if (entity.Settings?.ImportNewAgreementContractTemplateId == null && entity.Settings?.ImportNewOptionContractTemplateId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectOneContractTemplate);
                    }
                }

                if (entity.Settings?.ImportNewContractsFolderId == null)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        errors.Add(BestmixToken.UiLabel_NeedToSelectContractFolder);
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Public static so other callers can reuse it. It appends to the given list instead of
        /// returning one. ObjectCollection1 must have entity ids. For ingredient price exports,
        /// ObjectCollection2 must also be non-empty, and that check uses IsNullOrEmpty, so a null
        /// id collection counts as empty.
        /// </summary>
        public static void ValidateItemSelectionImportExport(Configuration entity, List<NorrorelTranslateToken> errors)
        {
            var selection = entity.Selections.ObjectCollection1;

            if (!selection.EntityIds.Any())
            {
                errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(selection.DomainType.TranslateToken));
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name
                && entity.Selections.ObjectCollection2.EntityIds.IsNullOrEmpty())
            {
                errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(entity.Selections.ObjectCollection2.DomainType.TranslateToken));
            }
        }

        /// <summary>
        /// For recipe exports, the selected list objects must be ListRecipe for the Cast. A single
        /// recipe whose status settings do not allow export adds one error token for the whole
        /// selection.
        /// </summary>
        private static void ValidateExportRecipeStatusSetting(Configuration entity, List<NorrorelTranslateToken> errors)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
            {
                if (entity.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>().Any(x => !StatusSettingsHelper.CanExportRecipe(x)))
                {
                    errors.Add(BestmixToken.ErrMsg_MissingStatusSetting_CannotExportRecipes);
                }
            }
        }

        /// <summary>
        /// Shared helper for wizard folder and template rules. It reports RequiredValue only for an
        /// Import configuration whose main domain type equals domainType, whose ImportCreateNew is
        /// true, and whose fieldId is null. For example, a Sample import creating new samples with
        /// no ImportNewSampleFolderId fails, while the same import with ImportCreateNew false
        /// passes.
        /// </summary>
        private TokenWithParameters ValidateImportField(Configuration entity, string domainType, int? fieldId)
        {
            if (entity.ConfigurationTypeName == BestmixConfigurationType.Import.Name
                && entity.DomainTypeName == domainType
                && entity.Settings?.ImportCreateNew == true
                && fieldId == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. The weight unit is required for Import configurations on stock lists or
        /// forecast lists.
        /// </summary>
        private TokenWithParameters ValidateImportWeightUnit(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }
            var isImport = entity.ConfigurationTypeName == BestmixConfigurationType.Import.Name;
            var isForStockListOrForecastList = entity.DomainTypeName == BestmixDomainType.Stocklist.Name ||
                                               entity.DomainTypeName == BestmixDomainType.ForecastList.Name;

            if (isImport && isForStockListOrForecastList && entity.Settings?.ImportWeightUnitId == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. The coefficient folder is required when ImportCoefficientSets will create
        /// new coefficients.
        /// </summary>
        private TokenWithParameters ValidateFolderForNewCoefficients(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }
            // A missing Settings object is treated as "do not create coefficients", so no error is
            // reported in that case.
            var importCreateNewCoefficients = entity.Settings?.ImportCreateNewCoefficients ?? false;
            var isImportCoefficientSets = entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCoefficientSets.Name;

            if (isImportCoefficientSets && importCreateNewCoefficients && entity.Settings?.ImportCoefficientFolderId == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Wizard-only wrapper around ValidateImportField for the new-sample folder.
        /// </summary>
        private TokenWithParameters ValidateNewSampleFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Sample.Name, entity.Settings?.ImportNewSampleFolderId);
        }

        /// <summary>
        /// Incomplete samples get their own folder, required under the same Sample import
        /// conditions as the new-sample folder.
        /// </summary>
        private TokenWithParameters ValidateNewIncompleteSampleFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Sample.Name, entity.Settings?.ImportIncompleteSampleFolderId);
        }

        /// <summary>
        /// Lot imports creating new lots need both a folder and a template, each checked by its own
        /// rule.
        /// </summary>
        private TokenWithParameters ValidateNewLotFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Lot.Name, entity.Settings?.ImportNewLotFolderId);
        }

        private TokenWithParameters ValidateNewLotTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Lot.Name, entity.Settings?.ImportNewLotTemplateId);
        }

        /// <summary>
        /// Ingredient folder and template rules check only presence. The create-permission checks
        /// for them are in ValidateBeforeImport.
        /// </summary>
        private TokenWithParameters ValidateNewIngredientsFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Ingredient.Name, entity.Settings?.ImportNewIngredientsFolderId);
        }

        private TokenWithParameters ValidateNewIngredientTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Ingredient.Name, entity.Settings?.TemplateForNewIngredientsId);
        }

        /// <summary>
        /// Production order folder and template follow the same ValidateImportField pattern as
        /// lots.
        /// </summary>
        private TokenWithParameters ValidateNewProductionOrderFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.ProductionOrder.Name, entity.Settings?.ImportNewProductionOrderFolderId);
        }

        private TokenWithParameters ValidateNewProductionOrderTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.ProductionOrder.Name, entity.Settings?.ImportNewProductionOrderTemplateId);
        }

        private TokenWithParameters ValidateNewStockListFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Stocklist.Name, entity.Settings?.ImportNewStockListFolderId);
        }

        private TokenWithParameters ValidateNewForeCastListFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.ForecastList.Name, entity.Settings?.ImportNewForecastListFolderId);
        }

        private TokenWithParameters ValidateNewCoefficientSetFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.CoefficientSet.Name, entity.Settings?.ImportCoefficientSetFolderId);
        }

        private TokenWithParameters ValidateNewRecipeFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Recipe.Name, entity.Settings?.ImportRecipeFolderId);
        }

        /// <summary>
        /// Shared by both template fields of a Recipe import. With the ValidateImportField
        /// conditions met, each token is non-null only when its template id is missing, so an error
        /// comes back only when both are missing. Setting either template, absolute or percentual,
        /// clears the error on both fields.
        /// </summary>
        private TokenWithParameters ValidateNewAbsoluteOrPercentualRecipeTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            var token1 = this.ValidateImportField(entity, BestmixDomainType.Recipe.Name, entity.Settings?.ImportNewAbsoluteRecipeTemplateId);
            var token2 = this.ValidateImportField(entity, BestmixDomainType.Recipe.Name, entity.Settings?.ImportNewPercentualRecipeTemplateId);

            // A null token means that template is present or the rule does not apply. One usable
            // template is enough.
            if (token2 == null || token1 == null)
            {
                return null;
            }

            // Both tokens are the same RequiredValue token, so returning token1 serves either
            // field.
            return token1;
        }

        private TokenWithParameters ValidateNewProductFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Product.Name, entity.Settings?.ImportProductFolderId);
        }

        private TokenWithParameters ValidateNewProductMasterTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Product.Name, entity.Settings?.ImportNewProductMasterTemplateId);
        }

        /// <summary>
        /// The same ImportRecipeFolderId field is checked here for Product imports.
        /// ValidateNewRecipeFolder covers the Recipe case.
        /// </summary>
        private TokenWithParameters ValidateNewProductRecipeFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Product.Name, entity.Settings?.ImportRecipeFolderId);
        }

        /// <summary>
        /// Same either-template logic as for recipes, but gated on the Product domain type.
        /// </summary>
        private TokenWithParameters ValidateNewProductAbsoluteOrPercentualRecipeTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            var token1 = this.ValidateImportField(entity, BestmixDomainType.Product.Name, entity.Settings?.ImportNewAbsoluteRecipeTemplateId);
            var token2 = this.ValidateImportField(entity, BestmixDomainType.Product.Name, entity.Settings?.ImportNewPercentualRecipeTemplateId);

            if (token2 == null || token1 == null)
            {
                return null;
            }

            return token1;
        }

        private TokenWithParameters ValidateNewIngredientPriceListFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.IngredientPricelist.Name, entity.Settings?.ImportIngredientPriceListFolderId);
        }

        /// <summary>
        /// Wizard-only. Import configurations need a non-empty file path. Whether the file exists
        /// is checked later by ValidateBeforeImport.
        /// </summary>
        private TokenWithParameters ValidateImportFile(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }
            var isImport = entity.ConfigurationTypeName == BestmixConfigurationType.Import.Name;

            if (isImport)
            {
                // Settings is accessed without a null-conditional here, so this rule expects
                // Settings to be present on import configurations.
                var path = entity.Settings.ImportFile;

                if (string.IsNullOrEmpty(path))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. Export configurations need a file path, except translation exports, which
        /// use ExportFolder and ExportItem, and Bestmix Connect layouts, which use EndpointCode.
        /// </summary>
        private TokenWithParameters ValidateExportFile(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }
            var isExport = entity.ConfigurationTypeName == BestmixConfigurationType.Export.Name;
            var isTranslationExport = entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name;

            if (isExport && !isTranslationExport)
            {
                var path = entity.Settings.ExportFile;

                if (string.IsNullOrEmpty(path) && !BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(entity.Settings.ExportFileLayoutName))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. Any Bestmix Connect export layout requires an endpoint code, whatever the
        /// configuration type.
        /// </summary>
        private TokenWithParameters ValidateEndpointCode(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            if (BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(entity.Settings.ExportFileLayoutName))
            {
                if (string.IsNullOrEmpty(entity.Settings.EndpointCode))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Requires ExportCurrencyId for Export configurations on recipe or ingredient price lists.
        /// The wizard test is inside, so outside the wizard this rule returns null.
        /// </summary>
        private TokenWithParameters ValidateExportCurrency(Configuration entity)
        {
            var isForContractsPricelists = entity.ConfigurationTypeName == BestmixConfigurationType.Export.Name;
            var isForRecipePricelists =
                entity.DomainTypeName == BestmixDomainType.RecipePricelist.Name ||
                entity.DomainTypeName == BestmixDomainType.IngredientPricelist.Name;

            if (isForContractsPricelists && isForRecipePricelists && entity.Settings?.ExportCurrencyId == null)
            {
                if (_isOpenedFromWizard)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same conditions as ValidateExportCurrency, applied to ExportPriceWeightUnitId.
        /// </summary>
        private TokenWithParameters ValidateExportPriceWeightUnit(Configuration entity)
        {
            var isForContractsPricelists = entity.ConfigurationTypeName == BestmixConfigurationType.Export.Name;
            var isForRecipePricelists =
                entity.DomainTypeName == BestmixDomainType.RecipePricelist.Name ||
                entity.DomainTypeName == BestmixDomainType.IngredientPricelist.Name;

            if (isForContractsPricelists && isForRecipePricelists && entity.Settings?.ExportPriceWeightUnitId == null)
            {
                if (_isOpenedFromWizard)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// The report definition folder is required for report definition imports, and only in the
        /// wizard. ValidateBeforeImport checks the same folder before a run.
        /// </summary>
        private TokenWithParameters ValidateImportReportDefinitionFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportReportDefinitions.Name)
            {
                if (entity.Settings.ImportReportDefinitionFolderId == null && _isOpenedFromWizard)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same pattern for equation imports and their folder.
        /// </summary>
        private TokenWithParameters ValidateImportEquationFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportEquations.Name)
            {
                if (entity.Settings.ImportEquationFolderId == null && _isOpenedFromWizard)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Also requires ImportCreateNew, so a ration template import that only updates existing
        /// templates may leave the folder empty.
        /// </summary>
        private TokenWithParameters ValidateImportRationTemplateFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRationTemplates.Name)
            {
                if (entity.Settings.ImportRationTemplateFolderId == null && _isOpenedFromWizard && entity.Settings.ImportCreateNew)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// The compendium rule folder is required in the wizard regardless of the create flag.
        /// </summary>
        private TokenWithParameters ValidateImportCompendiumRuleFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCompendiumRules.Name)
            {
                if (entity.Settings.ImportCompendiumRuleFolderId == null && _isOpenedFromWizard)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Livestock feeding rations need an equation, a report definition and a report language.
        /// These three rules are not wizard-gated.
        /// </summary>
        private TokenWithParameters ValidateFeedingLivestockEquationFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LivestockFeedingRations.Name)
            {
                if (entity.Settings.FeedingLivestockEquationId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Batch recipe price calculation needs a price calculation equation, inside or outside the
        /// wizard.
        /// </summary>
        private TokenWithParameters ValidateRecipePriceCalculationEquation(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name)
            {
                if (entity.Settings.RecipePriceCalculationEquationId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateFeedingLivestockReportDefinitionFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LivestockFeedingRations.Name)
            {
                if (entity.Settings.FeedingLivestockReportDefinitionId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateFeedingLivestockReportLanguageFolder(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LivestockFeedingRations.Name)
            {
                if (entity.Settings.FeedingLivestockReportLanguageId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// For ApproveProductionOrders, a report configuration id is needed only when generating a
        /// report is ticked.
        /// </summary>
        private TokenWithParameters ValidateReportConfiguration(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ApproveProductionOrders.Name)
            {
                if (entity.Settings.ApprovePoGenerateReport && !entity.Settings.ApprovePoItemReportConfigurationId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same for the export configuration when exporting is ticked.
        /// </summary>
        private TokenWithParameters ValidateExportConfiguration(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ApproveProductionOrders.Name)
            {
                if (entity.Settings.ApprovePoExport && !entity.Settings.ExportProductionOrdersConfigurationId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only registration. For recursive update, premix ingredient update and
        /// substitution batches, recalculating prices requires an ingredient price list.
        /// </summary>
        private TokenWithParameters UpdateIngredientValidateIngredientPrice(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsSubstitution.Name)
            {
                if (entity.Settings.UpdateRecalculatePrices && !entity.Settings.UpdateIngredientPricelistId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// The recipe price list is required only when recipe prices and general prices are both
        /// set to be recalculated. Recursive update and substitution batches are covered.
        /// </summary>
        private TokenWithParameters RecursiveUpdateValidateRecipePrice(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsSubstitution.Name)
            {
                if (entity.Settings.RecursiveUpdateRecalculateRecipePrices && entity.Settings.UpdateRecalculatePrices && !entity.Settings.RecursiveUpdateRecipePricelistId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Only for recursive update: refreshing products together with analysis recalculation
        /// requires a post-processing configuration.
        /// </summary>
        private TokenWithParameters RecursiveUpdateValidatePostProcessingConfiguration(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name)
            {
                if (entity.Settings.RecursiveUpdateRefreshProducts && entity.Settings.UpdateRecalculateAnalysis && !entity.Settings.RecursiveUpdatePostProcessingConfigurationId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Passes a type predicate and a path selector to ValidateFolderPathRequired, so the folder
        /// is required only for translation exports.
        /// </summary>
        private TokenWithParameters ValidateExportFolder(Configuration entity)
        {
            return ValidateFolderPathRequired(entity, conf => conf.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name, conf => conf.Settings.ExportFolder);
        }

        /// <summary>
        /// Translation exports also need an ExportItem. An empty string is treated like null.
        /// </summary>
        private TokenWithParameters ValidateExportItem(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name)
            {
                if (string.IsNullOrEmpty(entity.Settings.ExportItem))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Material evaluation rations need a report definition.
        /// </summary>
        private TokenWithParameters ValidateMaterialEvaluationRationReportDefinition(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
            {
                if (entity.Settings.MaterialEvaluationReportDefinitionId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Second rule on ReportLanguageId, covering material evaluation rations, a composed type
        /// that ValidateReportLanguage does not check.
        /// </summary>
        private TokenWithParameters ValidateMaterialEvaluationRationReportLanguage(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
            {
                if (entity.Settings.ReportLanguageId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Product refresh and substitution batches need a post-processing recipes configuration.
        /// </summary>
        private TokenWithParameters ValidatePostProcessingRecipesConfiguration(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRefresh.Name ||
                entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsSubstitution.Name)
            {
                if (entity.Settings.PostProcessingRecipesConfigurationId == null)
                {
                    // Uses BestmixToken's own required-value message instead of the framework's
                    // RequiredValue used by the other rules.
                    return new TokenWithParameters(BestmixToken.ErrMsg_RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Generic required-path check. forThisEntity decides whether the rule applies, and getPath
        /// pulls the string to test. It returns RequiredValue only when the rule applies and the
        /// path is null or empty.
        /// </summary>
        public static TokenWithParameters ValidateFolderPathRequired(Configuration entity, Func<Configuration, bool> forThisEntity, Func<Configuration, string> getPath)
        {
            if (!forThisEntity(entity))
            {
                return null;
            }

            if (getPath(entity).IsNullOrEmpty())
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Registers the rule only when the validator was built for the wizard. Outside the wizard
        /// these fields have no rule at all, unlike the rules that check _isOpenedFromWizard at run
        /// time.
        /// </summary>
        public void AddRuleForWizard(Expression<Func<Configuration, object>> fieldPath, Func<Configuration, TokenWithParameters> rule)
        {
            if (_isOpenedFromWizard)
            {
                this.AddRule(fieldPath, rule);
            }
        }

        /// <summary>
        /// Reports an error only for an empty, non-null list. A null ExportFields makes Count
        /// evaluate to null, which does not equal 0, so it passes.
        /// </summary>
        public TokenWithParameters ValidateExportFields(Configuration entity)
        {
            if (entity.Settings.ExportFields?.Count == 0)
            {
                return new TokenWithParameters(BestmixToken.UiLabel_AtleastOneField);
            }

            return null;
        }

        /// <summary>
        /// Two independent cases. Exp, CSV or XF1 imports that update descriptions need a language.
        /// XF1 exports always need one.
        /// </summary>
        private TokenWithParameters ValidateLanguage(Configuration entity)
        {
            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
             || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name
             || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
            {
                if (entity.Settings?.ImportUpdateDescriptions == true)
                {
                    if (entity.Settings?.LanguageId == null)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            // This export branch runs even if the import branch passed, so a configuration with an
            // XF1 export layout and no language fails here.
            if (entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
            {
                if (entity.Settings?.LanguageId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. Because &amp;&amp; binds tighter than ||, the first condition is
        /// (ImportIngredients with XF1) or any Exp layout or any Bestmix XML Simple layout. For
        /// example, an ImportRecipes configuration with an Exp file and no unit system fails here.
        /// </summary>
        private TokenWithParameters ValidateUnitSystem(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name
                && entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name
             || (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                 || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name))
            {
                if (entity.Settings?.UnitSystemId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            // Lot imports in Bestmix XML need a unit system only when new lots are created.
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportLots.Name)
            {
                if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name)
                {
                    if (entity.Settings?.UnitSystemId == null)
                    {
                        if (entity.Settings?.ImportCreateNew == true)
                        {
                            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Ingredient and recipe imports in Exp or XF1 format need an analysis base. This rule is
        /// not wizard-gated.
        /// </summary>
        private TokenWithParameters ValidateAnalysisBaseName(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
            {
                if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                    || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.XF1.Name)
                {
                    if (entity.Settings?.AnalysisBaseName == null)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. Recipe or product imports from Exp files that create new items need an
        /// animal type.
        /// </summary>
        private TokenWithParameters ValidateAnimalType(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
            {
                if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name)
                {
                    if (entity.Settings?.ImportCreateNew == true)
                    {
                        if (entity.Settings?.AnimalTypeId == null)
                        {
                            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. Recipe imports in Bestmix XML Simple need a site.
        /// </summary>
        private TokenWithParameters ValidateSite(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
            {
                if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name)
                {
                    if (entity.Settings?.SiteId == null)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recipe and product imports in Exp or Bestmix XML format need a material constraint type.
        /// </summary>
        private TokenWithParameters ValidateMaterialConstraintTypeName(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name
                || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
            {
                if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Exp.Name
                    || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXML.Name)
                {
                    if (entity.Settings?.MaterialConstraintTypeName == null)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies when either the import or the export layout is CSV, since the same three
        /// separator settings serve both directions.
        /// </summary>
        private TokenWithParameters ValidateThousandSeparator(Configuration entity)
        {
            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name
                || entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                // Compares the thousand separator with both other characters. For example,
                // delimiter ';', decimal ',' and thousand ',' gives NotUnique here and in
                // ValidateDecimalSign, but not in ValidateDelimiter.
                if (entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportThousandSeparator ||
                    entity.Settings.ImportExportDecimalSign == entity.Settings.ImportExportThousandSeparator)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }

            return null;
        }

        /// <summary>
        /// Flags the delimiter when it equals the decimal sign or the thousand separator.
        /// </summary>
        private TokenWithParameters ValidateDelimiter(Configuration entity)
        {
            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name
                || entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                if (entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportDecimalSign ||
                    entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportThousandSeparator)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }

            return null;
        }

        /// <summary>
        /// Flags the decimal sign when it equals the delimiter or the thousand separator.
        /// </summary>
        private TokenWithParameters ValidateDecimalSign(Configuration entity)
        {
            if (entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name
                || entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name)
            {
                if (entity.Settings.ImportExportDelimiter == entity.Settings.ImportExportDecimalSign ||
                    entity.Settings.ImportExportDecimalSign == entity.Settings.ImportExportThousandSeparator)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
                }
            }

            return null;
        }

        /// <summary>
        /// The null Settings guard lets the rest access Settings directly. The check applies only
        /// to PostProcessingMultiblend configurations.
        /// </summary>
        private TokenWithParameters ValidatePPMBMainRecipeReportDefinition(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            // The id is required only when main recipe reports are switched on. With reports off,
            // a missing definition is fine.
            var reportEmpty = entity.Settings.PPMBRecipeGenerateReports && !entity.Settings.RecipeReportDefinitionId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Same pattern for sub-recipe reports and their report definition.
        /// </summary>
        private TokenWithParameters ValidatePPMBSubRecipeReportDefinition(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBSubRecipeGenerateReports && !entity.Settings.SubRecipeReportDefinitionId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Generating the prices report requires its report configuration id.
        /// </summary>
        private TokenWithParameters ValidatePPMBRecipePricesReportConfiguration(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBRecipeGeneratePricesReport && !entity.Settings.RecipePricesReportConfigurationId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Generating the consumption report requires its report configuration id.
        /// </summary>
        private TokenWithParameters ValidatePPMBRecipeConsumptionReportConfiguration(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBRecipeGenerateConsumptionReport && !entity.Settings.RecipeConsumptionReportConfigurationId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Exporting the multiblend project requires an export configuration id.
        /// </summary>
        private TokenWithParameters ValidatePPMBExportMultiblendProjectConfiguration(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBExportMultiblendProject && !entity.Settings.PPMBExportMultiblendProjectConfigurationId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Saving main recipe results as ingredient prices requires the target ingredient price
        /// list.
        /// </summary>
        private TokenWithParameters ValidatePPMBSaveAsIngredientPriceList(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBSaveAsIngredientPrice && !entity.Settings.PPMBSaveAsIngredientPriceListId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Saving sub-recipe results as ingredient prices requires a separate target list.
        /// </summary>
        private TokenWithParameters ValidatePPMBSubSaveAsIngredientPriceList(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBSubSaveAsIngredientPrice && !entity.Settings.PPMBSubSaveAsIngredientPriceListId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Saving recipe prices requires a recipe price list.
        /// </summary>
        private TokenWithParameters ValidatePPMBRecipePriceList(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBSaveRecipePrice && !entity.Settings.PPMBRecipePriceListId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Saving sub-recipe prices requires a separate recipe price list.
        /// </summary>
        private TokenWithParameters ValidatePPMBSubRecipePriceList(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name;
            var reportEmpty = entity.Settings.PPMBSaveSubRecipePrice && !entity.Settings.PPMBSubRecipePriceListId.HasValue;

            if (isProperType && reportEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// For deviation reports with Composition ticked, at least one constraint kind must be
        /// chosen. Swing min/max counts only when ValidateWith is recipe constraints.
        /// </summary>
        private TokenWithParameters ValidateCompositionConstraints(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var validateWith = entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            // For example, with Composition on, min/max and lower/upper off, and swing on: if
            // ValidateWith is recipe constraints, the last clause is false and there is no error.
            // With any other ValidateWith, the swing choice is ignored and RequiredValue is
            // returned.
            var isEmpty = entity.Settings.Composition &&
                          !entity.Settings.CompositionMinMax &&
                          !entity.Settings.CompositionLowerLimitUpperLimit &&
                          (!validateWith || !entity.Settings.CompositionSwingMinSwingMax);

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Consolidated composition offers only min/max and lower/upper limits, so swing and
        /// ValidateWith play no part.
        /// </summary>
        private TokenWithParameters ValidateConsolidatedCompositionConstraints(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var isEmpty = entity.Settings.ConsolidatedComposition &&
                          !entity.Settings.ConsolidatedCompositionMinMax &&
                          !entity.Settings.ConsolidatedCompositionLowerLimitUpperLimit;

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Same logic as composition constraints, applied to the Analysis options.
        /// </summary>
        private TokenWithParameters ValidateAnalysisConstraints(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var validateWith = entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            var isEmpty = entity.Settings.Analysis &&
                          !entity.Settings.AnalysisMinMax &&
                          !entity.Settings.AnalysisLowerLimitUpperLimit &&
                          (!validateWith || !entity.Settings.AnalysisSwingMinSwingMax);

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Rows must have a non-zero FolderId and LabelDefinitionId and a DisplayDeclarationSetId.
        /// A missing value is reported before duplicates are considered, so duplicate rows are
        /// flagged only once every row is complete.
        /// </summary>
        private TokenWithParameters ValidateBatchProcessingRecipesAssignLabelSelections(Configuration entity)
        {
            if (entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
            {
                if (entity.Settings != null && entity.Settings.RecipeLabelSettings != null)
                {
                    // Zero is treated as "not chosen" for the integer ids, while the declaration
                    // set id uses null for the same meaning.
                    if (entity.Settings.RecipeLabelSettings.Any(x => x.FolderId == 0)
                        || entity.Settings.RecipeLabelSettings.Any(x => x.LabelDefinitionId == 0)
                        || entity.Settings.RecipeLabelSettings.Any(x => x.DisplayDeclarationSetId == null))
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }

                // Groups rows by site, customer, label definition and first language. For example,
                // two rows with the same four values but different folders form a group of two and
                // count as a duplicate. A null Settings or list yields null instead of a list.
                var duplicates = entity.Settings?.RecipeLabelSettings?
                    .GroupBy(p => new { p.SiteId, p.CustomerId, p.LabelDefinitionId, p.Language1Id })
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key)
                    .ToList();

                // Any duplicate combination gives CombinationNotUnique. The duplicate keys
                // themselves are not put into the message.
                if (duplicates != null && duplicates.Count != 0)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.CombinationNotUnique);
                }
            }

            return null;
        }

        /// <summary>
        /// External sum options matter only for deviation reports validated against recipe
        /// constraints. With ExternalSum ticked, one of min/max, lower/upper or swing min/max must
        /// be chosen.
        /// </summary>
        private TokenWithParameters ValidateExternalSumOptions(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var validateWith = entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            var isEmpty = entity.Settings.ExternalSum &&
                          validateWith &&
                          !entity.Settings.ExternalSumMinMax &&
                          !entity.Settings.ExternalSumLowerUpper &&
                          !entity.Settings.ExternalSumSwingMinMax;

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// External ratio has only min/max and lower/upper choices, under the same
        /// recipe-constraints condition.
        /// </summary>
        private TokenWithParameters ValidateExternalRatioOptions(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var validateWith = entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            var isEmpty = entity.Settings.ExternalRatio &&
                          validateWith &&
                          !entity.Settings.ExternalRatioMinMax &&
                          !entity.Settings.ExternalRatioLowerUpper;

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// External combination has a single min/max choice, which must be ticked when
        /// ExternalCombination is on under recipe constraints.
        /// </summary>
        private TokenWithParameters ValidateExternalCombinationOptions(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperType = entity.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name;
            var validateWith = entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            var isEmpty = entity.Settings.ExternalCombination &&
                          validateWith &&
                          !entity.Settings.ExternalCombinationMinMax;

            if (isProperType && isEmpty)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Ingredient item reports that print site values need a site. The check needs all three
        /// of: Ingredient as second domain type, the ItemReportIngredients composed type and the
        /// SiteValues print option.
        /// </summary>
        private TokenWithParameters ValidateItemReportIngredientsSite(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            if (entity.DomainType2Name == BestmixDomainType.Ingredient.Name
                && entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name
                && entity.Settings.ItemReportIngredientsPrintValueName ==
                BestmixItemReportIngredientPrintValues.SiteValues.Name)
            {
                if (!entity.Settings.ItemReportIngredientsSiteId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// Same conditions with the CustomerValues print option, requiring a customer.
        /// </summary>
        private TokenWithParameters ValidateItemReportIngredientsCustomer(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            if (entity.DomainType2Name == BestmixDomainType.Ingredient.Name
                && entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name
                && entity.Settings.ItemReportIngredientsPrintValueName == BestmixItemReportIngredientPrintValues.CustomerValues.Name)
            {
                if (!entity.Settings.ItemReportIngredientsCustomerId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        /// <summary>
        /// For the PostProcessing composed type, at least one tab in PostProcessingTabSettings must
        /// be marked IsDefault. An empty list has no default tab and fails.
        /// </summary>
        private TokenWithParameters ValidateDefaultTab(Configuration entity)
        {
            if (entity.Settings == null)
            {
                return null;
            }

            var isProperParameter = entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.PostProcessing.Name;
            var defaultTabNotSet = !entity.Settings.PostProcessingTabSettings.Any(x => x.IsDefault);

            if (isProperParameter && defaultTabNotSet)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Wizard-only. A contract import creating new contracts needs a folder.
        /// </summary>
        private TokenWithParameters ValidateNewContractsFolder(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            return this.ValidateImportField(entity, BestmixDomainType.Contract.Name, entity.Settings?.ImportNewContractsFolderId);
        }

        /// <summary>
        /// Shared by both contract template fields. It returns RequiredValue only when both the
        /// agreement and the option template are missing, so choosing either one clears both
        /// fields.
        /// </summary>
        private TokenWithParameters ValidateNewAgreementOrOptionContractTemplate(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            var token1 = this.ValidateImportField(entity, BestmixDomainType.Contract.Name, entity.Settings?.ImportNewAgreementContractTemplateId);
            var token2 = this.ValidateImportField(entity, BestmixDomainType.Contract.Name, entity.Settings?.ImportNewOptionContractTemplateId);

            if (token2 == null || token1 == null)
            {
                return null;
            }

            return token1;
        }

        /// <summary>
        /// Wizard-only. Status is required when recipe or product imports in Bestmix XML Simple or
        /// JSON create new items. Unlike ValidateBeforeImport, this rule does not consult the
        /// application's UseRecipeStatuses setting.
        /// </summary>
        private TokenWithParameters ValidateImportStatus(Configuration entity)
        {
            if (!_isOpenedFromWizard)
            {
                return null;
            }

            // Treats the two Bestmix formats alike. Any other layout, or a missing Settings
            // object, makes this false.
            var bestmixFormat = entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name || entity.Settings?.ImportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name;

            if ((entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name || entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name) && bestmixFormat)
            {
                if (entity.Settings?.ImportCreateNew == true)
                {
                    if (entity.Settings?.ImportStatusId == null)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            return null;
        }
    }
}

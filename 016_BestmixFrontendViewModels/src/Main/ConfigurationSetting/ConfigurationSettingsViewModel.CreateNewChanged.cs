/*
 * Reacts to "create new" toggles in the configuration settings editor, checks several kinds of
 * configuration before use, and builds the form for a translation export folder. When create-new
 * is switched off for an import configuration, the branch chosen by ConfigurationComposedTypeName
 * passes each related setting name to the SetConfigurationSettingsBlobForeignKey API function.
 * Kinds with one related setting call ExecuteFunction directly; kinds with several chain the calls
 * and run them against Entity with a final Execute. The validation methods read Entity.Settings,
 * or the shared selection state, and return lists of translate tokens, where an empty list means
 * nothing was found. Both toggle handlers end by setting IsDirty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Sets the required flag and Settings.ImportCreateNew to the new toggle value before
        /// branching. A composed type name that matches none of the listed kinds gets no API call,
        /// but the entity is still marked dirty.
        /// </summary>
        private async Task CreateNewChanged(bool createNew)
        {
            FieldIsRequired = createNew;
            Entity.Settings.ImportCreateNew = createNew;

            if (createNew)
            {
                // When create-new is switched on, only production order imports change another
                // setting; every other kind keeps its settings as they are.
                if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportProductionOrders.Name)
                {
                    Entity.Settings.AutoAssignProductVersion = true;
                }
            }
            else
            {
                if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportIngredientPrices.Name)
                {
                    // Each call passes the setting's property name as a string argument, so it
                    // must match the settings property name exactly.
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportIngredientPriceListFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportLots.Name)
                {
                    // The chained calls run only when Execute(Entity) is awaited; ChainFunction on
                    // its own only queues a call.
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewLotFolderId"))
                          .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewLotTemplateId"))
                          .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportProductionOrders.Name)
                {
                    // Undoes the true value set when create-new was switched on, so turning the
                    // toggle on and off again leaves AutoAssignProductVersion false.
                    Entity.Settings.AutoAssignProductVersion = false;
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewProductionOrderFolderId"))
                            .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewProductionOrderTemplateId"))
                            .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportIngredients.Name)
                {
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewIngredientsFolderId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("TemplateForNewIngredientsId"))
                             .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportStockLists.Name)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportNewStockListFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportForecastLists.Name)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportNewForecastListFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportCoefficientSets.Name)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportCoefficientSetFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportRecipes.Name)
                {
                    // Recipe imports pass five setting names, which go beyond folder and template
                    // ids to include AnimalTypeId and SiteId.
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportRecipeFolderId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewAbsoluteRecipeTemplateId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewPercentualRecipeTemplateId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("AnimalTypeId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("SiteId"))
                             .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportProducts.Name)
                {
                    // Product imports pass the recipe folder, both recipe templates and
                    // AnimalTypeId, as recipe imports do, but not SiteId, and add the product
                    // folder and product master template.
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportProductFolderId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportRecipeFolderId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewAbsoluteRecipeTemplateId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewPercentualRecipeTemplateId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("AnimalTypeId"))
                             .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewProductMasterTemplateId"))
                             .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportSamples.Name)
                {
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewSampleFolderId"))
                            .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportIncompleteSampleFolderId"))
                            .Execute(Entity);
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportRationTemplates.Name)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportRationTemplateFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportCompendiumRules.Name)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportCompendiumRuleFolderId"));
                }
                else if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportContracts.Name)
                {
                    await this.ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewContractsFolderId"))
                            .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewAgreementContractTemplateId"))
                            .ChainFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, new FunctionArgument().WithString("ImportNewOptionContractTemplateId"))
                            .Execute(Entity);
                }
            }

            // Runs on every path, so the edit counts as changed even when no branch matched and no
            // API call was made.
            IsDirty = true;
        }

        /// <summary>
        /// Only coefficient set imports with bindingField "ImportCoefficientFolderId" change
        /// settings here. Any other combination only marks the entity dirty. This setting name
        /// differs from "ImportCoefficientSetFolderId", which the main toggle handles.
        /// </summary>
        private async Task CreateNewSubEntityChanged(bool createNew, string bindingField)
        {
            if (Entity.ConfigurationComposedTypeName == NorrorelEnums.BestmixConfigurationComposedType.ImportCoefficientSets.Name &&
                bindingField == "ImportCoefficientFolderId")
            {
                Entity.Settings.ImportCreateNewCoefficients = createNew;
                SecondFieldIsRequired = createNew;

                // Switching on only updates the two flags; the API function is called only when
                // switching off.
                if (!createNew)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithString("ImportCoefficientFolderId"));
                }
            }

            IsDirty = true;
        }

        /// <summary>
        /// Checks in order whether the path is empty, whether the directory exists and whether it
        /// can be written to. It stops at the first failure, so the result holds at most one token.
        /// Settings is read with ?., so a missing Settings gives a null path here.
        /// </summary>
        private IEnumerable<NorrorelTranslateToken> GetTranslationExportValidationErrors()
        {
            var list = new List<NorrorelTranslateToken>();

            var path = Entity.Settings?.ExportFolder;
            if (path.IsNullOrEmpty())
            {
                list.Add(new TokenWithParameters(NorrorelTranslateToken.RequiredValue));
                return list;
            }

            // Directory.Exists checks the file system of the machine that runs this view model.
            if (!System.IO.Directory.Exists(path))
            {
                list.Add(new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_FolderPathDoesNotExists));
                return list;
            }

            if (!FileHelper.HasWritePermissionOnDir(path))
            {
                list.Add(new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_FolderPathNoAccess));
                return list;
            }

            // A fresh empty list is returned on success, so callers never see the earlier list.
            return new List<NorrorelTranslateToken>();
        }

        private IEnumerable<NorrorelTranslateToken> GetCopyToDimensionValidationErrors()
        {
            var list = new List<NorrorelTranslateToken>();

            // Items with a null IsSelected are ignored. For example, items [null, false] add the
            // error, and [null, true] do not. An empty selection list also adds the error.
            if (_sharedState.Configuration.Selections.DimensionSelectionItems.Where(x => x.IsSelected.HasValue).Any(x => x.IsSelected.Value) == false)
            {
                list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
            }

            return list;
        }

        private IEnumerable<NorrorelTranslateToken> GetDeviationReportValidationErrors()
        {
            var list = new List<NorrorelTranslateToken>();

            // Whether recipe constraints are used changes both which sections count as selected
            // and which sections must have a constraint.
            var hasRC = Entity.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;

            // Each of these flags is true when its section is switched on but none of the
            // constraint options listed for it is. So a true flag marks a selected section that
            // has no constraint. For external combination only the min/max option is checked.
            var consolidatedHasMinMax = Entity.Settings.ConsolidatedComposition && (!Entity.Settings.ConsolidatedCompositionMinMax && !Entity.Settings.ConsolidatedCompositionLowerLimitUpperLimit);
            var compositionHasMinMax = Entity.Settings.Composition && (!Entity.Settings.CompositionMinMax && !Entity.Settings.CompositionLowerLimitUpperLimit);
            var analysisHasMinMax = Entity.Settings.Analysis && (!Entity.Settings.AnalysisMinMax && !Entity.Settings.AnalysisLowerLimitUpperLimit);
            var externalSumHasMinMax = Entity.Settings.ExternalSum && (!Entity.Settings.ExternalSumMinMax && !Entity.Settings.ExternalSumLowerUpper &&
                                                                        !Entity.Settings.ExternalSumSwingMinMax);
            var externalRatioHasMinMax = Entity.Settings.ExternalRatio && (!Entity.Settings.ExternalRatioMinMax && !Entity.Settings.ExternalRatioLowerUpper);
            var externalCombinationHasMinMax = Entity.Settings.ExternalCombination && !Entity.Settings.ExternalCombinationMinMax;

            // With recipe constraints, the external sum, ratio and combination sections and the
            // declaration also count as a selection. Without them, only composition, consolidated
            // composition and analysis count.
            if (hasRC)
            {
                if (!Entity.Settings.Composition && !Entity.Settings.ConsolidatedComposition && !Entity.Settings.Analysis &&
                    !Entity.Settings.ExternalSum && !Entity.Settings.ExternalRatio && !Entity.Settings.ExternalCombination && !Entity.Settings.Declaration)
                {
                    list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem); 
                }
            }
            else
            {
                if (!Entity.Settings.Composition && !Entity.Settings.ConsolidatedComposition && !Entity.Settings.Analysis)
                {
                    list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem); 
                }
            }

            // && binds tighter than ||, so each pair forms one case. Under recipe constraints,
            // composition and analysis can also be satisfied by their swing min/max option. For
            // example, with Composition on, CompositionMinMax and CompositionLowerLimitUpperLimit
            // off and CompositionSwingMinSwingMax on, the composition case is false. Consolidated
            // composition fails whatever hasRC is. The external sections are checked only under
            // recipe constraints. Both tokens can end up in the list.
            if (compositionHasMinMax && hasRC && !Entity.Settings.CompositionSwingMinSwingMax || compositionHasMinMax && !hasRC ||
                consolidatedHasMinMax ||
                analysisHasMinMax && hasRC && !Entity.Settings.AnalysisSwingMinSwingMax || analysisHasMinMax && !hasRC ||
                externalSumHasMinMax && hasRC || externalRatioHasMinMax && hasRC || externalCombinationHasMinMax && hasRC)
            {
                list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneConstraint);
            }

            return list;
        }

        /// <summary>
        /// An empty or missing label list returns at once with a single token. Otherwise the
        /// zero-id check and the duplicate check run independently, and each can add one token.
        /// </summary>
        private IEnumerable<NorrorelTranslateToken> GetBatchProcessingRecipesAssignLabelValidationErrors()
        {
            var list = new List<NorrorelTranslateToken>();

            var obs = Entity.Settings.RecipeLabelSettings;
            if (obs.IsNullOrEmpty())
            {
                list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_SelectAtLeastOneLabelSelection);
                return list;
            }

            // RequiredValue is added once, however many rows have a zero folder, label definition
            // or declaration set id.
            if (obs.Any(x => x.FolderId == 0) || obs.Any(x => x.LabelDefinitionId == 0) || obs.Any(x => x.DeclarationSetId == 0))
            {
                list.Add(NorrorelTranslateToken.RequiredValue);
            }

            // An anonymous type compares by the values of all four properties. For example, two
            // rows with the same site, customer, label definition and language form a group of two
            // and are reported even if their folders differ.
            var invalid = obs.GroupBy(p => new { p.SiteId, p.CustomerId, p.LabelDefinitionId, p.Language1Id }).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (invalid.Count > 0)
            {
                // One token is added however many duplicate groups exist. Its parameter names the
                // label definition and main language fields, joined by a comma.
                list.Add(Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_CombinationNotUniqueWithFields.WithParams(Bestmix.Domain.TranslateTokens.BestmixToken.Field_LabelDefinition.TokenTranslatedValue + ", " + Bestmix.Domain.TranslateTokens.BestmixToken.Field_MainLanguage.TokenTranslatedValue));
            }

            return list;
        }

        private IEnumerable<NorrorelTranslateToken> GetImportSettingsValidationErrors()
        {
            // All import checks are done by ConfigurationValidator, which also gets the current
            // permissions and app settings.
            return ConfigurationValidator.ValidateBeforeImport(Entity, Permissions, _appSettings);
        }

        /// <summary>
        /// Only the absolute and percentual recipe template names are acted on; any other setting
        /// name does nothing. After one template is set, field errors for the other template are
        /// removed while that other template still has no value.
        /// </summary>
        private async Task SetSettingsForeignKeyRecipeTemplate(ListRecipeTemplate recipeTemplate, string settingName)
        {
            if (settingName == "ImportNewAbsoluteRecipeTemplateId")
            {
                await SetSettingsForeignKey(recipeTemplate, settingName);

                if (Entity.Settings.ImportNewPercentualRecipeTemplateId.HasValue == false)
                {
                    // Contains is a substring match, so every field error whose name includes this
                    // text is removed, not only an exact field name.
                    Entity.FieldErrors.RemoveAll(x => x.FieldName.Contains("ImportNewPercentualRecipeTemplate"));
                }
            }

            if (settingName == "ImportNewPercentualRecipeTemplateId")
            {
                await SetSettingsForeignKey(recipeTemplate, settingName);

                if (Entity.Settings.ImportNewAbsoluteRecipeTemplateId.HasValue == false)
                {
                    Entity.FieldErrors.RemoveAll(x => x.FieldName.Contains("ImportNewAbsoluteRecipeTemplate"));
                }
            }
        }

        /// <summary>
        /// Builds a new form context with one required folder field bound to Settings.ExportFolder
        /// and replaces GeneralSettingsFormContext with it.
        /// </summary>
        private void CreateAndSetTranslationsExportSettingsFormContext()
        {
            var formContext = new NorrorelFormContext<Configuration>(this);

            formContext.AddFieldFolderEdit(Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_ExportFolder, Bestmix.Domain.TranslateTokens.BestmixToken.Select_Folder,
                x => x.Settings.ExportFolder, displayWidth: DisplayWidth.Wider).WithIsRequired(true);

            // The entity is given to the context only after the field is added, and the context is
            // published only after that.
            formContext.Entity = Entity;
            GeneralSettingsFormContext = formContext;
        }
    }
}

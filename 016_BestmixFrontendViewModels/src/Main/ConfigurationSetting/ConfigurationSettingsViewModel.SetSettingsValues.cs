/*
 * Builds the form and grid contexts for the configuration settings editor and applies the values
 * the editor sends back to the entity's settings. Lookup selections go through
 * SetSettingsForeignKey, which can switch on a related "do change" flag and then stores the id
 * through SetConfigurationSettingsBlobForeignKey. That call uses a shared function when
 * UseSharedFunctions is set and an API function otherwise. String settings are assigned directly
 * by SetSettingsEnum, and report parameter edits go to the API one parameter at a time. Most
 * change paths set IsDirty, and _sharedState is read as spreadsheet or material evaluation wizard
 * state where a change affects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Builds the claims form with two lookups over one claim selection table list, both
        /// filtered to tables with read permission. Each selection is stored under its own settings
        /// property name through SetSettingsForeignKey.
        /// </summary>
        private async Task CreateAndSetClaimsSettingsFormContext()
        {
            var ctx = new NorrorelFormContext<Configuration>(this);

            // Fetched once and shared by both lookups, so they offer the same options.
            var claimSelectionTableOptions = await ApiClient.GetListObjects<ListClaimSelectionTable>();
            var claimTableFilter = new NorrorelFilter<ListClaimSelectionTable>();
            claimTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

            // Picks the domain type named in the first lookup's label. The recipe project check
            // runs first, so a recipe project configuration is labelled as recipe even if its
            // composed type is item report products. An item report products configuration is
            // labelled as product, and anything else uses DomainType2. Example: DomainType2Name
            // equals RecipeProject's name, so the label uses Recipe's translated name, lower-cased
            // with UI capitalization.
            NorrorelDomainType domainType = Entity.DomainType2;
            if (Entity.DomainType2Name == BestmixDomainType.RecipeProject.Name)
            {
                domainType = BestmixDomainType.Recipe;
            }
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name)
            {
                domainType = BestmixDomainType.Product;
            }

            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ClaimSelectionTableForEntity.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), x => x.Settings.ClaimSelectionTable, claimSelectionTableOptions, claimTableFilter, additionalOnSelectItemChanged: async (ListClaimSelectionTable o) => await SetSettingsForeignKey(o, "ClaimSelectionTableId"));
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ClaimSelectionTableForMaterial, x => x.Settings.MaterialClaimSelectionTable, claimSelectionTableOptions, claimTableFilter, additionalOnSelectItemChanged: async (ListClaimSelectionTable o) => await SetSettingsForeignKey(o, "MaterialClaimSelectionTableId"));

            // Entity is set after the fields are added, and the context is assigned to the
            // property last, so readers of ClaimsSettingsFormContext get it only once it is
            // complete.
            ctx.Entity = Entity;
            ClaimsSettingsFormContext = ctx;

        }

        /// <summary>
        /// IsDirty is set before the call, so the view model stays dirty even if the API call
        /// fails. With shared functions on, only the flag changes and nothing is sent.
        /// </summary>
        private async Task UpdateWorkingCopy()
        {
            IsDirty = true;
            
            if (UseSharedFunctions == false)
            {
                await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
            }
        }
        

        /// <summary>
        /// The argument is ignored. This overload and the string one only give a bool or string
        /// change callback that returns Task a way to mark the view model dirty.
        /// </summary>
        public Task FlagIsDirty(bool arg)
        {
            IsDirty = true;
            return Task.CompletedTask;
        }

        public Task FlagIsDirty(string arg)
        {
            IsDirty = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the report parameter grid. Every column is unsortable and the extended
        /// description is hidden. Only the value column can be edited; it is a variable-type field
        /// driven by each row's DataType, ListValues and NumberOfDecimals, and its edits go to
        /// OnParameterEdited.
        /// </summary>
        private void CreateAndSetReportParameterSettingsGridContext()
        {
            var ctx = new NorrorelGridContext<ParameterValue>();
            
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code).WithIsSortable(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText).WithIsSortable(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsSortable(false).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType.TranslateToken.TokenTranslatedValue).WithIsSortable(false);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription).WithIsSortable(false);
            ctx.AddFieldVariableType("ParameterValue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000, true, OnParameterEdited);

            // A delegate rather than a snapshot, so the grid reads
            // Entity.Settings.ReportParameters each time it asks and follows a replaced entity or
            // list.
            ctx.DynamicItems = () => Entity.Settings.ReportParameters;

            ReportParameterSettingsGridContext = ctx;
        }

        /// <summary>
        /// The row's VisualValue is updated first so the grid shows the new value at once. The
        /// parameter id, the raw value as a JSON object and the data type as an enum are then sent
        /// to the API. IsDirty is set only after the awaited call returns, so an exception leaves
        /// the row changed but the view model not flagged.
        /// </summary>
        private async Task OnParameterEdited(RowCellValue arg)
        {
            // The cast holds because the grid context is typed to ParameterValue rows.
            var parameterValue = (ParameterValue)arg.CurrentRow;
            var newValue = arg.CellValue;
            parameterValue.VisualValue = newValue;

            var argument = new FunctionArgument()
                .WithInt(parameterValue.ParameterId)
                .WithJsonObject(newValue)
                .WithEnum((NorrorelEnum)parameterValue.DataType);

            await ExecuteFunction(ApiFunction.SetConfigurationSettingsParameterValue, Entity, argument);
            IsDirty = true;
        }

        /// <summary>
        /// A different spreadsheet definition makes the stored layout stale, so it is cleared in
        /// the shared state before the key is set. The check compares against
        /// SpreadsheetDefinitionId whatever propertyName is. Example: current id 5 and new id 7
        /// clears the layout, new id 5 keeps it, and a null listObject clears it unless the current
        /// id is also null.
        /// </summary>
        private async Task SetSpreadSheetDefinition(ListObject listObject, string propertyName, bool shouldUpdateCheckbox = false)
        {
            if (_sharedState is ISpreadsheetState st && (Entity.Settings.SpreadsheetDefinitionId != listObject?.Id))
            {
                st.Layout = null;
            }
            await SetSettingsForeignKey(listObject, propertyName, shouldUpdateCheckbox);
        }
        
        /// <summary>
        /// When opened from the wizard, both the ingredients step and the material evaluation are
        /// flagged as having pending changes before the key is stored. The shared state is read as
        /// SharedMaterialEvaluation for this.
        /// </summary>
        private Task StorageLossChanged(ListObject listObject, string propertyName)
        {
            if (IsOpenedFromWizard)
            {
                var wizardState = _sharedState as SharedMaterialEvaluation;
                wizardState.HasIngredientsStepPendingChanges = wizardState.HasMaterialEvaluationPendingChanges = true;
            }

            // Returns the task directly instead of awaiting it, so callers await the foreign key
            // update itself.
            return SetSettingsForeignKey(listObject, propertyName);
        }
        
        /// <summary>
        /// When shouldUpdateCheckbox is true, the property name also switches on the matching "do
        /// change" flag, so choosing a value enables its option. The checks are independent ifs
        /// over distinct names, so at most one flag is set, and flags are only ever set to true
        /// here. Example: "ChangeSiteId" with shouldUpdateCheckbox sets DoChangeSite, then stores
        /// the id under ChangeSiteId.
        /// </summary>
        public async Task SetSettingsForeignKey(ListObject listObject, string propertyName, bool shouldUpdateCheckbox = false)
        {
            if (shouldUpdateCheckbox)
            {
                if (propertyName == "ChangeAnimalTypeId")
                {
                    Entity.Settings.DoChangeAnimalType = true;
                }

                if (propertyName == "ChangeSiteId")
                {
                    Entity.Settings.DoChangeSite = true;
                }

                // The five template properties share the single DoChangeTemplate flag.
                if (propertyName == "ChangeRecipeTemplateId" || propertyName == "ChangeRationTemplateId" || propertyName == "ChangeIngredientTemplateId" || propertyName == "ChangeCustomerTemplateId" || propertyName == "ChangeProductMasterTemplateId")
                {
                    Entity.Settings.DoChangeTemplate = true;
                }

                if (propertyName == "ChangeResponsibleId")
                {
                    Entity.Settings.DoChangeResponsible = true;
                }

                if (propertyName == "ImportCoefficientSetFolderId")
                {
                    Entity.Settings.ImportCreateNew = true;
                }

                if (propertyName == "ImportCoefficientFolder")
                {
                    Entity.Settings.ImportCreateNewCoefficients = true;
                }

                if (propertyName == "ChangeStatusId")
                {
                    Entity.Settings.DoChangeStatus = true;
                }

                if (propertyName == "ChangeCustomerId")
                {
                    Entity.Settings.DoChangeCustomer = true;
                }

                // Both price list properties, the regular one and the concentrate one, share
                // DoChangeIngredientPriceList.
                if (propertyName == "ChangeIngredientPriceListId" || propertyName == "ChangeIngredientPriceListConcentrateId")
                {
                    Entity.Settings.DoChangeIngredientPriceList = true;
                }

                if (propertyName == "ChangeEquationId")
                {
                    Entity.Settings.DoChangeEquation = true;
                }

                if (propertyName == "ChangeProductionLineId")
                {
                    Entity.Settings.DoChangeProductionLine = true;
                }

                // Here the property name passed in is the flag's own name.
                if (propertyName == "DoChangeEvaporationMethod")
                {
                    Entity.Settings.DoChangeEvaporationMethod = true;
                }

                if (propertyName == "PostProcessingConfigurationMainRecipeId")
                {
                    Entity.Settings.DoChangePPConfigurationMainRecipe = true;
                }

                if (propertyName == "PostProcessingConfigurationSubRecipeId")
                {
                    Entity.Settings.DoChangePPConfigurationSubRecipe = true;
                }
            }

            // A null listObject sends a null id, which clears the key. IsDirty is set only after
            // the awaited call completes.
            await SetConfigurationSettingsBlobForeignKey(listObject?.Id, propertyName);
            IsDirty = true;
        }

        /// <summary>
        /// Both paths send the same arguments in the same order, property name then id; only the
        /// function that runs differs.
        /// </summary>
        private async Task SetConfigurationSettingsBlobForeignKey(int? id, string propertyName)
        {
            if (UseSharedFunctions)
            {
                await ExecuteSharedFunction(SharedFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument()
                    .WithString(propertyName)
                    .WithInt(id));
            }
            else
            {
                await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument()
                    .WithString(propertyName)
                    .WithInt(id));
            }
        }

        /// <summary>
        /// This sets a settings property named by a string from the editor. When Settings is null
        /// it returns without setting IsDirty. A name not listed here leaves the settings
        /// unchanged, but it still marks the view model dirty unless saveDirty is false.
        /// </summary>
        public Task SetSettingsEnum(string value, string propertyName, bool shouldUpdateCheckbox = false, bool saveDirty = true)
        {
            if (Entity.Settings == null)
            {
                return Task.CompletedTask;
            }

            switch (propertyName)
            {
                case "IngredientAnalysisBaseName":
                    Entity.Settings.IngredientAnalysisBaseName = value;
                    break;

                case "AnalysisBaseName":
                    Entity.Settings.AnalysisBaseName = value;
                    break;

                case "Level1SortingMethodName":
                    Entity.Settings.Level1SortingMethodName = value;
                    break;

                case "Level2SortingMethodName":
                    Entity.Settings.Level2SortingMethodName = value;
                    break;

                case "CompositionDisplayTypeName":
                    Entity.Settings.CompositionDisplayTypeName = value;
                    break;

                case "CompositionLoadingSheetOptionName":
                    // Unlike the other cases, this one does not assign the settings property
                    // itself but hands the value to LoadingSheetOptionChanged.
                    LoadingSheetOptionChanged(value);
                    break;

                case "ImportFileLayoutName":
                    Entity.Settings.ImportFileLayoutName = value;
                    break;

                case "ExportFileLayoutName":
                    // HideCustomerAnalysisValuesExport is false only for the XF1 and Csv layouts,
                    // and in that case ExportCustomerAnalysisValues is reset to false. Example:
                    // the XF1 name gives false and the export flag is cleared; any other layout
                    // name gives true and the flag is left as it was.
                    HideCustomerAnalysisValuesExport =
                        value != BestmixImportExportFileLayoutType.XF1.Name &&
                        value != BestmixImportExportFileLayoutType.Csv.Name;
                    if(!HideCustomerAnalysisValuesExport)
                    {
                        Entity.Settings.ExportCustomerAnalysisValues = false;
                    }
                    Entity.Settings.ExportFileLayoutName = value;
                    break;

                case "ExportLevel1SortingMethodName":
                    Entity.Settings.ExportLevel1SortingMethodName = value;
                    break;

                case "ExportLevel2SortingMethodName":
                    Entity.Settings.ExportLevel2SortingMethodName = value;
                    break;

                case "SortingOptionsConsumptionMethodName":
                    Entity.Settings.SortingOptionsConsumptionMethodName = value;
                    break;

                case "SortingOptionsRecipesMethodName":
                    Entity.Settings.SortingOptionsRecipesMethodName = value;
                    break;

                case "RecipeCompositionDisplayTypeName":
                    Entity.Settings.RecipeCompositionDisplayTypeName = value;
                    break;

                case "MaterialCompositionSortingMethodName":
                    Entity.Settings.MaterialCompositionSortingMethodName = value;
                    break;

                case "LotCompositionSortingMethodName":
                    Entity.Settings.LotCompositionSortingMethodName = value;
                    break;

                case "ExportMimimumOptimizationStatusName":
                    Entity.Settings.ExportMimimumOptimizationStatusName = value;
                    break;

                case "IngredientDetailPriceBaseName":
                    Entity.Settings.IngredientDetailPriceBaseName = value;
                    // With shouldUpdateCheckbox, choosing a price base also enables
                    // DoChangePriceBase; the analysis base case below does the same for
                    // DoChangeAnalysisBase.
                    if(shouldUpdateCheckbox)
                    {
                        Entity.Settings.DoChangePriceBase = true;
                    }

                    break;

                case "IngredientDetailAnalysisBaseName":
                    Entity.Settings.IngredientDetailAnalysisBaseName = value;
                    if(shouldUpdateCheckbox)
                    {
                        Entity.Settings.DoChangeAnalysisBase = true;
                    }

                    break;

                case "PostProcessingProductActivationTypeName":
                    Entity.Settings.PostProcessingProductActivationTypeName = value;
                    break;

                case "BatchWeightOptionName":
                    {
                        Entity.Settings.BatchWeightOptionName = value;
                        // Compared after the assignment, so the numeric batch weight input shows
                        // only while the option is Default.
                        BatchWeightNumericInputVisible = Entity.Settings.BatchWeightOptionName == BestmixBatchWeightOptions.Default.Name;
                        break;
                    }

                case "FeedingLivestockCalculationTypeName":
                    Entity.Settings.FeedingLivestockCalculationTypeName = value;
                    break;

                case "SaveIngredientPriceTypeName":
                    Entity.Settings.SaveIngredientPriceTypeName = value;
                    break;

                case "SiteAnalysisValuesName":
                    Entity.Settings.SiteAnalysisValuesName = value;
                    break;

                case "CustomerAnalysisValuesName":
                    Entity.Settings.CustomerAnalysisValuesName = value;
                    break;

                case "SaveIngredientAnalysisTypeName":
                    Entity.Settings.SaveIngredientAnalysisTypeName = value;
                    break;

                case "MaterialConstraintTypeName":
                    Entity.Settings.MaterialConstraintTypeName = value;
                    break;

                case "ImportRecipeConstraintsInFileTypeName":
                    Entity.Settings.ImportRecipeConstraintsInFileTypeName = value;
                    break;

                case "ProductUsePricesOptionName":
                    Entity.Settings.ProductUsePricesOptionName = value;
                    break;

                case "ImportExportDecimalSign":
                    Entity.Settings.ImportExportDecimalSign = value;
                    break;

                case "ImportExportThousandSeparator":
                    Entity.Settings.ImportExportThousandSeparator = value;
                    break;

                case "ImportExportDelimiter":
                    Entity.Settings.ImportExportDelimiter = value;
                    break;

                case "ForecastForTypeName":
                    Entity.Settings.ForecastForTypeName = value;
                    // The value is stored first, so OnForecastListForSelected runs with the
                    // settings already updated.
                    OnForecastListForSelected(value);
                    break;

                case "DeviationType":
                    Entity.Settings.DeviationType = value;
                    break;

                case "ValidateWith":
                    Entity.Settings.ValidateWith = value;
                    break;

                case "ValidateType":
                    Entity.Settings.ValidateType = value;
                    break;

                case "UseHistoricalRecalculatedAnalysis":
                    Entity.Settings.UseHistoricalRecalculatedAnalysis = value;
                    break;

                case "UseHistoricalRecalculatedPrice":
                    Entity.Settings.UseHistoricalRecalculatedPrice = value;
                    break;

                case "ImportForecastOnName":
                    Entity.Settings.ImportForecastOnName = value;
                    break;
            }

            // Passing saveDirty false lets a caller set a value without marking the view model
            // dirty, for example while loading.
            if (saveDirty)
            {
                IsDirty = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Collects translate tokens for every failed report check; an empty list means the
        /// settings are valid. The checks are independent, so several tokens can come back.
        /// Example: no report language and preview off with a blank export file gives two tokens.
        /// </summary>
        private IEnumerable<NorrorelTranslateToken> GetReportSettingsValidationErrors()
        {
            var tokens = new List<NorrorelTranslateToken>();

            // The null-conditionals make a missing entity or settings count as a missing report
            // language.
            if (Entity?.Settings?.ReportLanguageId == null)
            {
                tokens.Add(BestmixToken.UILabel_NeedToReportLanguage);
            }

            // For ingredient item reports, the site is checked before the customer and the two are
            // chained with else-if, so at most one of these two tokens is added.
            if (Entity?.DomainType2Name == BestmixDomainType.Ingredient.Name && Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportIngredients.Name)
            {
                if (IsIngredientPrintValueSite && Entity.Settings.ItemReportIngredientsSiteId == null)
                {
                    tokens.Add(BestmixToken.UILabel_ItemReportIngredientsNeedToSelectSite);
                }
                else if (IsIngredientPrintValueCustomer && Entity.Settings.ItemReportIngredientsCustomerId == null)
                {
                    tokens.Add(BestmixToken.UILabel_ItemReportIngredientsNeedToSelectCustomer);
                }
            }

            // Updating recipes with exceeding deviations needs a recipe selection to update.
            if (Entity.Settings?.UpdateRecipesWithExceedingDeviations == true)
            {
                if (Entity.Settings?.RecipeSelectionId == null)
                {
                    tokens.Add(BestmixToken.UILabel_NeedToSelectRecipeSelection);
                }
            }

            // With preview off, the report is written to ExportFile, and at most one of three
            // problems is reported, in this order: no file name, missing directory, no write
            // access. Example: a path ending in a separator has an empty file name and gives the
            // export file token. A bare "report.xlsx" has an empty directory name and gives the
            // path-does-not-exist token.
            if (Entity?.Settings.ShowReportPreview == false)
            {
                var p = Entity?.Settings.ExportFile;

                if (string.IsNullOrWhiteSpace(p) || Path.GetFileName(p).IsNullOrEmpty())
                {
                    tokens.Add(BestmixToken.UILabel_NeedToSelectExportFile);
                }
                else
                {
                    if (Path.GetDirectoryName(p).IsNullOrEmpty() || !Directory.Exists(Path.GetDirectoryName(p)))
                    {
                        tokens.Add(BestmixToken.UILabel_ExportPathDoesNotExists);
                    }
                    else if (!FileHelper.HasWritePermissionOnDir(Path.GetDirectoryName(p)))
                    {
                        tokens.Add(BestmixToken.UILabel_ExportPathNoAccess);
                    }
                }
            }

            return tokens;
        }

        /// <summary>
        /// Chooses the tooltip saying the selected object's animal type is used when the field is
        /// empty. Product, production order and production order project share the product tooltip.
        /// Any other DomainType2Name throws InvalidOperationException, so this must only be called
        /// for the listed types.
        /// </summary>
        private NorrorelTranslateToken GetMessageContent()
        {
            if (Entity.DomainType2Name == BestmixDomainType.Recipe.Name)
            {
                return BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRecipeWillBeUsed;
            }
            else if (Entity.DomainType2Name == BestmixDomainType.Ration.Name)
            {
                return BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRationWillBeUsed;
            }
            else if (Entity.DomainType2Name == BestmixDomainType.RecipeProject.Name)
            {
                return BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRecipeProjectWillBeUsed;
            }
            else if (Entity.DomainType2Name == BestmixDomainType.RationProject.Name)
            {
                return BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedRationProjectWillBeUsed;
            }
            else if (Entity.DomainType2Name == BestmixDomainType.Product.Name
                || Entity.DomainType2Name == BestmixDomainType.ProductionOrder.Name
                || Entity.DomainType2Name == BestmixDomainType.ProductionOrder.Name
                || Entity.DomainType2Name == BestmixDomainType.ProductionOrderProject.Name
                || Entity.DomainType2Name == BestmixDomainType.ProductionOrderProject.Name)
            {
                return BestmixToken.Tooltip_WhenNotFilledTheAnimalTypeOfSelectedProductWillBeUsed;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Equation lookups are added only with the UseEquations feature, and of those only the
        /// batch processing lot parameters for "Lot". The equation list is filtered to the
        /// ingredient domain type with read permission. With the feature on, the list is fetched
        /// even when domainTypeName is not "Lot".
        /// </summary>
        private async Task CreateAndSetParametersSettingsFormContext(string domainTypeName)
        {
            var ctx = new NorrorelFormContext<Configuration>(this);

            if (Permissions.HasFeature(BestmixFeature.UseEquations))
            {
                IList<ListEquation> ddgEqTiaOptions = await ApiClient.GetListObjects<ListEquation>();
                NorrorelFilter<ListEquation> ddgEqFilterOptions = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.IsEqualTo, BestmixDomainType.Ingredient.Name);
                ddgEqFilterOptions.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

                if (domainTypeName == "Lot")
                {
                    SetBatchProcessingLotsAnalysisParametersContext(ctx, ddgEqTiaOptions, ddgEqFilterOptions);
                }
            }

            // The entity is set and the context published in every case, even when no fields were
            // added above.
            ctx.Entity = Entity;

            ParameterSettingsFormContext = ctx;
        }
    }
}

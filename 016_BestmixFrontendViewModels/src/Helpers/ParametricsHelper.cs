/*
 * Opens the two parametrics wizards for formulas. For optimization parametrics, the selected grid
 * cell becomes a validation argument that a shared function checks. Only when that check succeeds
 * is a shared state built from the same cell, which is then given to an input page and an
 * optimization page. For evaluation parametrics, the saved configurations for the template are
 * listed and a dummy default configuration is created on the server. The wizard pages share one
 * state object, and after the dialog returns the default and any other chosen configuration are
 * closed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization;
using Bestmix.Frontend.ViewModels.Wizard.Report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class ParametricsHelper
    {
        /// <summary>
        /// Resolved from the current application on every access rather than cached, so it returns
        /// whatever client the application holds at call time.
        /// </summary>
        public static INorrorelApiClient ApiClient { get { return NorrorelApplication.CurrentApplication.ApiClient; } }

        /// <summary>
        /// The focused grid must have a selected column and item. Composition columns cast the item
        /// to CompositionRow and analysis columns cast it to AnalysisRow; any other column key ends
        /// in NotImplementedException while the shared state is built. compositionValueTypes is
        /// stored on the shared state for the pages.
        /// </summary>
        public static async Task ShowOptimizationParametricsWizard(ViewModelBase vmb, Formula entity, INorrorelGridContext lastGridThatHadFocus, int? analysisGridNutrientSelectionTableId, List<BestmixFormulaConsolidatedMaterialConstraintType> compositionValueTypes)
        {
            // Built before validation so the shared function sees the selected row's parent
            // formula, product flags and enzyme type.
            FormulaOptimizeParametricsValidationArg customArgument = CreateCustomArgumentForCompositionParametrics(lastGridThatHadFocus);

            FunctionResponse functionResult = await vmb.ExecuteSharedFunction(SharedFunction.FormulaOptimizeParametricsValidation, entity, new FunctionArgument().WithJsonObject(customArgument));
            // When validation fails, no wizard is shown and the method simply returns.
            if (functionResult.Success)
            {
                // Not null here, because ConvertToParametricsTarget runs first inside this call
                // and throws for any key that is neither a composition key nor an analysis key.
                SharedOptimizationParametrics sharedState = CreateSharedOptimizationState(entity, lastGridThatHadFocus, analysisGridNutrientSelectionTableId);
                sharedState.PossibleCompositionValueTypes = compositionValueTypes;
                // Both pages receive the same state instance, so values set on the input page are
                // visible to the optimization page.
                var pages = new List<IWizardPageViewModel>
                {
                    new InputViewModel(sharedState),
                    new ParametricsOptimizationViewModel(sharedState),
                };
                // The title is filled with the detail type, display value and target. The window
                // setting key combines the parametrics type with the template domain type and id,
                // so each template keeps its own window setting.
                var wizardSettings = new WizardSettings(BestmixToken.UILabel_ParametricsOn.WithParams(CreateDynamicTokenPart(sharedState)), BestmixImage.OptimizationParametrics,
                    vmb.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Optimization.Name, entity.GetTemplateTypedId().DomainTypeName, entity.GetTemplateTypedId().Id), 1400, 800),
                    UserSettingKey.WizardProgressBarIsCollapsed);

                var context = new WizardContext(pages, wizardSettings);
                // Awaited, so the method completes only once the wizard dialog has closed.
                await vmb.DialogProvider.ShowWizard(context, vmb);
            }
        }

        /// <summary>
        /// For a composition column, the selected row supplies the parent formula id, the product
        /// flags and, when the material is a ListIngredient, its enzyme type name (otherwise null).
        /// Any other column leaves those fields at their defaults.
        /// </summary>
        private static FormulaOptimizeParametricsValidationArg CreateCustomArgumentForCompositionParametrics(INorrorelGridContext lastGridThatHadFocus)
        {
            FormulaOptimizeParametricsValidationArg custom = new FormulaOptimizeParametricsValidationArg();
            if (lastGridThatHadFocus.SelectedColumn.Key is FormulaCompositionGridFieldKey)
            {
                CompositionRow selectedCompositionRow = (CompositionRow)lastGridThatHadFocus.SelectedItem;
                custom.ParentFormulaTypedId = selectedCompositionRow.ParentFormulaTypedId;
                custom.IsProduct = selectedCompositionRow.IsProduct;
                custom.IsProductOnlyMaterial = selectedCompositionRow.IsProductOnlyMaterial;
                custom.EnzymeTypeName = (selectedCompositionRow.Material as ListIngredient)?.EnzymeTypeName;
            }
            else
            {
                // None signals that no composition row is involved.
                custom.ParentFormulaTypedId = NorrorelTypedId.None;
            }
            return custom;
        }

        /// <summary>
        /// Dispatches on the selected column's key. Composition columns produce
        /// SharedCompositionParametrics with the material identity and concentrate flag. Analysis
        /// columns produce SharedAnalysisParametrics with the nutrient id, unit, decimals and value
        /// type. Both receive the target, the selected cell value, the column token and the
        /// nutrient selection table id.
        /// </summary>
        private static SharedOptimizationParametrics CreateSharedOptimizationState(Formula entity, INorrorelGridContext lastGridThatHadFocus, int? analysisGridNutrientSelectionTableId)
        {
            SharedOptimizationParametrics sharedState = null;
            NorrorelGridField selectedColumn = lastGridThatHadFocus.SelectedColumn;
            // The "as" cast yields null when the cell does not hold a double, so the state then
            // carries no selected value.
            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(lastGridThatHadFocus) as double?;
            // Called before the branches, so an unsupported column key throws here and the null
            // return at the end is not reached.
            BestmixFormulaParametricsTarget parametricsTarget = ConvertToParametricsTarget(selectedColumn.Key);
            if (selectedColumn.Key is FormulaCompositionGridFieldKey)
            {
                CompositionRow selectedCompositionRow = (CompositionRow)lastGridThatHadFocus.SelectedItem;
                // Uses the row's overlay description when it has one, otherwise the material's
                // display value.
                var ingredientOverlayDescription = selectedCompositionRow.IngredientOverlayDescription ?? selectedCompositionRow.Material.DisplayValue;
                var parametricsDto = new ParametricsCompositionDto(selectedCompositionRow.MaterialTypedId, selectedCompositionRow.ParentFormulaTypedId, selectedCompositionRow.IsConcentrate);
                sharedState = new SharedCompositionParametrics(entity, parametricsTarget, selectedValue, selectedColumn.Token, ingredientOverlayDescription, analysisGridNutrientSelectionTableId, parametricsDto);
            }
            else if (selectedColumn.Key is FormulaAnalysisGridFieldKey)
            {
                AnalysisRow selectedAnalysisRow = (AnalysisRow)lastGridThatHadFocus.SelectedItem;
                var nutrientOverlayDescription = selectedAnalysisRow.Nutrient.DisplayValue;
                var parametricsDto = new ParametricsAnalysisDto(selectedAnalysisRow.NutrientId, selectedAnalysisRow.Unit, selectedAnalysisRow.NumberOfDecimals, selectedAnalysisRow.NutrientValueType);
                sharedState = new SharedAnalysisParametrics(entity, parametricsTarget, selectedValue, selectedColumn.Token, nutrientOverlayDescription, analysisGridNutrientSelectionTableId, parametricsDto);
            }
            return sharedState;
        }
        /// <summary>
        /// Maps a column key to a target by comparing names. Composition keys cover Price, Min,
        /// Max, LowerLimit and UpperLimit, while analysis keys cover only Min, Max, LowerLimit and
        /// UpperLimit, so there is no analysis price target. Any other name or key type throws
        /// NotImplementedException with the unmatched key in its message.
        /// </summary>
        private static BestmixFormulaParametricsTarget ConvertToParametricsTarget(NorrorelGridFieldKey selectedColumnKey)
        {
            BestmixFormulaParametricsTarget parametricsTarget;
            switch (selectedColumnKey)
            {
                case FormulaCompositionGridFieldKey compositionGridFieldKey:
                    // Compared by Name, so any key instance with a matching name maps to the same
                    // target.
                    if (compositionGridFieldKey.Name == FormulaCompositionGridFieldKey.Price.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.MaterialPrice;
                    }
                    else if (compositionGridFieldKey.Name == FormulaCompositionGridFieldKey.Min.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.CompositionMinimum;
                    }
                    else if (compositionGridFieldKey.Name == FormulaCompositionGridFieldKey.Max.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.CompositionMaximum;
                    }
                    else if (compositionGridFieldKey.Name == FormulaCompositionGridFieldKey.LowerLimit.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.CompositionLowerLimit;
                    }
                    else if (compositionGridFieldKey.Name == FormulaCompositionGridFieldKey.UpperLimit.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.CompositionUpperLimit;
                    }
                    else
                    {
                        throw new NotImplementedException("FormulaCompositionGridFieldKey " + compositionGridFieldKey.Name);
                    }
                    break;
                case FormulaAnalysisGridFieldKey analysisGridFieldKey:
                    if (analysisGridFieldKey.Name == FormulaAnalysisGridFieldKey.Min.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.AnalysisMinimum;
                    }
                    else if (analysisGridFieldKey.Name == FormulaAnalysisGridFieldKey.Max.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.AnalysisMaximum;
                    }
                    else if (analysisGridFieldKey.Name == FormulaAnalysisGridFieldKey.LowerLimit.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.AnalysisLowerLimit;
                    }
                    else if (analysisGridFieldKey.Name == FormulaAnalysisGridFieldKey.UpperLimit.Name)
                    {
                        parametricsTarget = BestmixFormulaParametricsTarget.AnalysisUpperLimit;
                    }
                    else
                    {
                        throw new NotImplementedException("FormulaAnalysisGridFieldKey " + analysisGridFieldKey.Name);
                    }
                    break;
                default:
                    // Reached for key types other than the two formula grid key kinds.
                    throw new NotImplementedException($"{nameof(NorrorelGridFieldKey)} {selectedColumnKey.GetType()}");
            }

            return parametricsTarget;
        }

        /// <summary>
        /// Builds the part inserted into the optimization wizard title. Composition state uses the
        /// ingredient translation when the material id is an ingredient and the recipe translation
        /// otherwise. Analysis state uses the nutrient translation.
        /// </summary>
        private static string CreateDynamicTokenPart(SharedOptimizationParametrics sharedState)
        {
            string detailTypeTranslation;
            switch (sharedState)
            {
                case SharedCompositionParametrics sharedCompositionParametrics:
                    detailTypeTranslation = sharedCompositionParametrics.MaterialTypedId.IsIngredient() ? BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue : BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue;
                    break;
                case SharedAnalysisParametrics:
                    detailTypeTranslation = BestmixDomainType.Nutrient.TranslateToken.TokenTranslatedValue;
                    break;
                default:
                    throw new NotImplementedException($"{nameof(SharedOptimizationParametrics)} {sharedState.GetType()}");
            }

            // The type word is lower-cased. With type text "Ingredient", display value "Corn" and
            // target text "Minimum", the result is "ingredient - Corn (Minimum)".
            return $"{detailTypeTranslation.ToLower()} - {sharedState.SelectedMaterialDisplayValue} ({sharedState.ParametricsTarget.TranslateToken.TokenTranslatedValue})";
        }

        /// <summary>
        /// templateTypedId keys the saved-configuration lookup, the created default and the window
        /// setting. formulaOrFormulaProject supplies the title, the evaluation data and the report
        /// context. customerId defaults to -1 when omitted, and it is passed with ingredientsIds
        /// and hasFunctionShowPrices to all three axis pages.
        /// </summary>
        public static async Task ShowEvaluationParametricsWizard(ViewModelBase vmb, IHasExtraInformationValues formulaTemplate, NorrorelTypedId templateTypedId, DomainObject formulaOrFormulaProject, List<int> ingredientsIds, bool hasFunctionShowPrices, int? customerId = -1)
        {
            // One state instance is shared by all eight pages. The configuration chosen in the
            // wizard ends up in its Parametrics property, which is read after the dialog closes.
            var sharedState = new SharedEvaluationParametrics { Template = formulaTemplate };

            NorrorelTypedId entityTemplateTypedId = templateTypedId;
            // Restricts the listing to evaluation parametrics saved against this exact template
            // domain type and id.
            ApiFilter filterAlways = new ApiFilter();
            filterAlways.Add("ParametricsTypeName", BestmixParametricsType.Evaluation.Name);
            filterAlways.Add("TemplateDomainTypeName", entityTemplateTypedId.DomainTypeName);
            filterAlways.Add("TemplateId", entityTemplateTypedId.Id.ToString());

            IList<ListParametrics> parametricsIList = await ApiClient.GetListObjects<ListParametrics>(filterAlways);
            List<ListParametrics> parametrics = parametricsIList.ToList();

            // Chains three calls into one create argument: initialize evaluation parametrics for
            // the template, mark the object as a dummy, and set its code. The code is the first 20
            // of the 32 hex digits of a new GUID, so each created default gets its own code.
            FunctionArgument createArg = new ApiFunctionWithArgumentCollection(
                    new ApiFunctionWithArgument(ApiFunction.InitializeParametrics, new FunctionArgument().WithEnum(BestmixParametricsType.Evaluation).WithTypedId(entityTemplateTypedId)),
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetIsDummy, new FunctionArgument().WithBool(true)),
                    new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument().WithString(Guid.NewGuid().ToString("N").Substring(0, 20))))
                .ComposeChainedFunctionArgument();

            // Created before the wizard opens so the selection page can offer it alongside the
            // saved configurations.
            Parametrics defaultParametrics = await ApiClient.Create<Parametrics>(createArg);

            // Pages in wizard order are: choose a configuration, pick the result parameter, set
            // the X, Y and Z axes, evaluate the data, configure the report and preview it.
            var pages = new List<IWizardPageViewModel>
            {
                new SelectParametricsViewModel(sharedState, defaultParametrics, parametrics, UserSettingKey.GetOrCreateKeyForParametricsUseExistingConfiguration(BestmixParametricsType.Evaluation.Name, entityTemplateTypedId.DomainTypeName, entityTemplateTypedId.Id).Name),
                new ParametricsResultParameterViewModel(sharedState),
                new ParametricsAxisViewModel(sharedState, BestmixParametricsAxis.Xaxis, ingredientsIds, hasFunctionShowPrices, customerId),
                new ParametricsAxisViewModel(sharedState, BestmixParametricsAxis.Yaxis, ingredientsIds, hasFunctionShowPrices, customerId),
                new ParametricsAxisViewModel(sharedState, BestmixParametricsAxis.Zaxis, ingredientsIds, hasFunctionShowPrices, customerId),
                new ParametricsEvaluationDataViewModel(sharedState, formulaOrFormulaProject),
                new ParametricsReportConfigurationViewModel(sharedState, formulaOrFormulaProject.GetMappedDomainType(), formulaOrFormulaProject.Id),
                new ReportPreviewViewModel(sharedState, formulaOrFormulaProject, reportWorkingCopyId: formulaOrFormulaProject.WorkingCopyId),
            };
            // The title uses the translated domain type, lower-cased under the UI language's
            // capitalization rules, plus the object's display value. A null translation is passed
            // on as null.
            var wizardSettings = new WizardSettings(BestmixToken.UiLabel_EvaluationParametrics.WithParams(formulaOrFormulaProject.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), formulaOrFormulaProject.DisplayValue), BestmixImage.EvaluationParametrics,
                vmb.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Evaluation.Name, entityTemplateTypedId.DomainTypeName, entityTemplateTypedId.Id), 1400, 800),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var context = new WizardContext(pages, wizardSettings);
            await vmb.DialogProvider.ShowWizard(context, vmb);

            // Read before the default is closed, so the comparison below uses the key of the
            // configuration chosen in the wizard; the key is null when the state holds none.
            string parametricsDomainKey = sharedState.Parametrics?.DomainKey;
            // The default object is closed every time, whether or not the user picked it.
            await vmb.ApiClient.Close(defaultParametrics);
            // Closes the chosen configuration only when it differs from the default, so the
            // default is not closed twice.
            if (parametricsDomainKey != defaultParametrics.DomainKey && sharedState.Parametrics != null)
            {
                await vmb.ApiClient.Close(sharedState.Parametrics);
            }
        }
    }
}

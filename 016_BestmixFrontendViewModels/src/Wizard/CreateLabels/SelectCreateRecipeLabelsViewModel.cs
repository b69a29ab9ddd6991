/*
 * Shows the product masters in a checkbox grid and, when the page is evaluated, sends the ticked
 * ones with the recipe to the label-creation API function. The JSON result is read back into the
 * shared ISharedCreateLabels object: valid products, preview labels, compliance records, and
 * whether a compliance check page is registered in the wizard. The grid is built in OnInitialized,
 * and EvaluatePage returns false until initialization has run. Any failure adds a translated error
 * token and returns false, so the wizard stays on this page.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Labeling.RawData;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels
{
    public partial class SelectCreateRecipeLabelsViewModel : WizardExPageViewModelBase
    {

        #region Fields

        private INorrorelGridContext _selectGridContext;
        private readonly ISharedCreateLabels _sharedCreateLabel;
        private readonly bool _automaticRunEvaluationEquation;
        private readonly bool _automaticRunFinancialEquation;
        private NorrorelObservableCollection<CreateLabelsProductMasterRow> _createLabelsProductMasterRows;
        private bool _showCanSendProductCommunicationsContext;

        #endregion

        #region Properties

        public INorrorelGridContext SelectGridContext
        {
            get => _selectGridContext;
            set
            {
                if (Equals(_selectGridContext, value))
                {
                    return;
                }
                _selectGridContext = value;
                OnPropertyChanged(nameof(SelectGridContext));
            }
        }

        public NorrorelObservableCollection<CreateLabelsProductMasterRow> CreateLabelsProductMasterRows
        {
            get => _createLabelsProductMasterRows;
            set
            {
                if (Equals(_createLabelsProductMasterRows, value))
                {
                    return;
                }
                _createLabelsProductMasterRows = value;
                OnPropertyChanged(nameof(CreateLabelsProductMasterRows));
            }
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                return BestmixDomainType.Product.TranslateTokenPlural;
            }
        }

        public bool ShowCanSendProductCommunicationsContext
        {
            get => _showCanSendProductCommunicationsContext;
            set
            {
                if (_showCanSendProductCommunicationsContext == value)
                {
                    return;
                }
                _showCanSendProductCommunicationsContext = value;
                OnPropertyChanged(nameof(ShowCanSendProductCommunicationsContext));
            }
        }
        #endregion

        public SelectCreateRecipeLabelsViewModel(ISharedCreateLabels sharedCreateLabel, List<CreateLabelsProductMasterRow> createLabelsProductMasterRows)
        {
            _sharedCreateLabel = sharedCreateLabel;

            // The caller's list is wrapped in an observable collection, and the grid's Items is
            // bound to this same collection, so changes to Select show in the grid.
            CreateLabelsProductMasterRows = new NorrorelObservableCollection<CreateLabelsProductMasterRow>(createLabelsProductMasterRows);

            // GetValueOrDefault(true) turns a null setting into true, so both equations run
            // automatically unless the user stored false.
            _automaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(true);
            _automaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(true);

            // The header text takes the plural product token from DisplayToken, lower-cased into
            // the translated message.
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
        }

        #region OnInitialized

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The grid is created only after base initialization, and SelectProductMastersChanged
            // reads SelectGridContext, so the select callback works only once this has run.
            SelectGridContext = CreateProductMasterGridContext();
        }

        private INorrorelGridContext CreateProductMasterGridContext()
        {
            var norrorelGridContext = new NorrorelGridContext<CreateLabelsProductMasterRow>();
            // The callback passed here takes a bool and applies it to every visible row, so it
            // acts as the column-wide toggle for Select.
            norrorelGridContext.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.Select, true, null, true, SelectProductMastersChanged);
            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ProductMaster.Code);
            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ProductMaster.Description);
            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductMaster.ExtendedDescription).WithIsVisible(false);
            norrorelGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.ProductMaster.Site.Description);
            norrorelGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.ProductMaster.Customer.Description);

            // Column layout and visibility for this grid are read from and stored under this user
            // setting key.
            norrorelGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CL_ProductsStep_ProductMastersGrid);
            norrorelGridContext.Items = CreateLabelsProductMasterRows;
            return norrorelGridContext;
        }

        private void SelectProductMastersChanged(bool select)
        {
            // A null result means there is nothing to update, so the method returns without
            // changing any row.
            var visibleProductMasterRows = SelectGridContext.VisibleItems();

            if (visibleProductMasterRows == null)
            {
                return;
            }

            // Only rows in the visible set change. Rows hidden by the grid keep their Select
            // value: with 10 rows and 3 visible, unticking clears only those 3.
            foreach (var productMasterRow in CreateLabelsProductMasterRows.Where(x => visibleProductMasterRows.Contains(x)).ToList())
            {
                productMasterRow.Select = select;
            }
        }
        #endregion

        #region Validate

        public override async Task<bool> EvaluatePage()
        {
            // Clearing first keeps messages from an earlier evaluation from staying on screen.
            Errors.Clear();

            if (!IsInitialized)
            {
                return false;
            }

            if (!await base.EvaluatePage())
            {
                return false;
            }

            // Als er geen declaratie settings zijn gevonden bij de geselecteerde eindproducten, dan kan de wizard niet 
            // verder gaan. De eindproducten hebben geen declaratie-settings, dus dan zouden er geen labels zijn
            // om te genereren. In theorie zou bij het aanmaken van een eindproduct uit een basis of intermediate al geconstateerd moeten zijn
            // dat er geen declaratie-settings zijn gevonden bij de opgegeven combinatie van klant, locatie en proceslijn,
            // maar in het geval er gevraagd wordt om alle eindproducten te genereren dan kan het gebeuren dat er
            // uiteindelijk toch geen eindproduct aangemaakt kan worden
            if (CreateLabelsProductMasterRows.Where(x => x.Select).All(x => !x.HasRecipeLabelSettings))
            {
                // All returns true for an empty sequence, so this error is also raised when no row
                // is ticked at all, not only when every ticked row lacks settings.
                Errors.Add(BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoDeclarationSettingsAreSelected);
                return false;
            }

            // The API call runs only after the local checks pass, so a page with nothing usable
            // never reaches the server.
            var executeCreateRecipeLabelsResponse = await ExecuteCreateRecipeLabels();

            if(executeCreateRecipeLabelsResponse.ReasonFailure != null)
            {
                Errors.Add((NorrorelTranslateToken)executeCreateRecipeLabelsResponse.ReasonFailure);
                return false;
            }

            // The function's payload is JSON text that is deserialized into the typed result.
            var recipeCreateRecipeLabelsResult = executeCreateRecipeLabelsResponse.Result.Json.FromJson<RecipeCreateRecipeLabelsResult>();

            if (recipeCreateRecipeLabelsResult.HasErrors)
            {
                // The null-conditional operators make a null record list count as no compliance
                // errors. The step is added only when at least one non-compliant clause exists
                // across all records.
                if (recipeCreateRecipeLabelsResult.AllProductComplianceErrors?.SelectMany(x => x.NonCompliantClauses)?.Any() == true)
                {
                    // The compliance page reads these records from the shared object.
                    _sharedCreateLabel.ProductComplianceRecords = recipeCreateRecipeLabelsResult.AllProductComplianceErrors;

                    if (!_sharedCreateLabel.HasComplianceStep)
                    {
                        const int complianceStepIndex = 1;
                        var complianceCheckViewModel = new ComplianceCheckViewModel(_sharedCreateLabel);
                        // HasComplianceStep guards this, so evaluating the page again does not
                        // register a second compliance page at position 1.
                        await Wizard.RegisterPage(complianceCheckViewModel, complianceStepIndex);

                        _sharedCreateLabel.HasComplianceStep = true;
                    }
                }
                else if (_sharedCreateLabel.HasComplianceStep)
                {
                    // An earlier evaluation may have added the compliance page. It is removed and
                    // the flag reset, so a later evaluation can add it again.
                    await Wizard.UnregisterPage<ComplianceCheckViewModel>();
                    _sharedCreateLabel.HasComplianceStep = false;
                }

                if (recipeCreateRecipeLabelsResult.AllClassifyErrors.IsNotNullOrEmpty())
                {
                    Errors.Add(BestmixToken.ErrMsg_CreateProductsClassificationNotPossible);

                    const string txtFileName = "ClassifyProductErrors";
                    // The classification errors are written to a log file with the
                    // ClassifyProductErrors name, and a dialog offers to open it.
                    ClassificationErrorFrontendLogHelper.WriteToLogFileAndShowOpenLogFileDialog(this, txtFileName, recipeCreateRecipeLabelsResult.AllClassifyErrors, SharedBusinessServices);
                    return false;
                }

                if (recipeCreateRecipeLabelsResult.CompendiumRuleLogData.IsNotNullOrEmpty())
                {
                    Errors.Add(BestmixToken.ErrMsg_CreateRecipeLabelsMissingCompendiumRule);
                    return false;
                }

                // When HasErrors is set but only compliance clauses were reported, none of these
                // checks return, and the page still succeeds with the compliance step in place.
                if (recipeCreateRecipeLabelsResult.ConsolidatedCompositionErrors.IsNotNullOrEmpty())
                {
                    Errors.Add(BestmixToken.MsgBox_CannotGenerateRecipeLabelsBecauseLoopWasDetectedDueToProductSource);
                    return false;
                }
            }
            else if (_sharedCreateLabel.HasComplianceStep)
            {
                // With no errors at all, no compliance review is needed, so a previously added
                // compliance page is removed.
                await Wizard.UnregisterPage<ComplianceCheckViewModel>();
                _sharedCreateLabel.HasComplianceStep = false;
            }

            // The recipe's product list is replaced by the products the server reported as valid.
            _sharedCreateLabel.Entity.Products = recipeCreateRecipeLabelsResult.ValidProducts;

            SetLabels(recipeCreateRecipeLabelsResult);

            return true;
        }

        #endregion

        #region Helper
        /// <summary>
        /// Sends the label creation for the main recipe and the product masters ticked on this page.
        /// </summary>
        private async Task<FunctionResponse> ExecuteCreateRecipeLabels()
        {
            // The argument carries the recipe id, the ids of the ticked product masters, both
            // automatic-equation flags from user settings, and null as the last value.
            var arg = new RecipeCreateRecipeLabelsArg(
                _sharedCreateLabel.Entity.Id,
                CreateLabelsProductMasterRows.Where(x => x.Select).Select(x => x.ProductMasterId).ToList(),
                _automaticRunEvaluationEquation,
                _automaticRunFinancialEquation,
                null);
            return await ExecuteFunction(ApiFunction.RecipeCreateRecipeLabels, new Recipe(), arg);
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, userSettingKey.Name);
        }

        #endregion

        #region Set labels

        private void SetLabels(RecipeCreateRecipeLabelsResult result)
        {
            // Every entry must be a RecipeLabel: the next line casts each one back to read
            // LabelAndProductDeviatingData, and a different type would throw there.
            _sharedCreateLabel.Labels = result.RecipeLabels.Cast<IPreviewLabel>().ToList();

            // Each label's RawData is built from its label and product deviating data, in the same
            // order as the labels.
            _sharedCreateLabel.Labels.ForEach(x => x.RawData = RawLabelData.MapFromLabelData(((RecipeLabel)x).LabelAndProductDeviatingData));
        }

        #endregion
    }
}

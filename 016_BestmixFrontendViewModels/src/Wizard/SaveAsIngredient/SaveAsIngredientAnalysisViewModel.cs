/*
 * Runs the analysis step of the save-as-ingredient wizard, which decides how a formula's analysis
 * is stored on the ingredient kept in the shared wizard state. OnInitialized builds the form and
 * loads application settings. OnActivated then pushes the shared ingredient into the shared
 * SaveAsIngredientHelper and works out the selectable modes. The form's lookups write the chosen
 * mode, site and customer into that helper, and EvaluatePage checks them. OnFinish may ask for a
 * reason for change and then calls SaveAnalysis, which sends one API function chosen by the source
 * formula's domain type. OnInitialized must have run before OnFinish, because the save path reads
 * the settings it creates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using DevExpress.Xpf.Grid;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient
{
    /// <summary>
    /// Serves as a wizard page, as the wizard's finisher, and as the source of per-field errors
    /// that the form marks on its controls.
    /// </summary>
    public class SaveAsIngredientAnalysisViewModel : WizardPageViewModelBase, IWizardFinisher, IHasFieldErrors
    {
        public override NorrorelTranslateToken DisplayToken { get; }
        public NorrorelFieldErrors FieldErrors { get; } = new();

        /// <summary>
        /// Holds the ingredient being saved; the code treats a CustomerId other than -1 as an
        /// ingredient that already belongs to a customer.
        /// </summary>
        private readonly ISharedIngredient _sharedState;
        /// <summary>
        /// Null until OnInitialized runs; OnFinish and both save methods read it without a null
        /// check.
        /// </summary>
        private ApplicationSettings _applicationSettings;

        /// <summary>
        /// The dispatch key for SaveAnalysis and OnFinish, compared against "Ration", "Recipe" and
        /// "Product".
        /// </summary>
        private readonly string _sourceFormulaDomainType;

        private readonly bool _saveEntireRation;

        /// <summary>
        /// One instance for the page's lifetime: its text starts as the save-as-ingredient token,
        /// is handed to the reason-for-change dialog, and whatever it holds at save time is what
        /// gets sent.
        /// </summary>
        private readonly AuditTrailReasonForChange _reasonForChange;

        /// <summary>
        /// Stores only the shared state, its helper, the source formula's mapped domain type name
        /// and the entire-ration flag; no API calls happen here.
        /// </summary>
        public SaveAsIngredientAnalysisViewModel(ISharedIngredient sharedState, int entitySiteId, ListSite entitySite, ListCustomer entityCustomer, bool saveAnalysisSiteSpecific, bool isNewIngredient, bool createCustomerSpecific, Formula formula, bool saveEntireRation = false)
        {
            _sharedState = sharedState;

            _reasonForChange = new AuditTrailReasonForChange { ReasonForChange = BestmixToken.Field_SaveAsIngredient.TokenTranslatedValue };

            SaveAsIngredientHelper = sharedState.SaveAsIngredientHelper;

            DisplayToken = BestmixToken.UILabel_Analysis;
            _sourceFormulaDomainType = formula.GetMappedDomainType().Name;

            _saveEntireRation = saveEntireRation;
        }

        private NorrorelFormContext<SaveAsIngredientAnalysisViewModel> _formContext;
        public NorrorelFormContext<SaveAsIngredientAnalysisViewModel> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                OnPropertyChanged();
            }
        }

        private List<BestmixIngredientSaveAs> _analysisModes;
        public List<BestmixIngredientSaveAs> AnalysisModes
        {
            get => _analysisModes;
            set
            {
                if (Equals(_analysisModes, value))
                {
                    return;
                }
                _analysisModes = value;
                OnPropertyChanged();
            }
        }

        private SaveAsIngredientHelper _saveAsIngredientHelper;
        public SaveAsIngredientHelper SaveAsIngredientHelper
        {
            get => _saveAsIngredientHelper;
            set
            {
                if (Equals(_saveAsIngredientHelper, value))
                {
                    return;
                }
                _saveAsIngredientHelper = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The base class is initialized first, then the form context, which queries ApiClient and
        /// Permissions, and only then the application settings.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();

            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// Runs on every activation, so the helper is re-synced with the shared ingredient each
        /// time the user comes back to this page.
        /// </summary>
        public override Task OnActivated()
        {
            SaveAsIngredientHelper.IsAnalysisModeDropdownDisabled = _sharedState.Ingredient.CustomerId != -1;

            // A locked dropdown is forced to General so it matches the rule checked in EvaluatePage.
            if (SaveAsIngredientHelper.IsAnalysisModeDropdownDisabled)
            {
                SaveAsIngredientHelper.SelectedAnalysisModeName = BestmixIngredientSaveAs.General.Name;
            }

            // The dropdown lock and any forced General mode are set before Initialize, then the
            // mode list and HasAnalysis are recomputed from the current ingredient.
            SaveAsIngredientHelper.Initialize(_sharedState.Ingredient);
            AnalysisModes = SaveAsIngredientHelper.FillAnalysisModes(_sharedState.OnlyEditOverlayValues);
            SaveAsIngredientHelper.DetermineHasAnalysis(_sharedState.Ingredient.AnalysisBase, _saveEntireRation);
         
            // Re-applies the current selection through the same SetAnalysisMode callback that the
            // dropdown uses.
            return SaveAsIngredientHelper.SetAnalysisMode(SaveAsIngredientHelper.SelectedAnalysisModeName);
        }

        /// <summary>
        /// Every field binds to a helper property through a lambda and sets its visibility through
        /// a delegate, so the helper's flags decide at display time which lookups appear.
        /// </summary>
        private async Task<NorrorelFormContext<SaveAsIngredientAnalysisViewModel>> CreateFormContext()
        {
            var ctx = new NorrorelFormContext<SaveAsIngredientAnalysisViewModel>();

            // Options come from () => AnalysisModes, so a list reassigned in OnActivated is picked
            // up. A selection goes to SetAnalysisMode, and the field is read-only while the
            // dropdown is locked.
            ctx.AddFieldEnumLookup(BestmixToken.Field_SaveIngredientAnalysis, x => x.SaveAsIngredientHelper.SelectedAnalysisModeName, () => AnalysisModes, SaveAsIngredientHelper.SetAnalysisMode, DisplayWidth.Auto).WithDynamicIsReadOnly(() => SaveAsIngredientHelper.IsAnalysisModeDropdownDisabled);

            // The same read-permission filter is reused for both the site and the customer list
            // requests.
            var apiFilter = new ApiFilter { { "HasReadPermission", "True" } };

            // Sites with Id -1 are dropped before the list is narrowed by the user's permission on
            // the SiteId property of the site overlay type.
            var allSites = (await ApiClient.GetListObjects<ListSite>(apiFilter)).Where(site => site.Id != -1).ToList();
            var allowedSites = Permissions.FilterForGivenDomainTypeSecurityProperty(allSites, BestmixDomainType.IngredientSiteOverlay, "SiteId");
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Site, x => x.SaveAsIngredientHelper.SiteForAnalysisOverlay, allowedSites, additionalOnSelectItemChanged: OnAnalysisSiteSelected).WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsSiteLookupVisible).WithIsRequired();

            var allCustomers = (await ApiClient.GetListObjects<ListCustomer>(apiFilter)).Where(customer => customer.Id != -1).ToList();
            var allowedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers, BestmixDomainType.IngredientCustomerOverlay, "CustomerId");
            // This extra filter also excludes Id -1 from the customer lookup's own source, not
            // only from the preloaded list.
            var source = new NorrorelFilter<ListCustomer>(c => c.Id, NorrorelFilterOperator.Different, -1);
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Customer, x => x.SaveAsIngredientHelper.CustomerForAnalysisOverlay, allowedCustomers, source, additionalOnSelectItemChanged: OnAnalysisCustomerSelected).WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsCustomerLookupVisible).WithIsRequired();

            // A read-only text that shows AnalysisCustomerForEntity when the helper chooses text
            // over the customer lookup.
            ctx.AddFieldText(BestmixToken.Field_Customer, (vm => vm.SaveAsIngredientHelper.AnalysisCustomerForEntity)).WithDynamicIsVisible(() => SaveAsIngredientHelper.AnalysisIsCustomerTextVisible)
                .WithIsReadOnly();

            // The form's lambdas resolve against this view model, which is why their paths start
            // at SaveAsIngredientHelper.
            ctx.Entity = this;

            return ctx;
        }

        /// <summary>
        /// Clears the marks left by EvaluatePage as soon as the user picks a value, then lets the
        /// helper react to the new customer.
        /// </summary>
        private Task OnAnalysisCustomerSelected(ListCustomer customer)
        {
            FieldErrors.Clear();

            return SaveAsIngredientHelper.OnCustomerUpdated(customer);
        }

        private Task OnAnalysisSiteSelected(ListSite site)
        {
            FieldErrors.Clear();
            
            return SaveAsIngredientHelper.OnSiteUpdated(site);
        }

        /// <summary>
        /// Returns true for every domain type name; a name other than the three listed sends
        /// nothing.
        /// </summary>
        public async Task<bool> SaveAnalysis()
        {
            // Ration / Recipe
            switch (_sourceFormulaDomainType)
            {
                case "Ration":
                case "Recipe":
                    await SaveAnalysisFromRecipeRation();
                    break;
                
                // Product
                case "Product":
                        await SaveAnalysisFromProduct();
                    break;
            }

            return true;
        }

        /// <summary>
        /// entityId is the customer's Id for CustomerSpecific, the site's Id for SiteSpecific, and
        /// null otherwise. For example, SiteSpecific with site 7 gives entityId 7. newName uses the
        /// site save-as name for every mode except CustomerSpecific, General included.
        /// </summary>
        private async Task SaveAnalysisFromRecipeRation()
        {
            var mode = SaveAsIngredientHelper.SelectedAnalysisModeName;

            var entityId = mode == BestmixIngredientSaveAs.CustomerSpecific.Name
                ? SaveAsIngredientHelper.CustomerForAnalysisOverlay.Id
                : (mode == BestmixIngredientSaveAs.SiteSpecific.Name ? (int?)SaveAsIngredientHelper.SiteForAnalysisOverlay.Id : null);
            // The setting is stored as JSON; a missing or null value becomes false.
            var alwaysCalculateEquations = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? default;

            var newName = mode == BestmixIngredientSaveAs.CustomerSpecific.Name ? _applicationSettings.IngredientAnalysisCustomerSaveAsName : _applicationSettings.IngredientAnalysisSiteSaveAsName;

            // The shared ingredient is passed as the function's target, so OnFinish's earlier copy
            // of the reason for change travels with it.
            await ExecuteFunction(ApiFunction.SaveAsIngredientProcessAnalysisValues, _sharedState.Ingredient, new SaveAsIngredientAnalysisArg(SaveAsIngredientHelper.IsNewIngredient, SaveAsIngredientHelper.HasAnalysis.Analysis, SaveAsIngredientHelper.HasNutrientConstraints.NutrientConstraints, SaveAsIngredientHelper.SelectedAnalysisModeName, entityId, newName, SaveAsIngredientHelper.FormulaSiteId, alwaysCalculateEquations));
        }

        /// <summary>
        /// Builds the same analysis argument as the recipe/ration path plus the ingredient's three
        /// enzyme values, and sends it in a one-element list together with the formula id, the
        /// working copy id, the price flag and the reason for change.
        /// </summary>
        private async Task SaveAnalysisFromProduct()
        {
            var listOfProducts = new List<SaveProductsAsIngredientArg>();

            var mode = SaveAsIngredientHelper.SelectedAnalysisModeName;
            var entityId = mode == BestmixIngredientSaveAs.CustomerSpecific.Name
                ? SaveAsIngredientHelper.CustomerForAnalysisOverlay.Id
                : (mode == BestmixIngredientSaveAs.SiteSpecific.Name ? (int?)SaveAsIngredientHelper.SiteForAnalysisOverlay.Id : null);
            var alwaysCalculateEquations = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? default;
            var newName = mode == BestmixIngredientSaveAs.CustomerSpecific.Name ? _applicationSettings.IngredientAnalysisCustomerSaveAsName : _applicationSettings.IngredientAnalysisSiteSaveAsName;
            var analysisArgument = new SaveAsIngredientAnalysisArg(SaveAsIngredientHelper.IsNewIngredient, 
                                                                   SaveAsIngredientHelper.HasAnalysis.Analysis, 
                                                                   SaveAsIngredientHelper.HasNutrientConstraints.NutrientConstraints, 
                                                                   SaveAsIngredientHelper.SelectedAnalysisModeName, entityId, 
                                                                   newName,
                                                                   SaveAsIngredientHelper.FormulaSiteId, alwaysCalculateEquations,
                                                                   SaveAsIngredientHelper.Ingredient.EnzymeTypeName,
                                                                   SaveAsIngredientHelper.Ingredient.EnzymeInclusionRate,
                                                                   SaveAsIngredientHelper.Ingredient.EnzymeInclusionRateNutritionalRaises);

            listOfProducts.Add(new SaveProductsAsIngredientArg(analysisArgument, null, SaveAsIngredientHelper.FormulaId, SaveAsIngredientHelper.Ingredient.WorkingCopyId, SaveAsIngredientHelper.SavePrice, _reasonForChange.ReasonForChange));
            // The list goes as a JSON payload, with a new empty Recipe as the function's target
            // object.
            await ExecuteFunction(ApiFunction.SaveProductsAsIngredients, new Recipe(), new FunctionArgument().WithJsonObject(listOfProducts));
        }

        /// <summary>
        /// Checks every rule instead of stopping at the first failure, so all missing fields are
        /// marked at once.
        /// </summary>
        public override Task<bool> EvaluatePage()
        {
            Errors.Clear();
            FieldErrors.Clear();

            var success = true;

            if (SaveAsIngredientHelper.AnalysisIsCustomerLookupVisible && SaveAsIngredientHelper.CustomerForAnalysisOverlay == null)
            {
                success = false;
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                // The error key is the same dotted path the form binds to, which lets the lookup
                // show the mark.
                FieldErrors.AddError(this, nameof(SaveAsIngredientHelper) + "." + nameof(SaveAsIngredientHelper.CustomerForAnalysisOverlay), NorrorelTranslateToken.RequiredValue);
            }

            if (SaveAsIngredientHelper.AnalysisIsSiteLookupVisible && SaveAsIngredientHelper.SiteForAnalysisOverlay == null)
            {
                success = false;
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                FieldErrors.AddError(this, nameof(SaveAsIngredientHelper) + "." + nameof(SaveAsIngredientHelper.SiteForAnalysisOverlay), NorrorelTranslateToken.RequiredValue);
            }

            // && binds tighter than ||: the page fails if it is not initialized, or if the
            // ingredient has a customer and the mode is not General. For example, CustomerId 12
            // with SiteSpecific fails without adding any message.
            if (!IsInitialized || (_sharedState.Ingredient.CustomerId != -1) && SaveAsIngredientHelper.SelectedAnalysisModeName != BestmixIngredientSaveAs.General.Name)
            {
                success = false;
            }

            return Task.FromResult(success);
        }

        /// <summary>
        /// The go-to-finish button reuses the page's title, the finish button reads Save, and
        /// FinishFast is off.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        public bool FinishFast => false;

        /// <summary>
        /// The busy indicator covers both the optional dialog and the save. Cancelling the dialog
        /// returns false and saves nothing.
        /// </summary>
        public virtual async Task<bool> OnFinish()
        {
            using (_ = new BusyIndicator(this, this))
            {
                // The dialog appears only when both audit-trail settings are on and the ingredient
                // already exists.
                if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues && !SaveAsIngredientHelper.IsNewIngredient)
                {
                    var vmReasonForChange = new ReasonForChangeViewModel(_reasonForChange);
                    var result = await DialogProvider.ShowDialog(vmReasonForChange, this);

                    if (!result)
                    {
                        return false;
                    }
                }

                // Only the recipe/ration path sends the shared ingredient, so it needs the reason
                // copied onto it; the product path carries the reason in its own argument.
                if (_sourceFormulaDomainType != BestmixDomainType.Product.Name)
                {
                    _sharedState.Ingredient.ReasonForChange = _reasonForChange.ReasonForChange;
                }

                return await SaveAnalysis();
            }
        }

    }
}

/*
 * Sets up the legacy create-products wizard page. On the first pass it loads product versions,
 * generates the products, and records which recipes to classify and which products to
 * compliance-check. On every pass it then picks single or multi view and selects the first
 * product, ordered by id under the HighestLevel sorting order. It also builds the controller,
 * grids, forms and composition view models around that product. First-pass-only steps round the
 * products, copy validity dates into shared state, and decide recipe links per product from
 * post-processing configurations; compendium-rule access and tab visibility are set last.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        public override async Task OnInitialized()
        {
            // The base page initialization finishes before any product setup starts.
            await base.OnInitialized();
            await InitializeProductsAsync();
        }

        /// <summary>
        /// Runs when the page is initialized; the _productsInitialized flag keeps product
        /// generation, rounding and recipe-link setup to the first pass, while views, grids and
        /// panels are rebuilt each time.
        /// </summary>
        private async Task InitializeProductsAsync()
        {
            // Stays true while the page is being built; it is reset before the no-product return
            // and at the end.
            this._isInitializing = true;
            if (!this._productsInitialized)
            {
                // Loaded only on the first pass and kept in a field for later use.
                this._productVersions = await this.GetProductVersions();
                try
                {
                    // The recipe ids returned by generation go into a set, so repeated ids
                    // collapse to one.
                    this._recipeIdsToClassify = new HashSet<int>(await this.GenerateProducts());
                }
                catch (NorrorelException ex)
                {
                    // After an earlier fast-finish attempt the error is swallowed.
                    // _productsInitialized stays false, so the next call runs generation again.
                    if (this._alreadyTriedFinishingFastError)
                        return;
                    // An Internal error closes the wizard; any other NorrorelException code is
                    // rethrown below.
                    if (ex.Code == NorrorelExceptionCode.Internal)
                    {
                        this.Wizard.RaiseCloseWizard();
                        return;
                    }
                    throw;
                }
                // Snapshot of the product ids as they stand right after generation.
                this._productIdsForComplianceCheck = new HashSet<int>(this.SharedState.Entity.Products.Select(x => x.Id));
            }
            // The count is null when the entity or its product list is null, and null > 1 is
            // false. So 1 product or none gives SingleView, while 3 products give MultiView.
            int? count = this.SharedState.Entity?.Products?.Count;
            this.ShowProductsGrid = count > 1;
            this.CurrentView = !this.ShowProductsGrid ? EProductsView.SingleView.ToString() : EProductsView.MultiView.ToString();
            // No device to close on this page: nothing declares one.
            await this.SharedState.CacheProductMasterTemplates();
            // Enum names are compared. Only HighestLevel yields a new id-ordered list, e.g. ids 7,
            // 3, 5 become 3, 5, 7 and product 3 is selected. Otherwise the shared product list is
            // used as it stands.
            IList<Product> products = !(((NorrorelEnum) this._applicationSettings.PostProcessingSortingOrder).Name == ((NorrorelEnum) BestmixPostProcessingSortingOrder.HighestLevel).Name) ? (IList<Product>) this.SharedState.Entity.Products : this.SharedState.Entity.Products.OrderBy(x => x.Id).ToList();
            this.SelectedProduct = products.FirstOrDefault();
            // With no products the method stops before any controller or grid is built, and
            // _productsInitialized remains false.
            if (this.SelectedProduct == null)
            {
                this._isInitializing = false;
                return;
            }
            // Only typed ids not yet stored are added, so the weight recorded on an earlier pass
            // is kept.
            foreach (Product product in this.SharedState.Entity.Products.Where(x => x.IsMainProduct))
                if (!this._originalVisualBatchWeightByTypedId.ContainsKey(product.GetTypedId()))
                    this._originalVisualBatchWeightByTypedId.Add(product.GetTypedId(), product.VisualBatchWeight);
            // Read from the template cache that was filled just above.
            this.ProductMasterTemplate = await this.SharedState.GetProductMasterTemplateCache(this.SelectedProduct.TemplateId);
            await this.RefreshValidator(this.SelectedProduct, this.ProductMasterTemplate);
            this.GridLayoutWithProductsGridUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(this.GetOrCreateUserTemplateKey(this.GridLayoutWithProductsGridUserSettingKey));
            this.GridLayoutWithoutProductsGridUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(this.GetOrCreateUserTemplateKey(this.GridLayoutWithoutProductsGridUserSettingKey));
            GetIngredientOverlayDescriptionsForCustomerHelper helper = new GetIngredientOverlayDescriptionsForCustomerHelper(this);
            // Falls back to an empty string when the unit system or its composition unit is
            // missing.
            string compositionUnitDescription = new WorkingDataSet((INorrorelContext) this.ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            int? referenceExternalConstraintId = this._applicationSettings.ReferenceExternalConstraintId;
            string externalConstraintDescription = null;
            // The external constraint description is looked up only when a reference id is
            // configured. It stays null when none is configured or no matching constraint is
            // returned.
            if (referenceExternalConstraintId.HasValue)
            {
                ListExternalConstraint externalConstraint = (await this.ApiClient.GetListObjects<ListExternalConstraint>(ApiFilter.ForField("Id", referenceExternalConstraintId.Value))).FirstOrDefault();
                externalConstraintDescription = externalConstraint?.DescriptionOrNoDescription;
            }
            // The controller is built from the selected product and its template; the composition
            // view model is handed to it later, once created.
            this._controller = new CreateProductsLegacyWizardController(this, this.SelectedProduct, this.ProductMasterTemplate, helper, compositionUnitDescription, externalConstraintDescription);
            await this.SetOverview();
            this.CreateAndSetProductsGridContext();
            // The grid reads the list chosen above; in the HighestLevel case this is the sorted
            // copy.
            this.ProductsGridContext.DynamicItems = () => products;
            if (products.Any())
            {
                this.ProductsGridContext?.Select(products.First().Id);
            }
            this.Buttons = this.CreateButtonBar();
            await this.CreateAndSetGeneralProductFormContext();
            // Separate user-setting keys are passed for the vertical and horizontal
            // extra-information grids.
            this.ExtraInformationViewModel = FormulaExtraInformationViewModel<Product>.CreateInstanceForFormula(this._controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ExtraInfoVerticalFlow_Grid), this._controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ExtraInfoHorizontalFlow_Grid), FormulaOpenedFrom.Product);
            ((ViewModelBase) this.ExtraInformationViewModel).SetParentConductor(this);
            this.ProductCompositionViewModel = new ProductCompositionViewModel(this._controller, this.SelectedProduct, FormulaOpenedFrom.Product);
            // The composition view model needs the controller to be constructed, so it is
            // registered back with the controller only afterwards.
            this._controller.SetProductCompositionViewModel(this.ProductCompositionViewModel);
            if (!this._productsInitialized)
            {
                // Rounding runs once, using the automatic-run evaluation and financial equation
                // settings.
                await this.ExecuteSharedFunction(SharedFunction.ProductRoundProducts, this.SharedState.Entity, new RecipeRoundProductsArg(this._automaticRunEvaluationEquation, this._automaticRunFinancialEquation));
                this.RefreshExtraInformationOnTop();
                // When settings apply to all products, the selected product's validity dates
                // become the shared ones and the overview is rebuilt to show them.
                if (this.SharedState.PostProcessingApplySettingsForAllProducts())
                {
                    this.SharedState.ValidTillLocal = this.SelectedProduct.ValidTillLocal;
                    this.SharedState.ValidFromLocal = this.SelectedProduct.ValidFromLocal;
                    await this.SetOverview();
                }
            }
            // The link values grid is rebuilt on every pass, unlike the link decisions below.
            this.BuildLinkValuesGrid();
            if (!this._productsInitialized && this.SharedState.IsRecipePostProcessing)
            {
                // Main-level rows come before sub-level rows, so when both share a
                // ProductMasterId, First keeps the main-level row.
                Dictionary<int, PostProcessingActionRow> actionRowsByProductMasterId = this.SharedState.MainLevelActionRows.Concat(this.SharedState.SubLevelActionRows).GroupBy(x => x.ProductMasterId).ToDictionary(g => g.Key, g => g.First());
                // Null when there are no configurations, in which case every product gets
                // linksRequired false. Duplicate configuration ids would make ToDictionary throw.
                Dictionary<int, Configuration> configurations = this.SharedState.ProductMasterConfigurations?.ToDictionary(x => x.Id);
                foreach (Product product in this.SharedState.Entity.Products)
                {
                    // True only when the product's master has an action row, that row names a
                    // configuration, the configuration is known, and its settings ask for recipe
                    // links.
                    bool linksRequired = configurations != null
                        && actionRowsByProductMasterId.TryGetValue(product.ProductMasterId, out PostProcessingActionRow row)
                        && row.ConfigurationId.HasValue
                        && configurations.TryGetValue(row.ConfigurationId.Value, out Configuration configuration)
                        && configuration.Settings.PostProcessingAddRecipeLinks;
                    // TryAdd keeps a value already stored for this DomainKey, while
                    // ApplyRecipeLinks still receives the value computed here.
                    this.SharedState.AddRecipeLinksPerProduct.TryAdd(product.DomainKey, linksRequired);
                    this.ApplyRecipeLinks(product, linksRequired);
                }
                // One change notification is raised after all products are processed.
                this.NotifyOfPropertyChange("AddRecipeLinks");
            }
            // Access requires UseCompendiumRules and a GenerateLabel row on the main or sub level.
            this.HasAccessCompendiumRules = this._applicationSettings.UseCompendiumRules && (this.SharedState.MainLevelActionRows.Any(r => r.ProductLabelActionName == ((NorrorelEnum) BestmixProductLabelAction.GenerateLabel).Name)
                || this.SharedState.SubLevelActionRows.Any(r => r.ProductLabelActionName == ((NorrorelEnum) BestmixProductLabelAction.GenerateLabel).Name));
            // Tab visibility is settled before the default tab is activated.
            this.SetBaseTabsVisibility();
            this.SetDeclarationTabVisibility();
            this.SetLinksTabVisibility();
            await this.ActivateDefaultProductTab();
            if (this.HasAccessCompendiumRules)
            {
                // The grid reads the rules and filter through lambdas, so it always sees their
                // current values.
                INorrorelGridContext compendiumRulesContext = RecipeCompendiumRulesViewModelHelper.CreateCompendiumRulesContext(() => this.ProductCompendiumRules, () => this.ProductCompendiumRulesFilter, this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_Edit_CompendiumRulesGrid), true);
                // An empty grid shows the "no compendium rules applicable" label.
                compendiumRulesContext.EmptyStatesManager.WithPropertiesForState(((NorrorelEnum) NorrorelViewEmptyState.Empty).Name, BestmixToken.UiLabel_NoCompendiumRulesApplicable, NorrorelTranslateToken.Empty, (List<DialogButton>) null);
                this.CompendiumRulesContext = compendiumRulesContext;
                // The filter is set before the rules are fetched.
                this.SetProductCompendiumRulesFilter();
                await this.GetCompendiumRules(true, true, null);
            }
            this._isInitializing = false;
            // Set last, so any later call skips the first-pass steps.
            this._productsInitialized = true;
        }
    }
}

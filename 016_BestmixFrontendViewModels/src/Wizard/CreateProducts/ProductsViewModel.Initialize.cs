/*
 * Runs the products page's startup sequence. On the first pass it loads product versions, creates
 * the products and records which recipe ids still need classification and which product ids still
 * need a compliance check. On every pass it picks the single or multi view, selects the first
 * product and builds the controller, grid, forms and composition view models. It then sets tab
 * visibility and, when allowed, the compendium rules grid. The _productsInitialized flag, set only
 * as the final step, gates the one-time steps: creation, rounding, and the post-processing link
 * and valid-till settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using Caliburn.Micro;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
{
    #region Overrides of NorrorelViewModel

    /// <summary>
    /// Base initialization is awaited first so the page's own setup runs on an initialized base.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await OnInitializeAsync();
    }
    
    public async Task OnInitializeAsync()
    {
        _isInitializing = true;

        // A pass that exits early (creation error or no selected product) never sets
        // _productsInitialized, so the next pass repeats creation.
        if (!_productsInitialized)
        {
            _productVersions = await GetProductVersions();

            try
            {
                // CreateProducts yields recipe ids; the HashSet drops any duplicate ids.
                _recipeIdsToClassify = new HashSet<int>(await CreateProducts());
            }
            catch (NorrorelException ex)
            {
                // Once a fast-finish error has been tried, the exception is swallowed and
                // initialization stops without closing the wizard.
                if (_alreadyTriedFinishingFastError)
                    return;

                // Only an Internal-coded NorrorelException closes the wizard; any other code is
                // rethrown to the caller.
                if (ex.Code != NorrorelExceptionCode.Internal)
                    throw;

                Wizard.RaiseCloseWizard();
                return;
            }

            // Taken after creation so the set holds the ids of the products now on the shared
            // entity.
            _productIdsForComplianceCheck = new HashSet<int>(SharedState.Entity.Products.Select(x => x.Id));
        }

        // A null Entity or Products makes the lifted comparison false, giving the single view;
        // e.g. 1 product gives SingleView, 3 give MultiView.
        ShowProductsGrid = SharedState.Entity?.Products?.Count > 1;
        CurrentView = !ShowProductsGrid ? EProductsView.SingleView.ToString() : EProductsView.MultiView.ToString();

        // No shared-state subscription here: no handler on this page reacts to shared-state changes.

        IList<Product> products = _applicationSettings.PostProcessingSortingOrder.Name ==
                          BestmixPostProcessingSortingOrder.HighestLevel.Name
            ? SharedState.Entity.Products.OrderBy(x => x.Id).ToList()
            : SharedState.Entity.Products;

        // With HighestLevel sorting the list is ordered by Id, so the lowest Id is selected;
        // otherwise the shared list's own order decides.
        SelectedProduct = products.FirstOrDefault();

        // Without a product nothing below can be built, so only the busy flag is cleared.
        if (SelectedProduct == null)
        {
            _isInitializing = false;
            return;
        }

        foreach (var product in SharedState.Entity.Products.Where(x => x.IsMainProduct))
        {
            // TryAdd keeps the weight stored on an earlier activation, so the first recorded value
            // stays the original one.
            _originalVisualBatchWeightByTypedId.TryAdd(product.GetTypedId(), product.VisualBatchWeight);
        }

        // The template is looked up from the selected product's TemplateId and feeds both the
        // validator and the controller.
        ProductMasterTemplate = _productMasterTemplateById.GetValueForKey(SelectedProduct.TemplateId);
        
        await RefreshValidator(SelectedProduct, ProductMasterTemplate);

        // One stored grid layout per view, matching the multi or single view chosen above.
        GridLayoutWithProductsGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(GridLayoutWithProductsGridUserSettingKey));
        GridLayoutWithoutProductsGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(GridLayoutWithoutProductsGridUserSettingKey));
        var ingredientSearchCriteriaHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(this);

        // Falls back to an empty string when the unit system or its composition unit is missing.
        var unitText = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        string? website = null;

        // The website text is fetched only when a reference external constraint id is configured;
        // it stays null if no constraint matches.
        if (_applicationSettings.ReferenceExternalConstraintId is int id)
        {
            var constraints = await ApiClient.GetListObjects<ListExternalConstraint>(ApiFilter.ForField(nameof(Bestmix.Domain.DomainObjects.ExternalConstraint.Id), id), false);
            website = constraints.FirstOrDefault()?.DescriptionOrNoDescription;
        }

        // The controller is built for the selected product and is used by the extra-information
        // and composition view models below.
        _controller = new CreateProductsWizardController(this,
            SelectedProduct as Product,
            ProductMasterTemplate,
            ingredientSearchCriteriaHelper,
            unitText,
            website
        );

        await Activate();

        CreateAndSetProductsGridContext();

        // The grid reads the same list captured above, so it shows the ordered products.
        ProductsGridContext.DynamicItems = () => products;

        // Selecting by Id keeps the grid's selected row in line with SelectedProduct.
        if (products.Any())
            ProductsGridContext?.Select(products.First().Id);

        Buttons = CreateButtonBar();

        await PopulateGeneralProductFormContextAsync();

        // The vertical and horizontal extra-information grids get separate user-setting keys from
        // the controller.
        ExtraInformationViewModel = FormulaExtraInformationViewModel<Product>.CreateInstanceForFormula(
            _controller.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Formula_Edit_ExtraInfoVerticalFlow_Grid),
            _controller.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Formula_Edit_ExtraInfoHorizontalFlow_Grid),
            FormulaOpenedFrom.Product);
        ExtraInformationViewModel.SetParentConductor(this);

        // The composition view model is created and then handed back to the controller, so the
        // controller can reach it.
        ProductCompositionViewModel = new ProductCompositionViewModel(_controller, (Product)SelectedProduct, FormulaOpenedFrom.Product);

        _controller.SetProductCompositionViewModel(ProductCompositionViewModel);

        if (!_productsInitialized)
        {
            // Rounding runs only on the first full pass, after the composition view model exists.
            await ExecuteRecipeRoundProduct();

            RefreshExtraInformationOnTop();

            // When settings apply to all products, the shared valid-from and valid-till dates are
            // seeded from the selected product, and the page is activated again.
            if (SharedState.PostProcessingApplySettingsForAllProducts())
            {
                SharedState.ValidTillLocal = SelectedProduct.ValidTillLocal;
                SharedState.ValidFromLocal = SelectedProduct.ValidFromLocal;

                await Activate();
            }
        }

        BuildLinkValuesGrid();

        if (!_productsInitialized && SharedState.IsRecipePostProcessing)
        {
            // Rows are keyed by ProductMasterId; for a duplicate key the first row wins, and
            // main-level rows come first because of the Concat order.
            var postProcessingActionRowByProductMasterId = SharedState.MainLevelActionRows
                .Concat(SharedState.SubLevelActionRows)
                .GroupBy(x => x.ProductMasterId)
                .ToDictionary(g => g.Key, g => g.First());

            // Null when there are no configurations, which makes addLinks false for every product.
            var configurationById = SharedState.ProductMasterConfigurations?.ToDictionary(x => x.Id);

            foreach (var product in SharedState.Entity.Products)
            {
                var hasRow = postProcessingActionRowByProductMasterId
                    .TryGetValue(product.ProductMasterId, out var postProcessingActionRow);

                // Links are added only when the product has a row whose configuration id resolves
                // to a configuration with PostProcessingAddRecipeLinks set.
                var addLinks = configurationById != null &&
                               hasRow &&
                               postProcessingActionRow.ConfigurationId is int configKey &&
                               configurationById.TryGetValue(configKey, out var configuration) &&
                               configuration.Settings.PostProcessingAddRecipeLinks;

                // TryAdd keeps any value already stored for the product, while ApplyRecipeLinks
                // always uses the value just computed.
                SharedState.AddRecipeLinksPerProduct.TryAdd(product.DomainKey, addLinks);
                ApplyRecipeLinks(product, addLinks);

                // Per product the flag is stored on the product; with shared settings each
                // iteration overwrites the shared flag, so the last product decides (e.g. the
                // first product's row says true but the second has no row, giving false).
                if (!SharedState.PostProcessingApplySettingsForAllProducts())
                {
                    product.SetValidTillDateForPreviousProductVersion = hasRow && postProcessingActionRow.SetValidTillDateForPreviousProduct;
                }
                else
                {
                    SharedState.SetValidTillDateForPreviousProductVersion =
                        hasRow && postProcessingActionRow.SetValidTillDateForPreviousProduct;
                }
            }

            // Raised so bindings on AddRecipeLinks re-read it after the per-product values were
            // stored.
            NotifyOfPropertyChange(nameof(AddRecipeLinks));
        }

        // Access requires UseCompendiumRules and at least one main or sub-level row that
        // generates a label.
        HasAccessCompendiumRules = _applicationSettings.UseCompendiumRules && (SharedState.MainLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name) || SharedState.SubLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name));

        // Tab visibility is set before the default tab is activated.
        SetBaseTabsVisibility();

        SetDeclarationTabVisibility();

        SetLinksTabVisibility();

        await ActivateDefaultProductTab();

        if (HasAccessCompendiumRules)
        {
            // The context reads rows and filter through lambdas, so it sees their current values
            // rather than copies.
            var context = RecipeCompendiumRulesViewModelHelper.CreateCompendiumRulesContext(() => ProductCompendiumRuleRows,
                () => ProductCompendiumRulesFilter, UserSettingsService.Controls.GetOrCreateUserSetting(Bestmix.Domain.NorrorelEnums.UserSettingKey.Product_Edit_CompendiumRulesGrid)!, true);
            // An empty grid shows the "no compendium rules applicable" label.
            context.EmptyStatesManager.WithPropertiesForState(NorrorelViewEmptyState.Empty.Name,
                BestmixToken.UiLabel_NoCompendiumRulesApplicable, NorrorelTranslateToken.Empty);

            CompendiumRulesContext = context;

            SetProductCompendiumRulesFilter();

            // Rows are enumerated with forceEnumerate set, so the grid is filled during
            // initialization.
            await EnsureCompendiumRuleRows(_compendiumRulesWithConditions, _productMasterById, forceEnumerate: true);
        }

        _isInitializing = false;
        // Set last, so only a pass that reaches this point skips the one-time steps next time.
        _productsInitialized = true;
    }
    
    #endregion
}

/*
 * Builds formula caches and included sub-products for products created by recipe post processing,
 * and drives the create-products wizard page around the selected product. A grid context routes
 * row selection into SelectedProductChanged, which pushes the new product through the controller,
 * the form, the composition view, the validator, the links and the tabs in a fixed order. Page
 * activation picks the single or multi view from the product count. The default recipe price list
 * comes from the configuration on the post-processing action rows in SharedState. Version handlers
 * fill in the next free version per code, site and customer from _productVersions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        /// <summary>
        /// ToDictionary throws if CreatedProducts holds two products with the same Id. If
        /// mainRecipeIds and orphanedIncludedRecipeIds are both empty, the method does nothing.
        /// </summary>
        public static void BuildFormulaCachesForMainAndIncludes(Recipe mainRecipe, List<GenerateProductArg> generateProductsArgs, HashSet<int> mainRecipeIds, HashSet<int> orphanedIncludedRecipeIds, RecipePostProcessingGenerateProductsResult generateResult)
        {

            // -- Build productById
            var productById = generateResult.CreatedProducts.ToDictionary(x => x.Id);

            // -- Build recipeById
            var recipeById = new Dictionary<int, Product>();

            // Included sub-products of the main recipe and products added by post processing share
            // one map keyed by Id; on a duplicate Id, the later AddedProducts entry wins.
            foreach (Product includedProduct in mainRecipe.IncludedSubProducts.Concat(generateResult.AddedProducts))
            {
                // Indexer assignment rather than Add, so a repeated Id overwrites instead of
                // throwing.
                recipeById[includedProduct.Id] = includedProduct;
            }

            // -- Create testing dictionaries
            var productByTypedId = new BatchPostProcessingGetProductByTypedId(recipeById, productById);


            // Only the main-recipe case is handled. The else branch throws when there are orphaned
            // included recipes but no main recipe.
            if (mainRecipeIds.Any())
            {
                // -- Get the GenerateProductArg for the root product.
                var rootGenerateProductArg = generateProductsArgs.First(x => !x.IsSubRecipe);

                // Single throws unless exactly one created product has the root argument's
                // ProductMasterId. First above already throws if every argument is a sub-recipe.
                var rootProduct = generateResult.CreatedProducts.Single(x => x.ProductMasterId == rootGenerateProductArg.ProductMasterId);

                // -- Include all products not in hierarchy into generateResult parent product, if not already added.

                (List<Product> productsByType, List<Product> unlinkedPackagingsAndOtherFormulas) = generateResult.CreatedProducts.Partition(x => x.IsMainProduct);

                // The root collects every recipe from recipeById plus every created product that
                // is not a main product, so its composition tree can reach all of them.
                rootProduct.IncludedSubProducts.AddRange(recipeById.Values.Concat(unlinkedPackagingsAndOtherFormulas));

                // -- Get the composition of the product with root product master data (test).
                var tree = FormulaMaterialTreeHelper.BuildTreeFromComposition(rootProduct);
                // The set of material typed ids from the root's full tree is the filter for
                // copying entries out of the global formula cache.
                var flattenedTreeDataTypedIds = tree.GetMaterialTypedIds().ToHashSet();

                var rootFormulaCache = RecipeSharedDomainPostProcessingHelper.CreateFormulaCacheFromGlobalFormulaCache(rootProduct, flattenedTreeDataTypedIds, generateResult.GlobalFormulaCache, productByTypedId);

                // -- Set formula cache of root product.
                rootProduct.FormulaRelatedData.FormulaCache = rootFormulaCache;

                // -- Set formula cache and materials for any includes (in case of multiple recipe parents)
                foreach (Product includedProduct in unlinkedPackagingsAndOtherFormulas)
                {
                    // The same HashSet is cleared and refilled for each non-main product, limiting
                    // it to the materials under that include in the root tree.
                    flattenedTreeDataTypedIds.Clear();
                    flattenedTreeDataTypedIds.AddRange(tree.GetMaterialTypedIdsForInclude(includedProduct.GetTypedId()));
                    var includedFormulaCache = RecipeSharedDomainPostProcessingHelper.CreateFormulaCacheFromGlobalFormulaCache(includedProduct, flattenedTreeDataTypedIds, generateResult.GlobalFormulaCache, productByTypedId);

                    includedProduct.FormulaRelatedData.FormulaCache = includedFormulaCache;
                    // Only typed ids that are recipe bases become included sub-products, each
                    // resolved to its Product through productByTypedId.
                    includedProduct.IncludedSubProducts.AddRange(flattenedTreeDataTypedIds
                        .Where(x => x.IsRecipeBase())
                        .Select(productByTypedId.GetFormula));
                }

                // -- Set sub products of sub products of main formula
                IList<Product> productsWithSubProducts = productsByType.Where(x => x.Id != rootProduct.Id).ToList();
                // Main products other than the root get their own trees. Each tree is built with
                // the included-product lookup, so the product's composition can resolve includes.
                if (productsWithSubProducts.Any())
                {
                    // The lookup is built once and reused for every remaining main product.
                    var productByTypedIdLookup = productByTypedId.CreateIncludedProductsByTypedId();
                    foreach (var product in productsWithSubProducts)
                    {
                        tree = FormulaMaterialTreeHelper.BuildTreeFromComposition(product, productByTypedIdLookup);
                        flattenedTreeDataTypedIds.Clear();
                        flattenedTreeDataTypedIds.AddRange(tree.GetMaterialTypedIds());
                        var product2FormulaCache = RecipeSharedDomainPostProcessingHelper.CreateFormulaCacheFromGlobalFormulaCache(product, flattenedTreeDataTypedIds, generateResult.GlobalFormulaCache, productByTypedId);

                        product.FormulaRelatedData.FormulaCache = product2FormulaCache;
                        product.IncludedSubProducts.AddRange(flattenedTreeDataTypedIds.Where(x => x.IsRecipeBase()).Select(productByTypedId.GetFormula));
                    }
                }
            }
            else if (orphanedIncludedRecipeIds.Any())
            {
                // Reached only when mainRecipeIds is empty and orphanedIncludedRecipeIds is not.
                throw new NotImplementedException("Recipe post processing without main recipe.");
            }
        }

        /// <summary>
        /// The view choice is skipped until the products grid context exists.
        /// </summary>
        public override Task OnActivated()
        {
            if(ProductsGridContext != null)
            {
                // The null-conditional chain gives a null count when anything is missing, and
                // comparing null to 1 yields false, so the single view is used. For example, two
                // products give true and MultiView.
                ShowProductsGrid = SharedState?.Entity?.Products?.Count > 1;
                CurrentView = (ShowProductsGrid)
                    ? EProductsView.MultiView.ToString()
                    : EProductsView.SingleView.ToString();
            }

            // SharedState is dereferenced without a null check here, unlike the line above.
            ShowSelectPriceList = SharedState.SaveProductPriceProductMasterIds
                .Any();

            return base.OnActivated();
        }

        /// <summary>
        /// Returns null, so no view is supplied from here.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // Re-keys the given setting under the CreateProducts category, keeping only its name.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, userSettingKey.Name);
        }

        private void CreateAndSetProductsGridContext()
        {
            var gridContext = new NorrorelGridContext<Product>();
            // One label column that fills the width by stars, with a tooltip bound to each
            // product's DisplayValue.
            gridContext.AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.DisplayProductDetails)
                .WithWidthInStars()
                .WithDynamicTooltipBindingPath<Product>(x => x.DisplayValue);

            // Row selection in the grid is what triggers the whole selected-product refresh chain.
            gridContext.SelectedItemChanged = SelectedProductChanged;
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowGridLines = false;
            gridContext.ShowColumnHeaders = false;

            ProductsGridContext = gridContext;
        }

        private void CheckForMandatoryFields()
        {
            // Applies SetMandatoryFlag to every cached product master template.
            _productMasterTemplateById.Values.ForEach(pmt => SetMandatoryFlag(pmt));
        }

        private async Task SetRecipePriceList(ListRecipePricelist ps)
        {
            PostProcessingRecipePricelist = ps;
            // A null list clears the shared id to 0.
            SharedState.RecipePriceListId = ps?.Id ?? 0;

            if(ps != null)
            {
                // Field errors are cleared only when a list is actually chosen. Clearing to null
                // leaves existing errors in place.
                FieldErrors.Clear();
            }

            await Task.CompletedTask;
        }

        private async Task SetDefaultRecipePriceList()
        {
            // The available price lists are loaded before the configurations are checked, even if
            // no default is found.
            RecipePriceLists = await ApiClient.GetListObjects<ListRecipePricelist>();
         
            if (SharedState.ProductMasterConfigurations.IsNotNullOrEmpty())
            {
                NorrorelObservableCollection<PostProcessingActionRow> mainLevelRows = SharedState.MainLevelActionRows;
                NorrorelObservableCollection<PostProcessingActionRow> subLevelRows = SharedState.SubLevelActionRows;
                Configuration defaultConfiguration = null;
                // Main-level rows that save prices take precedence, and sub-level rows are used
                // only when no main-level row saves a price.
                if (mainLevelRows.Any(x => x.SaveProductPrice))
                {
                    ListProductMaster productMaster = SharedState.Entity.ActiveProductProductMaster;
                    // The active product's own row is preferred when its product master is one
                    // whose price is saved.
                    if (productMaster != null && SharedState.SaveProductPriceProductMasterIds.Contains(productMaster.Id))
                    {
                        // First throws if no main-level row has this product master's id.
                        PostProcessingActionRow activeProductRow = mainLevelRows.First(x => x.ProductMasterId == productMaster.Id);
                        defaultConfiguration = activeProductRow.ConfigurationId.HasValue
                            ? SharedState.ProductMasterConfigurations.Find(x => x.Id == activeProductRow.ConfigurationId)
                            : null;
                    }
                    // Fallback: the first price-saving main-level row with a configuration. Find
                    // returns null when no configuration has that id.
                    if (defaultConfiguration == null)
                    {
                        PostProcessingActionRow mainLevelRow = mainLevelRows.FirstOrDefault(x => x.SaveProductPrice && x.ConfigurationId.HasValue);
                        defaultConfiguration = mainLevelRow != null
                            ? SharedState.ProductMasterConfigurations.Find(x => x.Id == mainLevelRow.ConfigurationId)
                            : null;
                    }
                }
                else if (subLevelRows.Any(x => x.SaveProductPrice))
                {
                    PostProcessingActionRow subLevelRow =
                        subLevelRows.FirstOrDefault(x => x.SaveProductPrice && x.ConfigurationId.HasValue);
                    defaultConfiguration = subLevelRow != null
                        ? SharedState.ProductMasterConfigurations.Find(x => x.Id == subLevelRow.ConfigurationId)
                        : null;
                }

                if (defaultConfiguration != null)
                {
                    // Prices count as shown only if the view allows them and the user has the
                    // show-prices permission; the check returns false instead of throwing.
                    bool showPrices = ShowPrices && Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.ProductFunction_ShowPrices,
                        throwExceptionIfNoPermission: false);

                    if (defaultConfiguration.Settings.PostProcessingRecipePricelistId != null)
                    {
                        if (!defaultConfiguration.Settings.PostProcessingRecipePricelist.HasUpdatePermission ||
                            !showPrices)
                        {
                            // Only the id is cleared when prices are hidden or the list cannot be
                            // updated; the configuration's PostProcessingRecipePricelist is still
                            // passed on below.
                            defaultConfiguration.Settings.PostProcessingRecipePricelistId = null;
                        }
                    }

                    await SetRecipePriceList(defaultConfiguration.Settings.PostProcessingRecipePricelist);
                }
            }
        }

        private async Task SelectedProductChanged(Product product)
        {
            // -- Cancel Refresh on Grid Created
            if (_isInitializing)
            {
                // Selection events raised while the grid is being built are ignored.
                return;
            }

            // Null selections and reselecting the current product do nothing.
            if (product != null && SelectedProduct != product)
            {
                SelectedProduct = product;
                
                ProductMasterTemplate = _productMasterTemplateById
                    .GetValueForKey(SelectedProduct.TemplateId);

                // The controller is told about the change before the form is repopulated, so the
                // form reads the new product and template.
                _controller.ChangeSelectedProduct(product, ProductMasterTemplate);

                await PopulateGeneralProductFormContextAsync();

                if (ProductCompositionViewModel != null)
                {
                    ProductCompositionViewModel.UpdateEntity(SelectedProduct);
                    await ProductCompositionViewModel.OnAfterEntityRefreshed();
                    RefreshExtraInformationOnTop();
                }

                // Both child view models are dropped on each selection change.
                InputResultParametersViewModel = null;
                ProductParameterSettingsViewModel = null;
                await RefreshValidator(SelectedProduct, ProductMasterTemplate);
                RefreshLinksForSelectedProduct();

                await SelectedProductTabChanged();

                if (HasAccessCompendiumRules)
                {
                    SetProductCompendiumRulesFilter();
                    
                    if (HasDeclarationErrors)
                    {
                        if (CurrentView == EProductsView.MultiView.ToString())
                        {
                            // The flag is reset and recomputed only in the multi view. It becomes
                            // true only when the product has compendium rows and none of them has
                            // Use set; a product with no rows keeps false.
                            HasSelectedProductDeclarationErrors = false;
                            var productCompendiumRows = ProductCompendiumRuleRows
                                .Where(r => r.ProductId == SelectedProduct.Id).ToList();
                            
                            if (productCompendiumRows.Any())
                            {
                                if (!productCompendiumRows.Any(r => r.Use))
                                {
                                    HasSelectedProductDeclarationErrors = true;
                                }
                            }
                        }
                    }
                }

                // Tab visibility is set before the default tab is activated, so activation sees
                // the current visibility.
                SetBaseTabsVisibility();
                SetDeclarationTabVisibility();
                SetLinksTabVisibility();

                await ActivateDefaultProductTab();
            }
        }

        private Task SetForeignKeyForArticle(int articleId)
        {
            // Sets the product's ArticleId foreign key through the shared SetForeignKey function,
            // passing the field name and the new id.
            return ExecuteSharedFunction<Product>(SharedFunction.SetForeignKey, SelectedProduct, new FunctionArgument().WithString("ArticleId").WithInt(articleId));
        }

        private Task SetForeignKeyForStatus(int? statusId)
        {
            // Same as the article case, for StatusId. The value may be null.
            return ExecuteSharedFunction<Product>(SharedFunction.SetForeignKey, SelectedProduct, new FunctionArgument().WithString("StatusId").WithInt(statusId));
        }

        private Task OnVersionChanged(double? value)
        {
            // A null value compares false, so only a version below 1 is replaced.
            if (value < 1)
            {
                FormulaProductVersionsKey key = new FormulaProductVersionsKey(SelectedProduct.Code, SelectedProduct.SiteId, SelectedProduct.CustomerId);
                // The indexer throws KeyNotFoundException if no version set was stored for this
                // code, site and customer.
                HashSet<int> existingIds = _productVersions[key];
                // Next free version is the highest existing one plus one, e.g. {1, 2, 5} gives 6;
                // an empty set gives 1.
                int maxId = existingIds.Count > 0
                    ? existingIds.Max() + 1
                    : 1;
                SelectedProduct.Version = maxId;
            }
            return Task.CompletedTask;
        }

        private Task OnVersionLostFocus(string displayValue)
        {
            // Runs only when the version editor was left empty; the same next-version rule as
            // OnVersionChanged applies.
            if (displayValue.IsNullOrEmpty())
            {
                FormulaProductVersionsKey key = new FormulaProductVersionsKey(SelectedProduct.Code, SelectedProduct.SiteId, SelectedProduct.CustomerId);
                HashSet<int> existingIds = _productVersions[key];
                int maxId = existingIds.Count > 0
                    ? existingIds.Max() + 1
                    : 1;
                if(maxId == SelectedProduct.Version)
                {
                    // The property already holds the computed value. Raising the notification
                    // makes bound views re-read it, so the cleared editor shows the number again.
                    SelectedProduct.NotifyOfPropertyChange(nameof(SelectedProduct.Version));
                }
                else
                {
                    SelectedProduct.Version = maxId;
                }
            }

            return Task.CompletedTask;
        }

        private void SetProductNeedsToBeRounded()
        {
            // Clears the IsRounded flag on the selected product; SelectedProduct must not be null.
            SelectedProduct.IsRounded = false;
        }
    }
}

/*
 * Turns the wizard's shared action rows into products for the legacy product-creation page, then
 * prepares rounding, compendium-rule access, a default recipe price list and mandatory-field
 * flags. OnBeforeTryFinishFast drives this. It calls GenerateProducts, which sends one argument
 * per eligible sub-level or main-level row to a shared function. It then records the recipe and
 * product ids it needs later and runs the remaining setup steps in a fixed order. The
 * _productsInitialized flag keeps this from running twice. SharedState carries the entity, rows,
 * configurations and templates between wizard pages. OnActivated chooses between single and multi
 * view from the product count.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        #region IFormulaCompositionViewModelConductor
        public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();
        #endregion

        private Dictionary<NorrorelTypedId, double?> _originalVisualBatchWeightByTypedId = new Dictionary<NorrorelTypedId, double?>();

        /// <summary>
        /// Filled from the ids GenerateProducts returns; the set collapses repeated recipe ids, and
        /// a row without a recipe adds its value all the same.
        /// </summary>
        private HashSet<int> _recipeIdsToClassify = new HashSet<int>();
        /// <summary>
        /// Snapshot of the entity's product ids, taken right after generation when the products
        /// exist.
        /// </summary>
        private HashSet<int> _productIdsForComplianceCheck = new HashSet<int>();

        private List<DomainKeyWithClassifyErrors> _ghsErrors = new List<DomainKeyWithClassifyErrors>();
        private Dictionary<FormulaProductVersionsKey, HashSet<int>> _productVersions = new();
        private bool _showOverview = true;
        private int _overviewColumnCount = 2;
        private bool _showDetails = true;
        private bool _showCompendiumRules = true;
        private NorrorelObservableCollection<ProductMasterCompendiumRuleRow> _compendiumRuleRows = new NorrorelObservableCollection<ProductMasterCompendiumRuleRow>();
        /// <summary>
        /// Starts in single view; OnActivated switches to multi view once the grid context exists
        /// and more than one product is present.
        /// </summary>
        private string _defaultView = EProductsView.SingleView.ToString();

        public ProductsLegacyViewModel(ISharedCreateLegacyProducts sharedState)
        {
            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);

            // A null shared state throws at once, because every later step reads rows and the
            // entity from it.
            SharedState = sharedState ?? throw new ArgumentNullException();
            _pageDirection = WizardExPageDirection.Forward;
            Header = BestmixToken.Product_Overview;
            _formulaClassifier = new FormulaClassifier(this, ClientContext);
            // The stored JSON is read as a nullable bool, so a null parse result falls back to
            // true; the financial flag on the next line follows the same rule.
            _automaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(true);
            _automaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(true);

        }

        /// <summary>
        /// Returns false when generation fails with an Internal code, which also closes the wizard,
        /// when GetCompendiumRules returns false, or when any mandatory flag is set; otherwise it
        /// returns true. When the page is still initializing or the products are already built, it
        /// returns true without doing any work.
        /// </summary>
        public override async Task<bool> OnBeforeTryFinishFast()
        {
            bool canFinishFast = true;

            if (!_isInitializing && !_productsInitialized)
            {
                try
                {
                    // Generation must come first, because rounding, the product-id snapshot and
                    // the price-list defaults all read the generated products.
                    var recipeIdsToClassify = await GenerateProducts();
                    _recipeIdsToClassify = new HashSet<int>(recipeIdsToClassify);
                }
                catch (NorrorelException ex)
                {
                    // GenerateProducts throws this code when the shared function reports failure;
                    // any other exception code is rethrown unchanged.
                    if (ex.Code == NorrorelExceptionCode.Internal)
                    {
                        Wizard.RaiseCloseWizard();
                        _alreadyTriedFinishingFastError = true;
                        return false;
                    }

                    throw;
                }

                _productIdsForComplianceCheck = new HashSet<int>(SharedState.Entity.Products.Select(x => x.Id));

                await ExecuteSharedFunction(SharedFunction.ProductRoundProducts, SharedState.Entity, new RecipeRoundProductsArg(_automaticRunEvaluationEquation, _automaticRunFinancialEquation));

                // Access requires UseCompendiumRules and a GenerateLabel row on the main or sub level.
                if (_applicationSettings.UseCompendiumRules && (SharedState.MainLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)
                                                              || SharedState.SubLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name)))
                {
                    HasAccessCompendiumRules = true;
                }
                else
                {
                    HasAccessCompendiumRules = false;
                }

                if (HasAccessCompendiumRules)
                {
                    // The current result is passed in and replaced by the returned value, so
                    // compendium rules can veto a fast finish.
                    canFinishFast = await GetCompendiumRules(canFinishFast, true);
                }

                await SetDefaultRecipePriceList();

                // Set before caching templates, so a failure further on does not regenerate
                // products on a later call.
                _productsInitialized = true;

                await SharedState.CacheProductMasterTemplates();

                // Runs after the template cache call so it reads ProductMasterTemplates as that
                // call leaves them.
                CheckForMandatoryFields();

                // If any template marks a field as mandatory, the user has to see this page, so
                // finishing fast is refused.
                if (VersionInfoMandatory || ValidFromMandatory || ValidTillMandatory || TagsMandatory)
                {
                    canFinishFast = false;
                }
            }

            return canFinishFast;
        }

        /// <summary>
        /// Master ids come from main-level rows that save products or generate reports, and from
        /// sub-level rows that save products and are not sub-products. The same id can appear
        /// twice. ToDictionary throws an ArgumentException if two returned entries share the same
        /// code, site and customer.
        /// </summary>
        private async Task<Dictionary<FormulaProductVersionsKey, HashSet<int>>> GetProductVersions()
        {
            List<int> productMasterIds = new List<int>();

            productMasterIds.AddRange(SharedState.MainLevelActionRows.Where(x => x.SaveProducts || x.GenerateReports).Select(x => x.ProductMasterId));
            productMasterIds.AddRange(SharedState.SubLevelActionRows.Where(x => x.SaveProducts && !x.IsSubProduct).Select(x => x.ProductMasterId));

            var response = await ExecuteFunction(ApiFunction.FormulaGetProductVersions, SharedState.Entity, new FunctionArgument().WithJsonObject(productMasterIds));

            var allVersions = response.Result.Json.FromJson<List<FormulaProductVersions>>();

            return allVersions.ToDictionary(
                productVersions => new FormulaProductVersionsKey(productVersions.Code, productVersions.SiteId, productVersions.CustomerId),
                productVersions => productVersions.Versions);
        }

        /// <summary>
        /// Sub-level rows are skipped when they are sub-products or rejected, and main-level rows
        /// only when they are sub-products. Main-level rows pass PostProcessingRecipeId where
        /// sub-level rows pass RecipeId. Sub-level arguments come first in the list.
        /// </summary>
        private async Task<IEnumerable<int>> GenerateProducts()
        {
            var generateProductsArgs = new List<GenerateProductArg>();
    
            SharedState.SubLevelActionRows.Where(x =>!x.IsSubProduct&&!x.IsRejected).ForEach(x => generateProductsArgs.Add(new GenerateProductArg(x.TypedId, x.RecipeId, x.IsSubFormula, x.ProductMasterId, x.SaveProducts, x.GenerateReports, x.ProductActivationTypeName,null)));
            SharedState.MainLevelActionRows.Where(x => !x.IsSubProduct).ForEach(x => generateProductsArgs.Add(new GenerateProductArg(x.TypedId, x.PostProcessingRecipeId, x.IsSubFormula, x.ProductMasterId, x.SaveProducts, x.GenerateReports, x.ProductActivationTypeName, null)));

            var key = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct);

            // A missing setting yields null through the conditional access and falls back to
            // false.
            bool showValuesOnEndProduct = UserSettingsService.Data.GetValueForKey(key.Name)?.FromJson<bool>() ?? false;

            // The default constraint name is filled only for recipe post-processing; in every
            // other case it is an empty string.
            var defaultRegulationMaterialConstraint = SharedState.IsRecipePostProcessing ? BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula((SharedState.Entity as Recipe), UserSettingsService) : String.Empty;
            // The override is used only when the entity is a Recipe whose pricelist source is
            // Dimension; otherwise null is sent.
            int? pricelistIdOverride = (SharedState.Entity as Recipe)?.PricelistSourceName == BestmixPricelistSource.Dimension.Name ? (SharedState.Entity as Recipe)?.IngredientPricelistIdOverride : null;

            var response = await ExecuteSharedFunction(
                SharedFunction.ProductGenerateProducts,
                SharedState.Entity,
                new FunctionArgument().WithJsonObject(new GenerateProductsArg(generateProductsArgs, SharedState.IsRecipePostProcessing, defaultRegulationMaterialConstraint, showValuesOnEndProduct, pricelistIdOverride)));

            // A failed response becomes an Internal exception, which OnBeforeTryFinishFast treats
            // by closing the wizard.
            if (!response.Success)
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal, response.ReasonFailure);
            }
            // Returns one recipe id per argument, in list order. The Select is lazy and is
            // enumerated when the caller builds its HashSet.
            return generateProductsArgs.Select(arg => arg.RecipeId);
        }

        public override Task OnActivated()
        {
            if (ProductsGridContext != null)
            {
                // A null anywhere in the chain makes the comparison false. Example: one product
                // gives false, so the view becomes SingleView; three products give MultiView.
                ShowProductsGrid = SharedState?.Entity?.Products?.Count > 1;
                CurrentView = ShowProductsGrid ? EProductsView.MultiView.ToString() : EProductsView.SingleView.ToString();
            }

            // The price-list selector is shown only when at least one product master saves a
            // product price.
            ShowSelectPriceList = SharedState.SaveProductPriceProductMasterIds.Any();

            return base.OnActivated();
        }

        public override object GetView(object context = null)
        {
            return null;
        }

        /// <summary>
        /// Scopes the given key's name under the CreateProducts category, so the same setting name
        /// is stored per wizard.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, userSettingKey.Name);
        }

        /// <summary>
        /// Builds a single-column product list with no headers, grid lines or filter row, and
        /// routes selection changes to SelectedProductChanged.
        /// </summary>
        private void CreateAndSetProductsGridContext()
        {
            ProductsGridContext = new NorrorelGridContext<Product>();
            ProductsGridContext
                .AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.DisplayProductDetails)
                .WithWidthInStars(1)
                .WithDynamicTooltipBindingPath<Product>(x => x.DisplayValue);

            ProductsGridContext.SelectedItemChanged = SelectedProductChanged;
            ProductsGridContext.ShowAutoFilterRow = false;
            ProductsGridContext.ShowGridLines = false;
            ProductsGridContext.ShowColumnHeaders = false;
        }

        /// <summary>
        /// The flags are only ORed across templates and never reset to false, so a flag that was
        /// once true stays true. Example: a template with only BatchNumberMandatory sets
        /// VersionInfoMandatory and leaves the other three flags unchanged.
        /// </summary>
        private void CheckForMandatoryFields()
        {
            SharedState.ProductMasterTemplates.Values.ForEach(x =>
            {
                VersionInfoMandatory = VersionInfoMandatory || x.KindMandatory || x.NumberMandatory || x.BatchNumberMandatory || x.ValidFromMandatory || x.ValidTillMandatory;
                ValidFromMandatory = ValidFromMandatory || x.ValidFromMandatory;
                ValidTillMandatory = ValidTillMandatory || x.ValidTillMandatory;
                TagsMandatory = TagsMandatory || x.TagsMandatory;
            });
        }

        /// <summary>
        /// A null price list stores id 0 in shared state and keeps the existing field errors; a
        /// non-null one clears all field errors.
        /// </summary>
        private async Task SetRecipePriceList(ListRecipePricelist ps)
        {
            PostProcessingRecipePricelist = ps;
            SharedState.RecipePriceListId = ps?.Id ?? 0;
            if (ps != null)
            {
                FieldErrors.Clear();
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Loads all recipe price lists, then picks one configuration. When any main-level row
        /// saves prices, the active product's master is tried first, but only if that master is in
        /// the save-price ids. After that comes the first main-level row that saves prices and has
        /// a configuration id. Sub-level rows are used only when no main-level row saves prices.
        /// </summary>
        private async Task SetDefaultRecipePriceList()
        {
            RecipePriceLists = await ApiClient.GetListObjects<ListRecipePricelist>(null);
            if (SharedState.ProductMasterConfigurations.IsNotNullOrEmpty())
            {
                var mainLevelRows = SharedState.MainLevelActionRows;
                var subLevelRows = SharedState.SubLevelActionRows;
                Configuration configuration = null;

                if (mainLevelRows.Any(x => x.SaveProductPrice))
                {
                    var activeProductProductMaster = (SharedState.Entity as Bestmix.Domain.DomainObjects.Formulas.Formula)?.ActiveProductProductMaster;
                    
                    if (activeProductProductMaster != null && SharedState.SaveProductPriceProductMasterIds.Contains(activeProductProductMaster.Id))
                    {
                        // First throws if no main-level row carries the active product master's
                        // id.
                        var activeProductRow = mainLevelRows.First(x => x.ProductMasterId == activeProductProductMaster.Id);
                        configuration = activeProductRow.ConfigurationId is not null ? SharedState.ProductMasterConfigurations.Find(x => x.Id == activeProductRow.ConfigurationId) : null;
                    }

                    if (configuration == null)
                    {
                        var mainLevelRow = mainLevelRows.FirstOrDefault(x => x.SaveProductPrice && x.ConfigurationId.HasValue);
                        configuration = mainLevelRow is not null ? SharedState.ProductMasterConfigurations.Find(x => x.Id == mainLevelRow.ConfigurationId) : null;
                    }
                }
                else if (subLevelRows.Any(x => x.SaveProductPrice))
                {
                    var subLevelRow = subLevelRows.FirstOrDefault(x => x.SaveProductPrice && x.ConfigurationId.HasValue);
                    configuration = subLevelRow is not null ? SharedState.ProductMasterConfigurations.Find(x => x.Id == subLevelRow.ConfigurationId) : null;
                }

                if (configuration != null)
                {
                    // Both the ShowPrices setting and the show-prices function permission are
                    // required.
                    bool hasPermission = ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices, false);

                    // The configured price-list id is cleared when the user lacks update
                    // permission on that price list or lacks the show-prices permission.
                    if (configuration.Settings.PostProcessingRecipePricelistId.HasValue && (!configuration.Settings.PostProcessingRecipePricelist.HasUpdatePermission || !hasPermission))
                    {
                        configuration.Settings.PostProcessingRecipePricelistId = null;
                    }

                    // Applies the configuration's price list through SetRecipePriceList, which
                    // also writes its id, or 0, into shared state.
                    await SetRecipePriceList(configuration.Settings.PostProcessingRecipePricelist);
                }
            }
        }
    }
}

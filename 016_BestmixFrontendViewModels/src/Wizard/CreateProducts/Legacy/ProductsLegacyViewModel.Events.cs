/*
 * Handles the wizard's per-product view: switching the selected product, showing or hiding its
 * tabs, setting version numbers and foreign keys, managing the product's link list and building
 * tab content on demand. SelectedProductChanged drives the main path: it loads the product's
 * template, hands the product to the controller and composition view, clears the cached parameter
 * view models and rebuilds the current tab's content. It then recomputes tab visibility and
 * selects a default tab. The shared _isInitializing flag keeps product-change events and nested
 * tab rebuilds from running while a tab build is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public partial class ProductsLegacyViewModel : Norrorel.Framework.Frontend.ViewModels.Base.WizardExPageViewModelBase, Bestmix.Frontend.ViewModels.Interfaces.Formulas.IFormulaCompositionViewModelConductor<Bestmix.Domain.DomainObjects.Formulas.Product>, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews, Norrorel.Framework.DomainObjectInterfaces.IHasFieldErrors
    {
        /// <summary>
        /// Indices of the top-level product tabs, compared with SelectedProductSelectedTabIndex
        /// when choosing the default tab and deciding which content to build.
        /// </summary>
        private const int GeneralTabIndex = 0;
        private const int ParametersTabIndex = 1;
        private const int CompositionTabIndex = 2;

        /// <summary>
        /// Indices of the sub-tabs inside the Parameters tab, compared with
        /// SelectedProductParametersSelectedTabIndex.
        /// </summary>
        private const int InputParametersSubTabIndex = 0;
        private const int ResultParametersSubTabIndex = 1;
        private const int CalculationsSubTabIndex = 2;

        #region Tab visibility

        /// <summary>
        /// Finds the configuration that governs the selected product by matching its
        /// ProductMasterId against the shared action rows; returns null when there is no product,
        /// no configurations, no matching row or no configuration id.
        /// </summary>
        private Bestmix.Domain.DomainObjects.Configuration GetConfigurationForSelectedProduct()
        {
            if (SelectedProduct == null || SharedState.ProductMasterConfigurations.IsNullOrEmpty())
            {
                return null;
            }

            // Main-level rows are searched first; through the ?? below, their ConfigurationId wins
            // whenever it is not null.
            var withProductMaster = SharedState.MainLevelActionRows.FirstOrDefault(x =>
                x.ProductMasterId == SelectedProduct.ProductMasterId);

            // Sub-level rows count only when they are not sub-products; they are the fallback used
            // when no main-level row matches or the matching one has no configuration id.
            var noProductMaster = SharedState.SubLevelActionRows.FirstOrDefault(x =>
                x.ProductMasterId == SelectedProduct.ProductMasterId && !x.IsSubProduct);

            int? key = withProductMaster?.ConfigurationId ?? noProductMaster?.ConfigurationId;

            if (key == null)
            {
                return null;
            }

            // Find returns null when no configuration has this id, so the caller treats that case
            // like having no configuration.
            return SharedState.ProductMasterConfigurations.Find(x => x.Id == key);
        }

        /// <summary>
        /// Sets the three base tab flags from the configuration's post-processing tab settings.
        /// </summary>
        private void SetBaseTabsVisibility()
        {
            var bobaConfig = GetConfigurationForSelectedProduct();

            var profileSettings = bobaConfig?.Settings.PostProcessingTabSettings;

            // A missing configuration or missing settings makes every tab visible; only an
            // explicit setting can hide one.
            IsGeneralTabVisible = profileSettings == null || profileSettings.IsTabVisible(FormulaTabKey.General.Name);
            IsParametersTabVisible = profileSettings == null || profileSettings.IsTabVisible(FormulaTabKey.Parameters.Name);
            IsCompositionTabVisible = profileSettings == null || profileSettings.IsTabVisible(FormulaTabKey.Composition.Name);
        }

        /// <summary>
        /// Selects the fallback tab of the selected product (nothing stores a tab index for products).
        /// </summary>
        private async Task ActivateDefaultProductTab()
        {
            // The tab index is assigned only after a 200 ms pause, so it comes after the
            // visibility flags set just before this call.
            await Task.Delay(200);

            SelectedProductSelectedTabIndex = GetFallbackTabIndex();
        }

        /// <summary>
        /// Prefers Composition when that tab is visible; otherwise returns General without checking
        /// whether General itself is visible.
        /// </summary>
        private int GetFallbackTabIndex()
        {
            if (IsCompositionTabVisible)
            {
                return CompositionTabIndex;
            }

            return GeneralTabIndex;
        }

        #endregion

        #region Product events

        /// <summary>
        /// Reacts to a new product being picked. The order matters: the template must be loaded
        /// before the controller, form context and validator use it, and tab visibility is worked
        /// out only after the tab content and declaration state are refreshed.
        /// </summary>
        private async Task SelectedProductChanged(Product product)
        {
            // A tab build in progress raises selection events of its own; they are ignored here so
            // they cannot start a second product switch.
            if (_isInitializing)
            {
                return;
            }

            // A null product or reselecting the current product does nothing, so the reload work
            // below runs once per actual change.
            if (product != null && SelectedProduct != product)
            {
                SelectedProduct = product;

                ProductMasterTemplate = await SharedState.GetProductMasterTemplateCache(SelectedProduct.TemplateId);

                //set controller relationships
                _controller.ChangeSelectedProduct(product, ProductMasterTemplate);

                //createform context
                await CreateAndSetGeneralProductFormContext();

                //if needed refresh composition
                if (ProductCompositionViewModel != null)
                {
                    // The composition view already exists, so it is pointed at the new product and
                    // refreshed in place instead of being rebuilt.
                    ProductCompositionViewModel.UpdateEntity(SelectedProduct);
                    await ProductCompositionViewModel.OnAfterEntityRefreshed();
                    RefreshExtraInformationOnTop();
                }

                // The parameter view models belong to the previous product; clearing them makes
                // BuildSelectedProductTabContent create new ones for this product when their tab
                // is shown.
                InputResultParametersViewModel = null;
                ProductParameterSettingsViewModel = null;

                //validation
                await RefreshValidator(SelectedProduct, ProductMasterTemplate);

                RefreshLinksForSelectedProduct();

                // Builds content for whichever tab is open now; this sets _isInitializing for the
                // duration of the build.
                await SelectedProductTabChanged();

                if (HasAccessCompendiumRules)
                {
                    SetProductCompendiumRulesFilter();

                    if (HasDeclarationErrors)
                    {
                        // The per-product declaration flag is evaluated only in the multi-product
                        // view.
                        if (CurrentView == EProductsView.MultiView.ToString())
                        {
                            HasSelectedProductDeclarationErrors = false;

                            var selectedProductRules = ProductCompendiumRules
                                .Where(r => r.ProductId == SelectedProduct.Id)
                                .ToList();

                            // The flag becomes true only when the product has compendium rules and
                            // none of them is marked Use; a product with no rules keeps it false.
                            if (selectedProductRules.Any())
                            {
                                if (!selectedProductRules.Any(r => r.Use))
                                {
                                    HasSelectedProductDeclarationErrors = true;
                                }
                            }
                        }
                    }
                }

                SetBaseTabsVisibility();
                SetDeclarationTabVisibility();
                SetLinksTabVisibility();

                await ActivateDefaultProductTab();
            }
        }

        #endregion

        #region Version

        /// <summary>
        /// When the version editor reports a value below 1, the version is replaced by the next
        /// free number for the product's code, site and customer. A null value fails the lifted
        /// comparison and leaves the version untouched.
        /// </summary>
        private Task OnVersionChanged(double? value)
        {
            if (value < 1) //auto run, negative value === min value
            {
                // 1. Find Products (all are coming from the Products in the database, they can be in different states, so historý, or in creation) with given Ṕroduct Code,
                // Site and Customer 
                HashSet<int> versions = _productVersions[new FormulaProductVersionsKey(SelectedProduct.Code, SelectedProduct.SiteId, SelectedProduct.CustomerId)];

                // Next free version is the highest existing one plus one, e.g. existing versions
                // {1, 2, 5} give 6; an empty set gives 1.
                int newVersionNumber = versions.Count > 0 ? versions.Max() + 1 : 1;
                SelectedProduct.Version = newVersionNumber;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// When the version box is left empty, it gets the next free version number using the same
        /// rule as OnVersionChanged.
        /// </summary>
        private Task OnVersionLostFocus(string displayValue)
        {
            if (displayValue.IsNullOrEmpty())
            {
                // 1. Find Products (all are coming from the Products in the database, they can be in different states, so historý, or in creation) with given Ṕroduct Code,
                // Site and Customer 
                HashSet<int> versions = _productVersions[new FormulaProductVersionsKey(SelectedProduct.Code, SelectedProduct.SiteId, SelectedProduct.CustomerId)];

                int newVersionNumber = versions.Count > 0 ? versions.Max() + 1 : 1;

                // If the computed number equals the current version, a change notification is
                // raised directly so the editor shows the value again; otherwise the property is
                // assigned.
                if (newVersionNumber == SelectedProduct.Version)
                {
                    // fix weirdness with auto to trigger for only one time
                    SelectedProduct.NotifyOfPropertyChange(nameof(Product.Version));
                }
                else
                {
                    SelectedProduct.Version = newVersionNumber;
                }
            }

            return Task.CompletedTask;
        }

        #endregion

        #region Set foreign key article etc

        /// <summary>
        /// Both setters go through the SetForeignKey shared function, passing the property name as
        /// a string and the id as an int argument; the status id may be null.
        /// </summary>
        private Task SetForeignKeyForArticle(int articleId)
        {
            return ExecuteSharedFunction(SharedFunction.SetForeignKey, SelectedProduct, new FunctionArgument().WithString(nameof(Product.ArticleId)).WithInt(articleId));
        }

        private Task SetForeignKeyForStatus(int? statusId)
        {
            return ExecuteSharedFunction(SharedFunction.SetForeignKey, SelectedProduct, new FunctionArgument().WithString(nameof(Product.StatusId)).WithInt(statusId));
        }

        #endregion

        #region Round product

        /// <summary>
        /// Marks the selected product as not rounded, so the next composition tab build includes it
        /// in the ProductRoundProducts call.
        /// </summary>
        private void SetProductNeedsToBeRounded()
        {
            //pretty ugly way to avoid refresh of product forms when changing from step 3 to 4 (dry clear)
            //I know there should be another way, but I spent too much time since this post already, so deciding 
            //that these lines are "fine" for now..
            SelectedProduct.IsRounded = false;
        }

        #endregion

        #region Link values

        /// <summary>
        /// Builds the grid, context menu and add button for the selected product's links and stores
        /// them in LinkValuesGridContext and LinkValuesButtons.
        /// </summary>
        private void BuildLinkValuesGrid()
        {
            var contextLink = new NorrorelGridContext<LinkValue>();
            contextLink.AddFieldHyperLink(BestmixToken.Field_Link, x => x.Link).WithWidthInPixels(400);
            contextLink.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text).WithWidthInPixels(300);
            // The items delegate reads SelectedProduct each time the grid refreshes, so it shows
            // the current product's links and nothing when no product is selected.
            contextLink.DynamicItems = () => SelectedProduct == null ? null : SelectedProduct.LinkValues;
            contextLink.ShowAutoFilterRow = true;

            // Double-clicking a row opens the same edit dialog as the Edit menu entry.
            contextLink.RowDoubleClicked = async link => { await EditLink(link); };

            // The Remove entry is also bound to the Delete key; both menu entries are always
            // enabled.
            contextLink.ContextMenuItems = new NorrorelMenuItemCollection(
                new NorrorelMenuButton(
                    BestmixToken.Button_EditLink,
                    NorrorelImage.Edit,
                    CommandBuilder.CreateAsync(async o => await EditSelectedLink()), () => true),
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveLinks,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async o => await RemoveSelectedLinks(), key: Key.Delete), () => true));

            var linkValuesButtons = new NorrorelMenuItemCollection();
            linkValuesButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.UiLabel_AddLink,
                    NorrorelImage.CreateNew,
                    CommandBuilder.CreateAsync(async o => await AddLink()), () => true));

            LinkValuesButtons = linkValuesButtons;
            LinkValuesGridContext = contextLink;
        }

        /// <summary>
        /// Adds or removes the recipe's links on the selected product whenever the AddRecipeLinks
        /// option changes, then refreshes the grid.
        /// </summary>
        private void OnAddRecipeLinksChanged()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            ApplyRecipeLinks(SelectedProduct, AddRecipeLinks);

            LinkValuesGridContext?.RefreshData();
        }

        /// <summary>
        /// With addLinks true, copies the recipe's links onto the product; with false, removes the
        /// product links that share a domain key with a recipe link. Both directions do nothing
        /// unless the shared entity is a Formula.
        /// </summary>
        private void ApplyRecipeLinks(Product product, bool addLinks)
        {
            if (addLinks)
            {
                if (SharedState.Entity is Formula recipe)
                {
                    foreach (var recipeLink in recipe.LinkValues)
                    {
                        // A recipe link is copied only when the product has no link with the same
                        // domain key, so toggling the option on twice adds no duplicates.
                        if (product.LinkValues.GetByDomainKey(recipeLink.DomainKey) == null)
                        {
                            product.LinkValues.Add(new LinkValue
                            {
                                Link = recipeLink.Link,
                                Description = recipeLink.Description
                            });
                        }
                    }
                }

                return;
            }

            if (SharedState.Entity is Formula removeRecipe)
            {
                // Removal compares domain keys ignoring case, e.g. a product link keyed "Spec" is
                // removed when the recipe has "SPEC".
                var recipeLinkKeys = new HashSet<string>(
                    removeRecipe.LinkValues.Select(x => x.DomainKey),
                    StringComparer.OrdinalIgnoreCase);

                // The matching links are first copied to a list, so the product's collection is
                // not changed while it is being enumerated.
                foreach (var productLink in
                         product.LinkValues.Where(x => recipeLinkKeys.Contains(x.DomainKey)).ToList())
                {
                    product.LinkValues.Remove(productLink);
                }
            }
        }

        private async Task<bool> ShowLinkDialog(Bestmix.Frontend.ViewModels.Common.LinkEditDialogViewModel page)
        {
            return await DialogProvider.ShowDialog(page, this);
        }

        /// <summary>
        /// Opens the link dialog with no link, passing the product's current link strings; the new
        /// link is added only when the dialog returns true.
        /// </summary>
        private async Task AddLink()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            IEnumerable<string> fixLinks = SelectedProduct.LinkValues.Select(x => x.Link);
            var page = new Bestmix.Frontend.ViewModels.Common.LinkEditDialogViewModel(null, fixLinks, BestmixToken.UILabel_Products);

            var result = await ShowLinkDialog(page);
            if (result)
            {
                SelectedProduct.LinkValues.Add(new LinkValue
                {
                    Link = page.Link,
                    Description = page.Description
                });

                LinkValuesGridContext?.RefreshData();
            }
        }

        /// <summary>
        /// Edits a link through the same dialog; the link object is changed in place only when the
        /// dialog is confirmed, so cancelling leaves it as it was.
        /// </summary>
        private async Task EditLink(LinkValue linkValue)
        {
            if (linkValue == null || SelectedProduct == null)
            {
                return;
            }

            IEnumerable<string> fixLinks = SelectedProduct.LinkValues.Select(x => x.Link);
            var page = new Bestmix.Frontend.ViewModels.Common.LinkEditDialogViewModel(linkValue, fixLinks, BestmixToken.UILabel_Products);

            var result = await ShowLinkDialog(page);
            if (result)
            {
                linkValue.Link = page.Link;
                linkValue.Description = page.Description;
                LinkValuesGridContext?.RefreshData();
            }
        }

        /// <summary>
        /// The grid may have no selected row; EditLink returns early on null.
        /// </summary>
        private async Task EditSelectedLink()
        {
            await EditLink(LinkValuesGridContext?.SelectedItem);
        }

        /// <summary>
        /// Removes every selected link after a Yes/No confirmation; the selection is copied to a
        /// list first so removals do not affect the items being iterated.
        /// </summary>
        private Task RemoveSelectedLinks()
        {
            if (SelectedProduct == null)
            {
                return Task.CompletedTask;
            }

            var selectedItems = LinkValuesGridContext?.SelectedItems?.Cast<LinkValue>().ToList();
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return Task.CompletedTask;
            }

            var result = DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_RemoveSelectedLinks,
                BestmixToken.MsgBox_RemoveSelectedLinksTitle,
                MsgBoxButton.YesNo, MsgBoxImage.Warning);

            // Anything other than an explicit true, including a closed box returning null, cancels
            // the removal.
            if (result != true)
            {
                return Task.CompletedTask;
            }

            foreach (var linkValue in selectedItems)
            {
                SelectedProduct.LinkValues.Remove(linkValue);
            }

            LinkValuesGridContext?.RefreshData();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the link grid for the current product and notifies the view of both replaced
        /// objects, so the bindings pick up the new instances.
        /// </summary>
        private void RefreshLinksForSelectedProduct()
        {
            BuildLinkValuesGrid();
            NotifyOfPropertyChange(nameof(LinkValuesGridContext));
            NotifyOfPropertyChange(nameof(LinkValuesButtons));
        }

        #endregion

        #region Tab changed

        /// <summary>
        /// Entry point for tab switches; all of the work is done by the parameters handler, which
        /// covers the Composition tab as well.
        /// </summary>
        public async Task SelectedProductTabChanged()
        {
            await SelectedProductParametersTabChanged();
        }

        /// <summary>
        /// Builds content for the open tab and sub-tab; it returns at once while another build is
        /// running.
        /// </summary>
        public async Task SelectedProductParametersTabChanged()
        {
            if (_isInitializing)
            {
                return;
            }

            // The flag both blocks nested rebuilds and makes SelectedProductChanged ignore events
            // raised during the build. It is cleared even when the build throws.
            _isInitializing = true;
            try
            {
                await BuildSelectedProductTabContent();
            }
            finally
            {
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Builds content only for the tab that is open, creating the parameter view models on
        /// first use and reusing them until a product change clears them.
        /// </summary>
        private async Task BuildSelectedProductTabContent()
        {
            #region Composition

            if (ProductCompositionViewModel != null && SelectedProductSelectedTabIndex == CompositionTabIndex)
            {
                // Rounding runs for the whole entity when any selected product is still unrounded,
                // using the stored automatic-run evaluation and financial equations.
                if (SharedState.Entity.Products.Any(x => x.IsSelected && !x.IsRounded))
                {
                    await ExecuteSharedFunction(SharedFunction.ProductRoundProducts, SharedState.Entity,
                        new RecipeRoundProductsArg(_automaticRunEvaluationEquation,
                            _automaticRunFinancialEquation));

                    RefreshExtraInformationOnTop();
                }
            }

            #endregion
            #region Parameters

            if (SelectedProductSelectedTabIndex == ParametersTabIndex)
            {
                // Parameter views are built only for a product that is itself marked selected.
                if (SelectedProduct != null && SelectedProduct.IsSelected)
                {
                    #region Input + Result parameters

                    if (SelectedProductParametersSelectedTabIndex == InputParametersSubTabIndex ||
                        SelectedProductParametersSelectedTabIndex == ResultParametersSubTabIndex)
                    {
                        // The input and result sub-tabs share one view model, so switching between
                        // them does not rebuild it.
                        if (InputResultParametersViewModel == null)
                        {
                            InputResultParametersViewModel = new InputResultParametersViewModel<Product>(
                                SelectedProduct, ProductMasterTemplate,
                                GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_InputParametersGrid),
                                GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_ResultParametersGrid),
                                GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_InputParametersGrid),
                                GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_ResultParametersGrid),
                                OnParameterValueChanged,
                                false,
                                setParameterValue: SetParameterValue);

                            // The last two permission arguments both come from the single min/max
                            // permission flag.
                            var parameterEditPermissions = new ParametersFromTemplateViewModel.ParameterEditPermissions(
                                HasFunctionManageResultParameterValues,
                                HasFunctionManageResultParameterTargets,
                                HasFunctionManageResultParameterMinMax,
                                HasFunctionManageResultParameterMinMax);

                            await InputResultParametersViewModel.BuildInputResultParameters(false, false, parameterEditPermissions);

                            // Without the products grid, each parameter grid context is moved into
                            // the single-grid property and the original is cleared, so the view
                            // uses only the single-product layout.
                            if (ShowProductsGrid == false)
                            {
                                InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesSingleGridContext = InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesGridContext;
                                InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesGridContext = null;

                                InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesSingleGridContext = InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesGridContext;
                                InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesGridContext = null;
                            }
                        }
                    }

                    #endregion
                    #region Calculations

                    if (SelectedProductParametersSelectedTabIndex == CalculationsSubTabIndex)
                    {
                        // The calculations view model gets setter callbacks for price list, batch
                        // weight, price calculation, inclusion rate, evaporation and scrap, and is
                        // kept until the product changes.
                        if (ProductParameterSettingsViewModel == null)
                        {
                            ProductParameterSettingsViewModel = new ProductParameterSettingsViewModel(
                                SelectedProduct, ProductMasterTemplate,
                                SetIngredientPricelist,
                                SetBatchWeight,
                                SetCalculatePrices,
                                SetCalculatePrices,
                                SetCalculatePrices,
                                SetInclusionRate,
                                SetEvaporationMethod,
                                SetEvaporation,
                                SetEvaporationTill,
                                SetScrap);
                        }
                    }

                    #endregion
                }
            }

            #endregion
        }

        #endregion
    }
}

/*
 * Manages the selected product's links and its settings tabs while products are created from a
 * recipe. The links grid reads `SelectedProduct.LinkValues` through a delegate, so every add,
 * edit, remove or recipe-link sync changes that list directly and then calls `RefreshData`. Tab
 * changes go through a re-entrancy flag into a builder that rounds unrounded selected products.
 * The same builder creates the input/result and parameter-settings view models once, on first
 * visit. Those view models get the setter methods below as callbacks. Most setters only mark the
 * product for rounding, while parameter, batch-weight and rounded-weight changes run shared
 * functions on the recipe entity or the product.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.HasNetBatchWeight;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static Bestmix.Domain.TranslateTokens.BestmixToken;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>
    {
        /// <summary>
        /// Bouw de datagrid voor de Links
        /// Gebruik hiervoor de informatie van SelectedProduct
        /// </summary>
        private void BuildLinkValuesGrid()
        {
            // The grid gets its rows from `DynamicItems` rather than a fixed list, so each
            // `RefreshData` re-reads `SelectedProduct.LinkValues`. When no product is selected,
            // the delegate yields null.
            var linkValuesGridContext = new NorrorelGridContext<LinkValue>();
            // Two columns: the link as a 400-pixel hyperlink and the description text as a
            // 300-pixel label.
            linkValuesGridContext.AddFieldHyperLink(BestmixToken.Field_Link, x => x.Link, (int?)null).WithWidthInPixels(400);
            linkValuesGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text, (int?)null).WithWidthInPixels(300);
            linkValuesGridContext.DynamicItems = () => SelectedProduct == null ? null : SelectedProduct.LinkValues;

            linkValuesGridContext.ShowAutoFilterRow = true;
            // Double-click edits the clicked row, while the context menu's edit button edits the
            // grid's selected item; both end in `EditLink`.
            linkValuesGridContext.RowDoubleClicked = async link => await EditLink(link);
            // Both menu predicates return true, so the handlers themselves return early when there
            // is no product or selection. Removal is also bound to the Delete key.
            linkValuesGridContext.ContextMenuItems = new NorrorelMenuItemCollection(
                new NorrorelMenuButton(BestmixToken.Button_EditLink, NorrorelImage.Edit, CommandBuilder.CreateAsync(async _ => await EditSelectedLink()), () => true),
                new NorrorelMenuButton(BestmixToken.Button_RemoveLinks, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => await RemoveSelectedLinks(), null, Key.Delete), () => true)
            );
            // The add button lives in its own collection, exposed as `LinkValuesButtons`, outside
            // the grid's context menu.
            var localLinkValuesButtons = new NorrorelMenuItemCollection();
            localLinkValuesButtons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_AddLink, NorrorelImage.CreateNew, CommandBuilder.CreateAsync(async _ => await AddLink()), () => true));

            // Both properties get fresh instances here; `RefreshLinksForSelectedProduct` raises
            // the notifications that make the view pick them up.
            LinkValuesButtons = localLinkValuesButtons;
            LinkValuesGridContext = linkValuesGridContext;
        }

        /// <summary>
        /// Een notificatie als AddRecipeLinks wijzigt
        /// Bijvoorbeeld bij het aanmaken van een nieuwe product dan kan meteen deze optie worden aangevinkt
        /// </summary>
        private void OnAddRecipeLinksChanged()
        {
            // Without a selected product there is no link list to change, so toggling the checkbox
            // does nothing.
            if (SelectedProduct == null)
            {
                return;
            }
            // `ApplyRecipeLinks` changes the product's list in place, so the grid must re-read it.
            // The null check covers a grid that has not been built yet.
            ApplyRecipeLinks(SelectedProduct, AddRecipeLinks);
            LinkValuesGridContext?.RefreshData();
        }

        /// <summary>
        /// Voeg of verwijder alle links van het recept aan (of uit het product)
        /// Het veld AddRecipeLinks kan worden aan- of uitgevinkt en de procedure moet hier wel of niet rekening mee houden
        /// </summary>
        /// <param name="product"></param>
        /// <param name="addLinks"></param>
        private void ApplyRecipeLinks(Product product, bool addLinks)
        {
            // Checked copies recipe links into the product, unchecked strips them. Both branches
            // do nothing when `SharedState.Entity` is not a `Formula`.
            if (addLinks)
            {
                // Add the links of the recipe if they don't already exist.
                // No need to remove any
                if (SharedState.Entity is Formula recipe)
                {
                    foreach (var link in recipe.LinkValues)
                    {
                        // A recipe link is copied only when no product link has the same domain
                        // key. The new `LinkValue` gets only `Link` and `Description` from it.
                        if (product.LinkValues.GetByDomainKey(link.DomainKey) == null)
                        {
                            product.LinkValues.Add(new LinkValue
                            {
                                Link = link.Link,
                                Description = link.Description,
                            });
                        }
                    }
                }
                // Ends the add path so it never falls through into the removal branch.
                return;
            }

            // Remove the recipe links when not added
            if (SharedState.Entity is Formula recipe2)
            {
                var recipeLinkKeys = new HashSet<string>(
                    recipe2.LinkValues.Select(x => x.Link),
                    StringComparer.OrdinalIgnoreCase);

                // `ToList` takes the matches first, so the loop does not enumerate the same
                // collection it removes from.
                foreach (var linkValue in product.LinkValues.Where(v => recipeLinkKeys.Contains(v.Link)).ToList())
                {
                    product.LinkValues.Remove(linkValue);
                }
            }
        }

        /// <summary>
        /// Toon het LinkEditDialog
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private async Task<bool> ShowLinkDialog(LinkEditDialogViewModel page)
        {
            // Callers apply their changes only when this returns true; any other result leaves the
            // product untouched.
            return await DialogProvider.ShowDialog(page, this);
        }

        /// <summary>
        /// Voeg een nieuwe link toe
        /// Toon het LinkEditDialog met standaardwaarden voor Link en Description
        /// Voeg het resultaat (een nieuwe LinkValue) toe aan de lijst
        /// Ververs de LinkValuesGridContext
        /// </summary>
        /// <returns></returns>
        private async Task AddLink()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            // The dialog gets the product's current link texts. `AddLink` passes null as the first
            // argument, where `EditLink` passes the link being edited.
            var existingLinks = SelectedProduct.LinkValues.Select(x => x.Link);
            var page = new LinkEditDialogViewModel(null, existingLinks, BestmixToken.UILabel_Products);

            // A new `LinkValue` is built from the dialog's `Link` and `Description` only on a true
            // result.
            if (await ShowLinkDialog(page))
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
        /// Maak de Link aan kunnen passen
        /// </summary>
        /// <param name="linkValue"></param>
        /// <returns></returns>
        private async Task EditLink(LinkValue linkValue)
        {
            // The grid's selected item can be null when nothing is selected, so both null cases
            // return without opening the dialog.
            if (linkValue == null || SelectedProduct == null)
            {
                return;
            }
            // The texts passed include the edited link's own current text.
            var existingLinks = SelectedProduct.LinkValues.Select(x => x.Link);
            var page = new LinkEditDialogViewModel(linkValue, existingLinks, BestmixToken.UILabel_Products);
            if (await ShowLinkDialog(page))
            {
                // The existing object is changed in place, so the list keeps its order and
                // membership; only a refresh is needed.
                linkValue.Link = page.Link;
                linkValue.Description = page.Description;
                LinkValuesGridContext?.RefreshData();
            }
        }

        /// <summary>
        /// Hetzelfde als EditLink maar hier met het geslecteerde item als eerste argument
        /// </summary>
        /// <returns></returns>
        private async Task EditSelectedLink()
        {
            // A missing grid context or empty selection passes null, which `EditLink` ignores.
            await EditLink(LinkValuesGridContext?.SelectedItem);
        }

        /// <summary>
        /// Verwijder de geselecteerde links uit de grid na het uitvoeren van een MessageBox welke aangeeft dat dit wordt verwijderd
        /// Alle geselecteerde links worden verwijderd (let op multi-select)
        /// </summary>
        /// <returns></returns>
        private Task RemoveSelectedLinks()
        {
            // The work is synchronous; returning a completed `Task` lets it be used with
            // `CommandBuilder.CreateAsync`. Every exit returns `Task.CompletedTask`.
            if (SelectedProduct == null)
            {
                return Task.CompletedTask;
            }
            // `ToList` fixes the selection before the confirmation box and the removals change the
            // list. Multi-select means several links can go at once.
            var selectedLinks = LinkValuesGridContext
                ?.SelectedItems
                ?.Cast<LinkValue>()
                .ToList();
            if (selectedLinks == null || selectedLinks.Count == 0)
            {
                return Task.CompletedTask;
            }

            // Any answer other than true aborts without removing anything.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedLinks, BestmixToken.MsgBox_RemoveSelectedLinksTitle, buttons: MsgBoxButton.YesNo, image: MsgBoxImage.Question) != true)
            {
                return Task.CompletedTask;
            }

            foreach (var linkValue in selectedLinks)
            {
                SelectedProduct.LinkValues.Remove(linkValue);
            }

            // One refresh after all removals instead of one per link.
            LinkValuesGridContext?.RefreshData();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Vernieuwt de grid met links, maar dan ook de 'LinkValuesGridContext' zelf.
        /// Aangezien 'LinkValuesGridContext' ook is gekoppeld aan de het xaml-bestand.
        /// De binding en de context steven een eigenschap/method aan om de grid te vernieuwen
        /// </summary>
        private void RefreshLinksForSelectedProduct()
        {
            // Builds brand-new grid and button instances instead of refreshing the old ones, so
            // the delegates bind to the current state.
            BuildLinkValuesGrid();

            // The properties now hold new instances, so the XAML bindings must be told to switch
            // to them; without these notifications the view keeps showing the old grid.
            NotifyOfPropertyChange(() => LinkValuesGridContext);
            NotifyOfPropertyChange(() => LinkValuesButtons);
        }


        /// <summary>
        /// A product-tab change and a parameters-tab change run the same guarded build.
        /// </summary>
        public async Task SelectedProductTabChanged()
        {
            await SelectedProductParametersTabChanged();
        }

        public async Task SelectedProductParametersTabChanged()
        {
            // Re-entrancy guard: a tab change raised while the tab content is being built is
            // ignored. The flag is cleared even when BuildSelectedProductTabContent throws.
            if (_isInitializing)
            {
                return;
            }

            _isInitializing = true;

            try
            {
                // Awaited inside the try, so `_isInitializing` stays set for the whole async
                // build, including its awaited shared-function calls.
                await BuildSelectedProductTabContent();
            }
            finally
            {
                _isInitializing = false;
            }
        }

        private async Task BuildSelectedProductTabContent()
        {
            // 0 - Products (only when selected products are not rounded)
            //     The other tabs should only show or calculate with rounded products
            // 1 - Input/Results
            // 2 - Parameters
            if (ProductCompositionViewModel != null && SelectedProductSelectedTabIndex == 2 && SharedState.Entity.Products.Any(x => x.IsSelected && !x.IsRounded))
            {
                // Runs only when the composition view model exists, tab index 2 is active and at
                // least one selected product is still unrounded. Afterwards the on-top information
                // is rebuilt from the rounded state.
                await ExecuteRecipeRoundProduct();

                RefreshExtraInformationOnTop();
            }

            // Call to initialize input/parameter grids when neccesary
            if (SelectedProductSelectedTabIndex == 1 && SelectedProduct != null && SelectedProduct.IsSelected) // Input/Results
            {
                // 0 - Input, 1 - Result
                if (SelectedProductParametersSelectedTabIndex == 0 || SelectedProductParametersSelectedTabIndex == 1)
                {
                    // Created once, on the first visit to the input or result tab, and reused
                    // afterwards. It is bound to the `SelectedProduct` of that moment.
                    if (InputResultParametersViewModel == null)
                    {
                        // The same input-grid and result-grid setting keys are passed twice, in
                        // the same order. Value edits are routed through `SetParameterValue`, and
                        // each change refreshes the on-top information through
                        // `OnParameterValueChanged`.
                        InputResultParametersViewModel = new InputResultParametersViewModel<Product>(SelectedProduct,
                            ProductMasterTemplate,
                            GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_InputParametersGrid),
                            GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_ResultParametersGrid),
                            GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_InputParametersGrid),
                            GetOrCreateUserTemplateKey(UserSettingKey.CP_Edit_ResultParametersGrid),
                            OnParameterValueChanged,
                            false,
                            SetParameterValue);

                        // Minimum and maximum editing share one permission flag.
                        var parameterEditPermissions = new ParametersFromTemplateViewModel.ParameterEditPermissions(
                            canEditValue: HasFunctionManageResultParameterValues,
                            canEditTarget: HasFunctionManageResultParameterTargets,
                            canEditMinimum: HasFunctionManageResultParameterMinMax,
                            canEditMaximum: HasFunctionManageResultParameterMinMax);

                        // Must finish before the swap below, because that swap moves the grid
                        // contexts this call sets up.
                        await InputResultParametersViewModel.BuildInputResultParameters(false, false, parameterEditPermissions, null);
                        // With the products grid hidden, each parameter view model exposes its
                        // grid only through `ParameterValuesSingleGridContext`; the multi-grid
                        // property is cleared.
                        if (!ShowProductsGrid)
                        {
                            InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesSingleGridContext = InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesGridContext;
                            InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesGridContext = null;
                            InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesSingleGridContext = InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesGridContext;
                            InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesGridContext = null;
                        }
                    }
                }

                if (SelectedProductParametersSelectedTabIndex == 2) //Product parameter settings
                {
                    if (ProductParameterSettingsViewModel == null)
                    {
                        // Three price-related inputs share `SetCalculatePrices`. The view model is
                        // created only on the first visit to the settings tab.
                        ProductParameterSettingsViewModel = new ProductParameterSettingsViewModel(SelectedProduct,
                            ProductMasterTemplate,
                            (x => SetIngredientPricelist(x)),
                            (x => SetBatchWeight(x)),
                            x => SetCalculatePrices(x),
                            x => SetCalculatePrices(x),
                            x => SetCalculatePrices(x),
                            x => SetInclusionRate(x),
                            x => SetEvaporationMethod(x),
                            x => SetEvaporation(x),
                            x => SetEvaporationTill(x),
                            x => SetScrap(x));
                    }
                }
            }
        }

        private async Task SetParameterValue(ParameterValue parameterValue, ParameterType valueType, object value, object oldCellValue)
        {
            // The new value travels as JSON, together with the parameter id, data type name and
            // value type.
            var parameterArg = new ParameterSetValueArg(parameterValue.ParameterId, value.ToJson(), parameterValue.DataTypeName, valueType, true);

            // The call runs against the whole recipe entity. `RecipeProductExecuteFunction`
            // dispatches `SetParameterValueFromVisualValue` to the product with
            // `SelectedProduct`'s domain key, and the parameter's data type goes along as a
            // pass-through object.
            await ExecuteSharedFunction<RecipeBase>(SharedFunction.RecipeProductExecuteFunction, SharedState.Entity, new FunctionArgument()
                .WithJsonObject(new RecipeProductExecuteFunctionArg(SelectedProduct.DomainKey, SharedFunction.SetParameterValueFromVisualValue.Name, parameterArg))
                .WithPassThroughObject(parameterValue.DataType)); 

            // Finds the product in the entity again by Id; `Single` throws if there is no match or
            // more than one. Its Id is then recorded for the compliance check.
            var selectedProduct = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
            _productIdsForComplianceCheck.Add(selectedProduct.Id);
        }

        private void OnParameterValueChanged()
        {
            RefreshExtraInformationOnTop();
        }

        private Task SetIngredientPricelist(int? id)
        {
            // Only the id is stored here, with no shared function; the product is just marked for
            // rounding.
            SelectedProduct.FormulaIngredientPricelistId = id;
            SetProductNeedsToBeRounded();

            return Task.CompletedTask;
        }

        private async Task SetBatchWeight(double? arg)
        {
            // A given weight clears the "no batch weight" error. A null weight leaves existing
            // errors in place but is still applied.
            if (arg.HasValue)
            {
                Errors.Remove(BestmixToken.ErrMsg_CreateProductsNoBatchWeight);
            }

            await ExecuteSharedFunction<Product>(SharedFunction.SetNetBatchWeight, SelectedProduct, new SetNetBatchWeightArg(arg));

            SetProductNeedsToBeRounded();

            // For main products, the new visual weight replaces the entry stored under the
            // product's typed id. A missing entry throws after the weight has already been applied
            // and the product marked for rounding.
            if (SelectedProduct.IsMainProduct)
            {
                var productGetTypedId = SelectedProduct.GetTypedId();
                if (_originalVisualBatchWeightByTypedId.ContainsKey(productGetTypedId))
                {
                    _originalVisualBatchWeightByTypedId[productGetTypedId] = arg;
                }
                else
                {
                    throw new Exception($"The batchweight for the product with id {productGetTypedId.Id} "
                                        + $"was not found in the dictionary. Please make sure the batchweight of "
                                        + "all main products get stored in the dictionary when loading the products view.");
                }
            }
        }

        private Task SetScrap(double? scrapValue)
        {
            // The value goes to every product that has a scrap row with the selected product as
            // its material. For example, if product B uses selected product A as a material, B's
            // row for A gets the value.
            var selectedProductTypedId = SelectedProduct.GetTypedId();
            foreach (var product in SharedState.Entity.Products)
            {
                var scrapRow = product.MaterialScrapValues.FirstOrDefault(x => x.MaterialTypedId == SelectedProduct.GetTypedId());
                if (scrapRow != null)
                {
                    scrapRow.VisualScrapValue = scrapValue;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The argument is not used; any change to one of the three price fields only marks the
        /// product for rounding.
        /// </summary>
        private Task SetCalculatePrices(double? arg)
        {
            SetProductNeedsToBeRounded();

            return Task.CompletedTask;
        }

        private Task SetValidTillDateForPreviousProductVersion(bool value)
        {
            if (SelectedProduct == null)
            {
                return Task.CompletedTask;
            }

            // Depending on the post-processing mode, the flag is stored once on the shared state
            // or on the selected product only.
            if (SharedState.PostProcessingApplySettingsForAllProducts())
            {
                SharedState.SetValidTillDateForPreviousProductVersion = value;
            }
            else
            {
                SelectedProduct.SetValidTillDateForPreviousProductVersion = value;
            }

            // And apply the value to the PostProcessingActionRows.
            foreach (var actionRow in SharedState.MainLevelActionRows.Concat(SharedState.SubLevelActionRows).Where(x => x.ProductMasterId == SelectedProduct.ProductMasterId))
            {
                // Main-level and sub-level action rows for the selected product's master get the
                // value, whichever branch stored it above.
                actionRow.SetValidTillDateForPreviousProduct = value;
            }
            return Task.CompletedTask;
        }

        private Task SetInclusionRate(double? arg)
        {
            // A new inclusion rate sets the enzyme type name of every material constraint of the
            // selected product to Unknown, before the product is marked for rounding.
            SelectedProduct.MaterialConstraints.ForEach(x => x.EnzymeTypeName = EnzymeType.Unknown.Name);
            SetProductNeedsToBeRounded();

            return Task.CompletedTask;
        }

        private Task SetEvaporationMethod(BestmixFormulaEvaporationMethod arg)
        {
            // Changing the evaporation method, evaporation value or evaporation-till value only
            // marks the product for rounding.
            SetProductNeedsToBeRounded();
            return Task.CompletedTask;
        }

        private Task SetEvaporation(double? arg)
        {
            SetProductNeedsToBeRounded();
            return Task.CompletedTask;
        }

        private Task SetEvaporationTill(double? arg)
        {
            SetProductNeedsToBeRounded();
            return Task.CompletedTask;
        }

        internal void RefreshExtraInformationOnTop()
        {
            // Expects a non-null `SelectedProduct`. The approval status is added only when
            // approval roles are enabled; `ExtraInformationViewModel` is initialized last, after
            // all on-top values are set.
            SetPricelistExtraInformationOnTop();

            SharedFormulaHelper.FillReferenceNutrientOnTop(SelectedProduct, ProductMasterTemplate);
            SelectedProduct.SetAnimalTypeOnTop();
            SelectedProduct.SetVisualPricesOnTopBold();

            if (_applicationSettings.UseApprovalRoles)
            {
                SelectedProduct.SetApprovalStatusOnTop();
            }

            ExtraInformationViewModel.Initialize(SelectedProduct, ProductMasterTemplate);
        }
        internal void SetPricelistExtraInformationOnTop()
        {
            // A null pricelist id shows nothing; otherwise the view shows the pricelist's
            // `DescriptionOrNoDescription`.
            var selectedIngredientPricelistId = SelectedProduct.IngredientPricelistId;
            SelectedProduct.PricelistOnTop.VisualValue = !selectedIngredientPricelistId.HasValue
                    ? null
                    : SelectedProduct.IngredientPricelist.DescriptionOrNoDescription;
        }

        public async Task SetVisualRoundedWeight(List<(CompositionRow row, double? value)> rowsToSet)
        {
            // Each (row, value) pair becomes one value argument that names the material by parent
            // formula, material typed id and concentrate flag. A null value is passed through
            // unchanged.
            var formulaSetMaterialValueArgs = rowsToSet.Select(x => new FormulaSetMaterialValueArg.ValueArg
            {
                FormulaMaterialArg = new FormulaMaterialArg(x.row.ParentFormulaTypedId, x.row.MaterialTypedId, x.row.MaterialConstraint.IsConcentrate),
                NewValue = x.value
            }).ToList();
            // Writes `VisualRoundedWeight`, using the evaluation and financial auto-run settings
            // from the fields. Own-weight correction is on, and all previous-solution handling is
            // off.
            var arg = new FormulaSetMaterialValueArg("VisualRoundedWeight", formulaSetMaterialValueArgs, _automaticRunEvaluationEquation, _automaticRunFinancialEquation, correctOwnWeight: true, shouldUpdatePreviousSolution: false, alwaysSetPreviousSolution: false, alwaysSavePreviousSolution: false, disableCalculateAnalysisAndPrices: false);

            // Like `SetParameterValue`, this is dispatched through the recipe entity to the
            // selected product. The price update then gets all of the entity's products as its
            // pass-through object.
            await ExecuteSharedFunction<RecipeBase>(SharedFunction.RecipeProductExecuteFunction, SharedState.Entity, new RecipeProductExecuteFunctionArg(SelectedProduct.DomainKey, SharedFunction.FormulaSetMaterialValue.Name, arg));
            // After running the equations, the cost are changed => update the prices.
            await ExecuteSharedFunction<Product>(SharedFunction.ProductUpdatePrices, SelectedProduct, new FunctionArgument().WithPassThroughObject(SharedState.Entity.Products));

            // Called only after both shared functions have completed, so it sees the updated
            // weights and prices.
            HandleRoundedWeightChanged();
        }
    }
}

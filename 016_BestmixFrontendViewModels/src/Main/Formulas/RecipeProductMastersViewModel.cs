/*
 * Shows the product masters linked to a recipe in an orderable grid, and shows the products linked
 * to the selected one in a child view model. OnInitialized builds the child view model, the grid
 * context and the move buttons, and it records the active product master id. OnActivated and
 * entity refreshes reload the rows from the server. Activation also renumbers the rows and
 * restores the last selection. Selection changes pass through SelectedProductChanged into the
 * child view model. The active-product checkbox and reordering change Entity or row sequences
 * locally, and SaveProductMastersSequence and UpdateActiveProductPMForAllVersionsIfNeeded send
 * those changes to the server when called.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.FunctionArguments.ProductMasters;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Input;
using ApiFunctions = Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class RecipeProductMastersViewModel : FormulaEditViewModelPartBase<Recipe>
    {
        /// <summary>
        /// Used only when the active-product checkbox changes, to recalculate references and
        /// constraints for the newly chosen product master.
        /// </summary>
        private readonly RecipeSwingHelper _recipeSwingHelper;
        private readonly FormulaOpenedFrom _formulaOpenedFrom;
        /// <summary>
        /// False when the recipe was opened as a multiblend main or sub recipe; it gates only the
        /// move up and move down commands.
        /// </summary>
        private readonly bool _isEnabled;

        /// <summary>
        /// Active product master id as of initialization or the last
        /// UpdateActiveProductPMForAllVersionsIfNeeded call, compared with Entity to detect a
        /// change.
        /// </summary>
        private int? _originalActiveProductPmId;

        public RecipeProductMastersViewModel(RecipeSwingHelper recipeSwingHelper, FormulaOpenedFrom formulaOpenedFrom)
        {
            _recipeSwingHelper = recipeSwingHelper;
            _formulaOpenedFrom = formulaOpenedFrom;
            _isEnabled = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ProductMasters;

        /// <summary>
        /// Title for the detail area, set from the selected product master's display value, or
        /// NullToken when nothing is selected.
        /// </summary>
        private NorrorelTranslateToken _ProductMasterDetailToken;
        public NorrorelTranslateToken ProductMasterDetailToken
        {
            get => _ProductMasterDetailToken;
            private set
            {
                if (Equals(_ProductMasterDetailToken, value)) return;
                _ProductMasterDetailToken = value;
                OnPropertyChanged(nameof(ProductMasterDetailToken));
            }
        }

        /// <summary>
        /// Stored user setting for the splitter between the product master grid and the linked
        /// products grid, loaded once in OnInitialized.
        /// </summary>
        private IControlUserSetting _LayoutControlUserSetting;
        public IControlUserSetting LayoutControlUserSetting
        {
            get => _LayoutControlUserSetting;
            private set
            {
                if (Equals(_LayoutControlUserSetting, value)) return;
                _LayoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        private FormulaProductMasterProductsViewModel<Recipe> _FormulaProductMasterProductsViewModel;
        public FormulaProductMasterProductsViewModel<Recipe> FormulaProductMasterProductsViewModel
        {
            get => _FormulaProductMasterProductsViewModel;
            set
            {
                if (Equals(_FormulaProductMasterProductsViewModel, value)) return;
                _FormulaProductMasterProductsViewModel = value;
                OnPropertyChanged(nameof(FormulaProductMasterProductsViewModel));
            }
        }

        /// <summary>
        /// Null if the parent is not a recipe FormulaEditViewModel; OnInitialized and the grid
        /// setup dereference it without a check, so this part requires such a parent.
        /// </summary>
        public FormulaEditViewModel<Recipe> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<Recipe>;

        /// <summary>
        /// Same collection instance for the view model's lifetime once created, because
        /// GetAllProductMasters clears and refills it rather than replacing it; the grid reads it
        /// through DynamicItems.
        /// </summary>
        private NorrorelObservableCollection<ProductMasterRow> _ProductMasters;
        public NorrorelObservableCollection<ProductMasterRow> ProductMasters
        {
            get => _ProductMasters;
            set
            {
                if (Equals(_ProductMasters, value)) return;
                _ProductMasters = value;
                OnPropertyChanged(nameof(ProductMasters));
            }
        }

        private NorrorelGridContext<ProductMasterRow> _ProductMastersGridContext;
        public NorrorelGridContext<ProductMasterRow> ProductMastersGridContext
        {
            get => _ProductMastersGridContext;
            set
            {
                if (Equals(_ProductMastersGridContext, value)) return;
                _ProductMastersGridContext = value;
                OnPropertyChanged(nameof(ProductMastersGridContext));
            }
        }

        private NorrorelMenuItemCollection _ProductMastersButtons;
        public NorrorelMenuItemCollection ProductMastersButtons
        {
            get => _ProductMastersButtons;
            private set
            {
                if (Equals(_ProductMastersButtons, value)) return;
                _ProductMastersButtons = value;
                OnPropertyChanged(nameof(ProductMastersButtons));
            }
        }

        /// <summary>
        /// Order matters: the child view model must exist before the grid context is built, because
        /// selection handling uses its ProductsGridContext.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormulaProductMasterProductsViewModel = new FormulaProductMasterProductsViewModel<Recipe>(this, FormulaEditViewModel.TabManager,
                                                                                                      UserSettingKey.Recipe_ProductMaster_Products_Grid,
                                                                                                      IsViewMode,
                                                                                                      true);

            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_ProductMaster_Products_GridSplitter);

            await CreateAndSetProductMastersGridContext();

            CreateAndSetProductMastersButtons();

            // Snapshot taken after setup so a later active-product change can be detected by
            // comparing against Entity.
            _originalActiveProductPmId = Entity.ActiveProductProductMasterId;
        }


        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            // Refreshes that arrive before initialization are ignored, because the grid context
            // and the collection do not exist yet.
            if (IsInitialized)
            {
                await GetAllProductMasters();
            }
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (IsInitialized)
            {
                //Save items if selection changed
                FormulaProductMasterProductsViewModel.ProductsGridContext?.SaveUserSettings?.Invoke();

                // Rows are rebuilt from the server on every activation, then renumbered by their
                // loaded order so sequences are contiguous before any move or drag.
                await GetAllProductMasters();
                ApplyNewSequencers();

                //ProductMaster ist üblicherweise nicht über sequencer sortiert, wir haben nur den Fall dass die Recipe aus einer Jobsheetpositionslink gestartet wird
                //daher zeigt die letzte Ausgewählte nicht an erster Stelle
                var itemToSelect = ProductMastersGridContext.VisibleItems().OfType<ProductMasterRow>()
                                                            .FirstOrDefault(x => x.ListProductMaster?.Id == _selectedProductMaster?.ListProductMaster?.Id);

                // The match is by product master id, because the reload created new row objects.
                // If the previous row is no longer visible, selection falls back to the first
                // visible row.
                if (itemToSelect is not null)
                {
                    // CurrentItem and SelectedItem are both set so the grid focus and the
                    // selection point at the same row before the linked products are loaded.
                    ProductMastersGridContext.CurrentItem = itemToSelect;
                    ProductMastersGridContext.SelectedItem = itemToSelect;

                    await SelectedProductChanged(itemToSelect);
                }
                else
                {
                    await SelectFirstItem();
                }
            }
        }

        /// <summary>
        /// On an empty grid firstRow is null, and SelectedProductChanged then clears the linked
        /// products and the detail title.
        /// </summary>
        private async Task SelectFirstItem()
        {
            var firstRow = ProductMastersGridContext.VisibleItems().OfType<ProductMasterRow>().FirstOrDefault();
            ProductMastersGridContext.CurrentItem = firstRow;
            ProductMastersGridContext.SelectedItem = firstRow;

            await SelectedProductChanged(firstRow);
        }

        /// <summary>
        /// Builds the grid synchronously and returns a completed task. Columns, editability and
        /// menus depend on the UseProducts feature and on whether the recipe came from a
        /// multiblend.
        /// </summary>
        private Task CreateAndSetProductMastersGridContext()
        {
            var ctx = new NorrorelGridContext<ProductMasterRow>();

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ListProductMaster.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ListProductMaster.DescriptionText);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ListProductMaster.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.ListProductMaster.Site.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.ListProductMaster.Customer.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixDomainType.Configuration.TranslateToken, x => x.ListProductMaster.ProductMasterConfigurationMain.DescriptionOrNoDescription);

            // The active-product column and its information header button exist only with the
            // UseProducts feature. The column is editable only outside multiblend recipes, and
            // each edit runs ChangeIsActiveProductProductMaster.
            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                var headerButtons = new NorrorelMenuItemCollection
                {
                    new NorrorelMenuButton(NorrorelTranslateToken.Empty,
                                        NorrorelImage.Information,
                                        FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_ActiveProductProductMaster), BestmixToken.Field_ActiveProductProductMasterAndSwingInfo, this),
                                        () => true)
                };

                ctx.AddFieldCheckBox(BestmixToken.Field_ActiveProduct, x => x.IsActiveProductProductMaster, true, ChangeIsActiveProductProductMaster)
                   .WithHeaderButtons(headerButtons)
                   .WithIsEditable(FormulaEditViewModel.FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe));
            }

            ctx.AddFieldDate(NorrorelTranslateToken.Field_ModifiedOn, x => x.ListProductMaster.ModifiedOnLocalTime).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ListProductMaster.ModifiedBy).WithIsVisible(false);
            ctx.AddFieldDate(NorrorelTranslateToken.Field_CreatedOn, x => x.ListProductMaster.CreatedOnLocalTime).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.ListProductMaster.CreatedBy).WithIsVisible(false);

            // Editing product masters from the context menu (Enter) or by double click is offered
            // only outside multiblend recipes. The menu item is shown with read access, but the
            // command is enabled only with update permission on the selected row.
            if (FormulaEditViewModel.FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
            {
                ctx.ContextMenuItems = [
                    new NorrorelMenuButton(BestmixToken.Button_EditProductMaster,
                                        NorrorelImage.Edit,
                                        CommandBuilder.CreateAsync(async () => await EditProductMaster(ctx.SelectedItem),
                                            () => CanEditProductMaster(ctx.SelectedItem),
                                            Key.Enter), () => HasAccessRead)
                ];
                ctx.RowDoubleClicked += ProductMasterRowDoubleClicked;
            }

            // A lambda rather than a fixed list, so the grid always reads the current
            // ProductMasters reference.
            ctx.DynamicItems = () => ProductMasters;

            var canCreateProductMasters = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.ProductMaster, EntityPermission.Create);
            // The empty-state display takes the user's create permission for product masters into
            // account.
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(canCreateProductMasters));

            ctx.DragDropMode = NorrorelGridDragDropMode.Rows;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ImmediateUpdateRowPosition = true;
            // Clears the sequencer when a drag starts, so the grid does not re-sort rows while
            // they are moved by hand.
            ctx.ItemsStartDrag = () =>
            {
                ProductMastersGridContext.Sequencer = null;
                return Task.CompletedTask;
            };

            // A drop is accepted only if it came from this grid; the flag itself is returned as
            // the decision.
            ctx.ItemsDropping = (_, _, _, _, isSelfOriginated) => Task.FromResult(isSelfOriginated);
            // After a drop, rows are renumbered from their new visual order and a fresh sequencer
            // is installed, replacing the one removed at drag start.
            ctx.ItemsAfterDropped = (_, _, _, _) =>
            {
                ApplyNewSequencers();
                return Task.FromResult(true);
            };

            // Every grid selection change loads the linked products of the newly selected row.
            ctx.SelectedItemChanged = SelectedProductChanged;

            ProductMastersGridContext = ctx;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Both move commands require _isEnabled and an adjacent selection; the handlers check
        /// adjacency again.
        /// </summary>
        private void CreateAndSetProductMastersButtons()
        {
            var buttons = new NorrorelMenuItemCollection();
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_MoveUp,
                                            BestmixImage.Up,
                                            CommandBuilder.Create(MoveLibraryUp, () => _isEnabled && MoveItemsHelper.IsAdjacent(ProductMastersGridContext?.SelectedItems)),
                                            () => true));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_MoveDown,
                                            BestmixImage.Down,
                                            CommandBuilder.Create(MoveLibraryDown, () => _isEnabled && MoveItemsHelper.IsAdjacent(ProductMastersGridContext?.SelectedItems)),
                                            () => true));
            ProductMastersButtons = buttons;
        }

        /// <summary>
        /// Handles an edit of the active-product checkbox. At most one row stays active: checking
        /// row B (id 7) while row A (id 5) is active passes 7 on and unchecks A, and unchecking B
        /// passes null.
        /// </summary>
        private async Task ChangeIsActiveProductProductMaster(RowCellValue arg)
        {
            // Edits that do not come from a product master row are ignored.
            if (arg.CurrentRow is not ProductMasterRow row)
                return;

            var isActive = (bool)arg.CellValue;
            int? activeProductProductMasterId = isActive ? row.ListProductMaster.Id : null;

            //Andere Eintragen auf false setzen
            ProductMasters.Where(x => x.IsActiveProductProductMaster && x != row)
                          .ForEach(x => x.IsActiveProductProductMaster = false);

            // The parent handles the change of Entity's active product master first, then the
            // swing helper recalculates with the same id; the order is kept as written.
            await FormulaEditViewModel.HandleActiveProductMasterChanged(Entity, activeProductProductMasterId);
            _recipeSwingHelper.RecalculateReferencesAndConstraints(activeProductProductMasterId, Entity);
        }

        /// <summary>
        /// Reloads the rows for this recipe only, passing its id as a one-element list plus a
        /// boolean argument.
        /// </summary>
        public async Task GetAllProductMasters()
        {
            var result = await ExecuteFunction(ApiFunctions.ApiFunction.GetListProductMastersByRecipeIds,
                                               new ProductMaster(),
                                               new FunctionArgument()
                                                   .WithIntList([Entity.Id])
                                                   .WithBool(true));

            var response = result.Result.Json.FromJson<GetListProductMastersByRecipeIdsResponse>();

            // Each row takes its sequence from the link entry keyed by the product master id, so
            // the response must contain a link with a non-null Sequence for every listed product
            // master.
            List<ProductMasterRow> productMasters = response.ListProductMasters
                                                            .Select(x => new ProductMasterRow(x, response.RecipeProductMasterLinks[x.Id].Sequence!.Value))
                                                            .ToList();

            // Marks the row matching Entity's current active product master, which can differ from
            // the server state after an unsaved checkbox change.
            var activeRow = Entity.ActiveProductProductMasterId is null
                                ? null
                                : productMasters.FirstOrDefault(x => x.ListProductMaster.Id == Entity.ActiveProductProductMasterId);

            if (activeRow != null)
                activeRow.IsActiveProductProductMaster = true;

            // The collection is created once and then refilled in sequence order; ProductMasters
            // itself is not replaced, so it raises no property change.
            ProductMasters ??= [];
            ProductMasters.Clear();
            ProductMasters.AddRange(productMasters.OrderBy(x => x.Sequence));
        }


        /// <summary>
        /// Sends the current Sequence of every row, keyed by product master id, for this recipe;
        /// nothing is sent when there are no rows.
        /// </summary>
        public async Task SaveProductMastersSequence()
        {
            if (ProductMasters != null && ProductMasters.Any())
            {
                List<ProductMasterSequenceData> data = ProductMasters.Select(x => new ProductMasterSequenceData
                                                                              {
                                                                                  ProductMasterId = x.ListProductMaster.Id,
                                                                                  Sequence = x.Sequence
                                                                              })
                                                                     .ToList();
                var arg = new SaveProductMastersSequenceByRecipeIdArg(Entity.Id, data);
                await ExecuteFunction(ApiFunctions.ApiFunction.SaveProductMastersSequenceByRecipeId, new ProductMaster(), arg);
            }
        }

        private async Task ProductMasterRowDoubleClicked(ProductMasterRow productMasterToEdit)
        {
            if (CanEditProductMaster(productMasterToEdit))
            {
                await EditProductMaster(productMasterToEdit);
            }
        }

        private bool CanEditProductMaster(ProductMasterRow productMasterToEdit)
        {
            // A null row is never editable; the permission check returns false instead of throwing
            // when update permission is missing.
            return productMasterToEdit != null && Permissions.HasDataPermission(productMasterToEdit.ListProductMaster, EntityPermission.Update, throwExceptionIfNoPermission: false);
        }

        private async Task EditProductMaster(ProductMasterRow productMasterToEdit)
        {
            // The busy indicator on the grid lasts through the dialog, the reload and the
            // reselection.
            using (new BusyIndicator(this, ProductMastersGridContext))
            {
                var viewModel = new RecipeProductMasterEditDialogViewModel(productMasterToEdit.ListProductMaster, IsViewMode);
                var shouldBeSaved = await DialogProvider.ShowWindow(viewModel);
                // Rows are reloaded whatever the dialog returned, so any change saved in the
                // dialog appears in the grid.
                await GetAllProductMasters();

                // select the item in the grid control (need to be done from here. Dont know why, but in the createandsetGridViewModel method it didnt work)
                var reselectedItem = ProductMasters.FirstOrDefault(x => x.ListProductMaster.Id == productMasterToEdit.ListProductMaster.Id);
                if (reselectedItem != null)
                    ProductMastersGridContext.SelectedItem = reselectedItem;
            }
        }

        /// <summary>
        /// Runs the all-versions update only when the active product master id differs from the
        /// snapshot, and then always moves the snapshot forward. For example, a snapshot of 5 and a
        /// current id of 7 trigger one call, after which the snapshot is 7 and repeated calls do
        /// nothing.
        /// </summary>
        public async Task UpdateActiveProductPMForAllVersionsIfNeeded()
        {
            // we only need to update the ActiveProductProductMaster for all versions, if it was changed actually
            var activeProductPMChangedAndNeedsUpdate = _originalActiveProductPmId != Entity.ActiveProductProductMasterId;
            if (activeProductPMChangedAndNeedsUpdate)
            {
                // The recipe must have a FormulaMasterGuid when a change is detected, because
                // .Value is read without a check.
                var formulaMasterGuid = Entity.FormulaMasterGuid.Value;
                var newProductmasterId = Entity.ActiveProductProductMasterId;
                var recipeId = Entity.Id;

                var formulaMasterGuidWithNewPmInfo = new FormulaMasterGuidWithNewPmInfo(formulaMasterGuid, newProductmasterId, recipeId);
                // The server call takes a list, and here it carries a single entry for this
                // recipe's formula master.
                await ExecuteFunction(ApiFunctions.ApiFunction.UpdateActiveProductProductMasterIdForAllVersions,
                                      new Recipe(),
                                      new FunctionArgument().WithJsonObject(new List<FormulaMasterGuidWithNewPmInfo> { formulaMasterGuidWithNewPmInfo }));
            }
            _originalActiveProductPmId = Entity.ActiveProductProductMasterId;
        }

        /// <summary>
        /// Last selected row, kept across activations so OnActivated can select it again. It is not
        /// reset when the selection becomes null, so the next activation still looks for it.
        /// </summary>
        private ProductMasterRow _selectedProductMaster;
        /// <summary>
        /// With a row and an entity present, loads that product master's linked products into the
        /// child grid and sets the detail title. Otherwise it clears the child's linked products,
        /// resets the title and refreshes the child grid.
        /// </summary>
        private async Task SelectedProductChanged(ProductMasterRow arg)
        {
            if (Entity is not null && arg is not null)
            {
                // Marks the child products grid busy while the server calls run; it is disposed at
                // the end of this branch.
                using var _ = new BusyIndicator(this, FormulaProductMasterProductsViewModel.ProductsGridContext);

                _selectedProductMaster = arg;

                var resultProducts = await ExecuteFunction(ApiFunctions.ApiFunction.GetProductsLinkedToMaster,
                                                           new Product(),
                                                           new FunctionArgument().WithInt(_selectedProductMaster.ListProductMaster.Id));
                var listProducts = resultProducts.Result.Json.FromJson<List<ListProduct>>();

                // The child view model loads the products itself, keyed by both the product master
                // id and this recipe's id.
                await FormulaProductMasterProductsViewModel.GetAndSetLinkedProducts(_selectedProductMaster.ListProductMaster.Id, Entity.Id);
                // Falls back to NullToken when the display value yields no token.
                ProductMasterDetailToken = _selectedProductMaster.ListProductMaster.DisplayValue.AsToken() ?? NorrorelTranslateToken.NullToken;
            }
            else
            {
                FormulaProductMasterProductsViewModel.LinkedProducts?.Clear();
                ProductMasterDetailToken = NorrorelTranslateToken.NullToken;
                FormulaProductMasterProductsViewModel.ProductsGridContext?.RefreshData();
            }
        }

        /// <summary>
        /// Moves an adjacent block of selected rows up one place by moving the row just above the
        /// block to just below it. For example, with rows 3 and 4 selected, the row at sequence 2
        /// is resequenced to 2 + 2 = 4.
        /// </summary>
        private void MoveLibraryUp()
        {
            var objectsToBeMoved = ProductMastersGridContext?.SelectedItems;
            if (objectsToBeMoved is null || !MoveItemsHelper.IsAdjacent(objectsToBeMoved))
                return;

            var swapSequence = objectsToBeMoved.Min(r => r.Sequence) - 1;
            // A block that already starts at sequence 0 cannot move up.
            if (swapSequence < 0)
                return;

            // First throws if no row has the target sequence, so sequences must be contiguous, as
            // ApplyNewSequencers leaves them.
            var targetRow = ProductMasters.First(row => row.Sequence == swapSequence);
            ProductMasters.ResequenceItem(targetRow, swapSequence + objectsToBeMoved.Count);
            // Clears any user column sort so the grid shows the new sequence order.
            ProductMastersGridContext.ClearUserSorting();
        }

        /// <summary>
        /// Mirror of MoveLibraryUp: the row just below the block is moved to just above it. For
        /// example, with rows 1 and 2 selected out of 0 to 4, the row at sequence 3 is resequenced
        /// to 3 - 2 = 1.
        /// </summary>
        private void MoveLibraryDown()
        {
            var objectsToBeMoved = ProductMastersGridContext?.SelectedItems;
            if (objectsToBeMoved is null || !MoveItemsHelper.IsAdjacent(objectsToBeMoved))
                return;

            var swapSequence = objectsToBeMoved.Max(r => r.Sequence) + 1;
            // Treats the last row of the collection as the highest sequence, so the collection
            // must be in sequence order; a block already at the bottom does not move.
            if (ProductMasters.Last().Sequence < swapSequence)
                return;

            var targetRow = ProductMasters.First(row => row.Sequence == swapSequence);
            ProductMasters.ResequenceItem(targetRow, swapSequence - objectsToBeMoved.Count);
            ProductMastersGridContext.ClearUserSorting();
        }

        /// <summary>
        /// Renumbers every row from its current position and installs a matching sequencer. The
        /// forced flag makes the grid fall back to this order whenever the user clears column
        /// sorting.
        /// </summary>
        private void ApplyNewSequencers()
        {
            ProductMasters.ResequenceAllByOrder();
            ProductMastersGridContext.ForceSequencerOnSortingCleared = true;
            ProductMastersGridContext.Sequencer = ProductMasters.CreateSequencer();
        }
    }
}

/*
 * Shows the production orders of a production order project in a grid, with a plus button to add
 * orders and an actions menu to remove them. Rows come from the production orders controller.
 * Changes to use flags, combination constraints, additions and removals go either back to that
 * controller or through shared functions run by the view model helper. After additions and
 * removals the rows are rebuilt. When sync is on, the grid selection and the composition selection
 * in the shell are kept across each update. Combination constraints are cleared at once while the
 * view is active, or deferred until its next activation.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders
{
    public sealed class ProductionOrderProjectProductionOrdersOverviewViewModel : ViewModelBase,
        IProductionOrderProjectProductionOrdersOverviewViewModel
    {
        /// <summary>
        /// Builds and updates the overview rows and receives selection, use-flag and added/removed
        /// notifications.
        /// </summary>
        private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;
        /// <summary>
        /// Runs shared functions with the project's shared state and supplies the project template
        /// and user-setting keys.
        /// </summary>
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        /// <summary>
        /// True only while OnActivated runs, so IgnoreCombinationConstraints can act before
        /// IsActive reports the view as active.
        /// </summary>
        private bool _isActivating;
        private bool _refreshRows;
        /// <summary>
        /// Set when IgnoreCombinationConstraints is called while the view is inactive, so
        /// OnActivated replays the call later.
        /// </summary>
        private bool _updateApplyCombination;

        private bool _synced;
        /// <summary>
        /// Source and target of the composition selection that UpdateRows saves and restores while
        /// synced.
        /// </summary>
        private IProductionOrderShellViewModel ProductionOrderShell { get; }
        private NorrorelMenuItemCollection _productionOrdersButtons;

        public ProductionOrderProjectProductionOrdersOverviewViewModel(
            ProductionOrderProjectViewModelHelper viewModelHelper,
            IProductionOrderProjectProductionOrdersController productionOrdersController,
            IProductionOrderShellViewModel productionOrderShell,
            ITabManager tabManager)
        {
            // Only the helper and tab manager are null-checked here; the controller and shell are
            // stored as given.
            _viewModelHelper = viewModelHelper ?? throw new System.ArgumentNullException(nameof(viewModelHelper));
            _productionOrdersController = productionOrdersController;
            ProductionOrderShell = productionOrderShell;
            TabManager = tabManager ?? throw new System.ArgumentNullException(nameof(tabManager));
        }

        /// <summary>
        /// Controls whether UpdateRows refreshes rows and carries both selections across the
        /// refresh; changed only through SyncStateChanged.
        /// </summary>
        public bool Synced
        {
            get => _synced;
            private set
            {
                // Setting the same value raises no change notification.
                if (_synced == value)
                {
                    return;
                }

                _synced = value;
                OnPropertyChanged(nameof(Synced));
            }
        }

        public NorrorelMenuItemCollection ProductionOrdersButtons
        {
            get => _productionOrdersButtons;
            private set
            {
                if (Equals(_productionOrdersButtons, value))
                {
                    return;
                }

                _productionOrdersButtons = value;
                OnPropertyChanged(nameof(ProductionOrdersButtons));
            }
        }

        private NorrorelMenuButton _actionsButton;

        /// <summary>
        /// Holds no items of its own: SetActionsButtonItems points it at the grid's context menu,
        /// so the Remove action appears in both places.
        /// </summary>
        public NorrorelMenuButton ActionsButton
        {
            get => _actionsButton;
            private set
            {
                if (Equals(_actionsButton, value))
                {
                    return;
                }

                _actionsButton = value;
                OnPropertyChanged(nameof(ActionsButton));
            }
        }

        private INorrorelGridContext _productionOrdersContext;

        public INorrorelGridContext ProductionOrdersContext
        {
            get => _productionOrdersContext;
            private set
            {
                if (Equals(_productionOrdersContext, value))
                {
                    return;
                }

                _productionOrdersContext = value;
                OnPropertyChanged(nameof(ProductionOrdersContext));
            }
        }

        private ProductionOrderProjectProductionOrderRowCollection _productionOrderRows;

        /// <summary>
        /// The grid reads this property through its DynamicItems delegate, so assigning a new
        /// collection is enough to change what the grid shows.
        /// </summary>
        public ProductionOrderProjectProductionOrderRowCollection ProductionOrderRows
        {
            get => _productionOrderRows;
            private set
            {
                if (Equals(_productionOrderRows, value))
                {
                    return;
                }

                _productionOrderRows = value;
                OnPropertyChanged(nameof(ProductionOrderRows));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            await InitializeOverview();
        }

        /// <summary>
        /// _isActivating brackets the work so a deferred combination update runs even though the
        /// view may not yet count as active.
        /// </summary>
        public override async Task OnActivated()
        {
            _isActivating = true;
            await base.OnActivated();

            if (_refreshRows)
            {
                await RefreshRows();
                _refreshRows = false;
            }

            // _updateApplyCombination is cleared by IgnoreCombinationConstraints itself once it
            // runs.
            if (_updateApplyCombination)
            {
                await IgnoreCombinationConstraints();
            }

            _isActivating = false;
        }

        /// <summary>
        /// Hides the base member instead of overriding it, so it runs only when called through this
        /// type. Before initialization it does nothing, because OnInitialized builds everything
        /// anyway.
        /// </summary>
        public new async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeOverview();
            }
        }

        /// <summary>
        /// The order matters. The grid context must exist before the buttons, since
        /// SetActionsButtonItems copies its context menu items. It must also exist before
        /// RefreshRows, since UpdateRows reads and writes its SelectedItem. Each call replaces the
        /// context, the buttons and the rows.
        /// </summary>
        private async Task InitializeOverview()
        {
            ProductionOrdersContext = CreateProductionOrdersContext();
            CreateProductionOrdersButtons();
            await RefreshRows();
        }

        public async Task RefreshRows()
        {
            // Replaces the whole row collection; UpdateRows then runs the synced update and picks
            // a default selection.
            ProductionOrderRows = await _productionOrdersController.BuildProductionOrderOverviewRows();
            await UpdateRows();
        }

        public async Task UpdateRows()
        {
            // When not synced, the controller's update step is skipped and only the default
            // selection below applies.
            if (Synced)
            {
                // Both selections are captured before the update, because the update assigns a new
                // row collection and the old row instances are no longer in the grid.
                var selectedOverviewRow = ProductionOrdersContext.SelectedItem as ProductionOrderProjectProductionOrderRow;
                ProductionOrderCompositionSelectedRows selectedCompositionRows = null;

                if (Synced)
                {
                    selectedCompositionRows = ProductionOrderShell.GetSelectedRows();
                }

                ProductionOrderRows = await _productionOrdersController.UpdateProductionOrderOverviewRows(ProductionOrderRows);

                if (selectedOverviewRow != null)
                {
                    // Reselects by Id, not by reference. Example: if the row with Id 42 was
                    // selected and the updated collection still has Id 42, that new instance is
                    // selected. If Id 42 is gone, SelectedItem becomes null and the check below
                    // selects the first row.
                    ProductionOrdersContext.SelectedItem = ProductionOrderRows?.FirstOrDefault(row => row.Id == selectedOverviewRow.Id);

                    if (Synced)
                    {
                        // The composition selection is restored only when a grid row was selected
                        // before the update.
                        ProductionOrderShell.SetSelectedRows(selectedCompositionRows);
                    }
                }
            }

            // Falls back to the first row; with an empty or null collection the selection stays
            // null.
            if (ProductionOrdersContext.SelectedItem == null)
            {
                ProductionOrdersContext.SelectedItem = ProductionOrderRows?.FirstOrDefault();
            }
        }

        public async Task IgnoreCombinationConstraints()
        {
            // When the view is neither active nor activating, nothing is sent and the request is
            // remembered until OnActivated.
            if (IsActive || _isActivating)
            {
                // Deferred query: it is evaluated once by ForEach and again by Select below,
                // filtering on HasCombinationConstraints both times.
                var combinedProductionOrders = ProductionOrderRows
                    .Where(x => x.HasCombinationConstraints);
                combinedProductionOrders.ForEach(x=>x.ApplyCombination = false);

                // Sends the Ids of all constrained rows with false, so the shared state matches
                // the unchecked boxes.
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectUpdateApplyCombinationConstraint, new FunctionArgument()
                    .WithIntList(new List<int>(combinedProductionOrders.Select(x=>x.Id).ToList()))
                    .WithBool(false));

                _updateApplyCombination = false;
            }
            else
            {
                _updateApplyCombination = true;
            }
            

        }

        /// <summary>
        /// Only stores the flag; the new state takes effect on the next UpdateRows.
        /// </summary>
        public void SyncStateChanged(bool synced)
        {
            Synced = synced;
        }

        /// <summary>
        /// Handler for the plus flyout's EntitiesSelected event. It adds the chosen orders through
        /// the shared function, rebuilds the rows, then tells the controller the set of orders
        /// changed.
        /// </summary>
        private async void ProductionOrdersAdded(object sender, EntitiesSelectedEventArgs e)
        {
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectAddProductionOrders, new FunctionArgument()
                .WithIntList(e.Entities.Select(x => x.Id)));

            await RefreshRows();
            _productionOrdersController.OnProductionOrderAddedOrRemoved();
        
        }

        private void CreateProductionOrdersButtons()
        {
            // The menu button is created with no command and is always enabled; its items are
            // filled in next.
            ActionsButton = new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);
            SetActionsButtonItems();
            ProductionOrdersButtons = new NorrorelMenuItemCollection
            {
                CreatePlusButton(),
                ActionsButton
            };
        }

        /// <summary>
        /// Does nothing before ActionsButton exists. If the grid context is null, the items become
        /// null.
        /// </summary>
        private void SetActionsButtonItems()
        {
            if (ActionsButton != null)
            {
                ActionsButton.Items = ProductionOrdersContext?.ContextMenuItems;
            }
        }

        /// <summary>
        /// Each call creates a new flyout builder and subscribes ProductionOrdersAdded to it, so a
        /// rebuilt overview gets a fresh flyout.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var entityType = BestmixDomainType.ProductionOrder;

            // The label is the add phrase with the production order type name, lowered according
            // to the UI language.
            var textPhrase =
                BestmixToken.UILabel_Add.WithParams(entityType.TranslateToken.TokenTranslatedValue
                    .ToLowerWithUiLanguageCapitalization());

            var button1 = SelectModelsFromSearchableFlyoutViewModelBuilder
                .Create<ListProductionOrder>(GetListProductionOrders);
            button1.Filter = CreateSelectFilter();
            button1.EntitiesSelected += ProductionOrdersAdded;
           
            return NorrorelPlusButtonBuilder.Create(textPhrase, button1);
        }

        /// <summary>
        /// Loads all listed production orders, then keeps those whose subtype matches the project
        /// template and that are neither approved nor archived. They are sorted by site
        /// description, then by code.
        /// </summary>
        private async Task<IEnumerable<ListProductionOrder>> GetListProductionOrders()
        {
            IEnumerable<ListProductionOrder> availableProductionOrders =
                await ApiClient.GetListObjects<ListProductionOrder>();
            return availableProductionOrders
                .Where(x => x.DomainSubTypeName == _viewModelHelper.ProjectTemplate.DomainSubTypeName)
                .Where(x => !x.IsApproved && !x.IsArchived)
                .OrderBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code);
        }

        /// <summary>
        /// Combines two filters with AND: not archived and not approved. This is the same
        /// restriction GetListProductionOrders applies.
        /// </summary>
        private static NorrorelFilter<ListProductionOrder> CreateSelectFilter()
        {
            INorrorelFilter[] filters =
            {
                new NorrorelFilter<ListProductionOrder>(x => x.IsArchived, false),
                new NorrorelFilter<ListProductionOrder>(x => x.IsApproved, false),
            };
            return new NorrorelFilter<ListProductionOrder>(NorrorelBooleanOperator.And, filters);
        }
        
        private NorrorelGridContext<ProductionOrderProjectProductionOrderRow> CreateProductionOrdersContext()
        {
            var ctx = new NorrorelGridContext<ProductionOrderProjectProductionOrderRow>();
            
            // Editable Use checkbox; each change is passed to OnUseProductionOrderChanged.
            ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.Use, x=>x.Use, true, OnUseProductionOrderChanged);
            var optimizationStatusField = ctx.AddFieldText(BestmixToken.Field_OptimizationStatus, x => x.Status);
            // The text shows Status, while the decorator colours the cell from the row's
            // optimization status.
            optimizationStatusField.WithDecorator<ProductionOrderProjectProductionOrderRow>(ProductionOrderProjectProductionOrderStatusDecorator, x=>x.OptimizationStatus);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.Code, x => x.Code);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.Descr, x => x.Description);
            // Several columns start hidden, but the per-user grid settings assigned below may
            // change their visibility.
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductCode, x => x.ProductCode);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductSite, x => x.ProductSite);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductCustomer, x => x.ProductCustomer).WithIsVisible(false);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductDescription, x => x.ProductDescription);
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.IngoingQuantity, x => x.VisualIngoingQuantity, false, 2);
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.NetQuantity, x => x.VisualQuantity, false, 2);
            // Decimals for the price column come from the user's general setting, stored as JSON.
            // Example: a stored value of 4 gives four decimals; with no setting the column uses 2.
            var priceDecimalsSetting = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.Price, x => x.VisualPrice, false, priceDecimalsSetting == null ? 2 : priceDecimalsSetting.FromJson<int>());
            ctx.AddFieldDate(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductionDate, x => x.ProductionDateTime);
            ctx.AddFieldLabel(GridFieldKeys.ProductionOrderProjectProductionOrdersGridFieldKey.ProductionLine, x => x.ProductionLine);
            // Hidden by default; editable, but read-only on rows where IsApplyCombinationReadonly
            // is true. Edits go to OnApplyCombination.
            ctx.AddFieldCheckBox(BestmixToken.Field_ApplyCombination, x => x.ApplyCombination, true, OnApplyCombination).WithDynamicIsReadonly<ProductionOrderProjectProductionOrderRow>(x => x.IsApplyCombinationReadonly).WithIsVisible(false);
            ctx.AddFieldCheckBox(BestmixToken.Field_Archived, x => x.IsArchived);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence);
            ctx.AddFieldCheckBox(BestmixToken.Field_Approved, x => x.IsApproved);
            
            // Forwards each selection change to the controller.
            ctx.SelectedItemChanged += SelectedProductionOrderChanged;

            // The single context menu action removes the selected rows and is bound to the Delete
            // key; ActionsButton shares this collection.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(NorrorelDomainType.GetByType<ProductionOrder>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async delegate () { await Remove(ctx.SelectedItems); }, null, Key.Delete), () => true)
                {
                    AutomationTokenParams = new List<NorrorelTranslateToken>{ NorrorelDomainType.GetByType<ProductionOrder>().TranslateToken}
                }
            };
            // Evaluated by the grid on demand, so it always returns the current row collection.
            ctx.DynamicItems = () => ProductionOrderRows;
            ctx.HideEntitiesBlockedBySecurity = true;
            // The grid layout is stored under a key derived from the project template through the
            // helper.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_ProductionOrders_Grid));
            // Sorting is off, so rows keep the order the controller builds them in.
            ctx.AllowSorting = false;

            return ctx;
        }

        /// <summary>
        /// Colour comes from the status name at half opacity, so the cell text stays readable.
        /// </summary>
        private static NorrorelGridCellDecoration ProductionOrderProjectProductionOrderStatusDecorator(RowCellValue arg)
        {
            var currentRow = (ProductionOrderProjectProductionOrderRow)arg.CurrentRow;
            return new NorrorelGridCellDecoration()
            {
                BackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(currentRow.OptimizationStatusName),
                BackgroundOpacity = 0.5
            };
        }

        /// <summary>
        /// Sends the row Id and its new Use value to the controller; the cell change has already
        /// been written to the row.
        /// </summary>
        private Task OnUseProductionOrderChanged(RowCellValue arg)
        {
            var row = (ProductionOrderProjectProductionOrderRow)arg.CurrentRow;
            return _productionOrdersController.UpdateUseMainProductionOrder(row.Id, row.Use);
        }

        /// <summary>
        /// The cell value is unboxed as bool, so this handler fits only the Apply combination
        /// checkbox.
        /// </summary>
        private async Task OnApplyCombination(RowCellValue rowCell)
        {
            var row = (ProductionOrderProjectProductionOrderRow)rowCell.CurrentRow;
            var value = (bool)rowCell.CellValue;

            // Updates the constraint for this one row only, unlike IgnoreCombinationConstraints,
            // which sends every constrained row.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectUpdateApplyCombinationConstraint, new FunctionArgument()
                .WithIntList(new List<int>{row.Id})
                .WithBool(value));
        }

        /// <summary>
        /// The controller call is synchronous, so a completed task is returned.
        /// </summary>
        private Task SelectedProductionOrderChanged(ProductionOrderProjectProductionOrderRow row)
        {
            _productionOrdersController.OnSelectedProductionOrderChanged(row);
            return Task.CompletedTask;
        }

        private async Task Remove(NorrorelObservableCollection<ProductionOrderProjectProductionOrderRow> selectedItems)
        {
            // An empty selection does nothing and shows no dialog.
            if (selectedItems.Any())
            {
                // The dialog defaults to No, and a null result counts as No, so rows are removed
                // only after an explicit Yes.
                if (DialogProvider
                    .ShowMessageBox(this,
                        BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(NorrorelDomainType.GetByType<ProductionOrder>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                        BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(NorrorelDomainType.GetByType<ProductionOrder>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                        defaultButton: Norrorel.Framework.Frontend.Enums.MsgBoxResult.No).GetValueOrDefault())
                {
                    await _viewModelHelper.ExecuteFunctionPassingSharedState(
                        SharedFunction.ProductionOrderProjectRemoveProductionOrders,
                        new FunctionArgument()
                            .WithIntList(selectedItems.Select(x => x.Id).ToList()));
                    // Same sequence as ProductionOrdersAdded: update the shared state, rebuild the
                    // rows, then notify the controller.
                    await RefreshRows();
                    _productionOrdersController.OnProductionOrderAddedOrRemoved();
                }
            }
        }
    }
}

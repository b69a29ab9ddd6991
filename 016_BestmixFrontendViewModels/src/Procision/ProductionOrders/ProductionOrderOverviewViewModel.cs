/*
 * Shows production orders of the current folder in an overview grid and lets the user create,
 * edit, approve, archive, report on and batch-process them. Order lists come from the injected
 * CustomProductionOrdersCache, and the archive filter name in _poArchiveFilterName decides both
 * which list GetEntities fetches and which grid filter CreateOverviewFilter builds. Initialization
 * must set that name before the base initialization loads entities, and must build the filter
 * dropdown afterwards, because the dropdown reads the same name. Ribbon buttons appear only when
 * their permissions allow, and each opens a dialog over the current selection. Editing an order
 * that has no product yet first assigns a product version on the server; entity notifications
 * trigger recalculation of visual quantities.
 */
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

[UseViewFromAttribute(typeof(ProductionOrderOverviewViewModel))]
public class ProductionOrderOverviewViewModel : HasTemplateOverviewViewModel<ListProductionOrder, ProductionOrder, ListProductionOrderTemplate>
{
    #region fields

    /// <summary>
    /// Shared with every edit view model created here through
    /// CustomProductionOrdersVisibleItemsCache, so clearing it on a forced refetch affects them as
    /// well.
    /// </summary>
    private readonly CustomProductionOrdersCache _customProductionOrdersCache;
    /// <summary>
    /// While true, the report command's can-execute returns false, so a second report wizard cannot
    /// be started from the shortcut or the button.
    /// </summary>
    private bool _hasReportWizardOpen;
    /// <summary>
    /// Holds the name of the selected archive filter option; GetEntities, CreateOverviewFilter,
    /// CustomOverviewFiltersActive and the edit view model cache all read it.
    /// </summary>
    private string _poArchiveFilterName;
    /// <summary>
    /// Key under which the archive selection is stored in the dropdown context's
    /// SelectedFilterValues; set when the filter button is built.
    /// </summary>
    private NorrorelEnum _poArchiveFilterToken;
    private NorrorelMenuItemCollection _filterButtons;
    /// <summary>
    /// Kept so OnPOArchiveFilterEdited can rewrite the selected values of the dropdown that
    /// CreateProductionOrderFilterButton built.
    /// </summary>
    private NorrorelFilterDropdownContext _productionOrderOverviewFilterDropdownContext;

    #endregion

    #region properties

    /// <summary>
    /// Needs both the function permission and the licensed feature; if either is missing, no batch
    /// processing button is added.
    /// </summary>
    private bool HasAccessBatchProcessing =>
       Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_BatchProcessing, false) &&
       Permissions.HasFeature(BestmixFeature.BatchProcessing, false);

    private bool HasFunctionApprove =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Approve_Overview, false);

    private bool HasFunctionUnapprove =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_Unapprove_Overview, false);

    private bool HasFunctionItemReport =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ItemReport, false);

    public bool HasFunctionArchive =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ArchiveOverview, false);

    public bool HasFunctionUnarchive =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_UnarchiveOverview, false);

    public override bool CanCopy => false;

    public override bool IsViewModeButtonVisible => true;

    /// <summary>
    /// The property pattern fails when nothing is selected, when the selection is another type, or
    /// when the template is null, so all of those give false.
    /// </summary>
    public override bool HasAccessReadOnTemplate =>
        SelectedItem is ListProductionOrder { ProductionOrderTemplate.HasReadPermission: true };

    protected override bool HasCustomerSpecificEntities => false;

    public NorrorelMenuItemCollection FilterButtons
    {
        get => _filterButtons;
        private set
        {
            // Skips assigning the same collection again so no redundant change notification
            // reaches the view.
            if (Equals(_filterButtons, value))
                return;
            _filterButtons = value;
            OnPropertyChanged(nameof(FilterButtons));
        }
    }

    protected override NorrorelImage EntityImage => BestmixImage.ProductionOrder;

    #endregion

    #region construction

    /// <summary>
    /// Uses the production order message tokens for the "no templates" box and the create dialog
    /// title.
    /// </summary>
    public ProductionOrderOverviewViewModel(CustomProductionOrdersCache customProductionOrdersCache) : base(
        BestmixToken.MsgBox_NoExistingProductionOrderTemplates, BestmixToken.MsgBox_CreateNewProductionOrderTitle)
    {
        _customProductionOrdersCache = customProductionOrdersCache;
    }

    /// <summary>
    /// Lets a caller supply its own message tokens while still sharing the same order cache.
    /// </summary>
    public ProductionOrderOverviewViewModel(NorrorelTranslateToken noExistingEntityTemplatesToken,
        NorrorelTranslateToken createNewEntityTitleToken,
        CustomProductionOrdersCache customProductionOrdersCache) : base(noExistingEntityTemplatesToken,
        createNewEntityTitleToken)
    {
        _customProductionOrdersCache = customProductionOrdersCache;
    }

    #endregion

    #region methods

    /// <summary>
    /// Delegates creation to the generic helper, which uses ProductionOrderCreateDialogViewModel as
    /// its create dialog.
    /// </summary>
    protected override async Task<ProductionOrder> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        return await new HasTemplateOverviewViewModelHelper<
            ListProductionOrder,
            ProductionOrder,
            ListProductionOrderTemplate,
            ProductionOrderCreateDialogViewModel>(this).CreateNewEntity(subtype);
    }

    /// <summary>
    /// Keeps only templates whose TemplateId security property grants Create on the production
    /// order domain type.
    /// </summary>
    protected override List<ListProductionOrderTemplate> FilterTemplatesOnCreatePermission(List<ListProductionOrderTemplate> templates, bool isCustomerSpecific = false)
    {
        return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.ProductionOrder,
            nameof(ListProductionOrder.TemplateId), EntityPermission.Create);
    }

    public override async Task OnInitialized()
    {
        // Loads unarchived orders without caching linked entities; the list is used only to
        // collect product and production line ids for prefetching.
        var entities = await GetUnarchivedProductionOrdersForCurrentFolder(false);

        //ListDomainObject builder uses item from the list object cache to build domain object.
        //When that happens async call to get item from that list object is also started.
        //When we call it here we are actually priming the cache and kick starting the concurrent calls.
        //This greatly reduces time needed for editing multiple items in overview.
        var prefetchTask1 = Task.Run(() =>
        {
            // Product ids may repeat; the cache Get receives them as they are and its result is
            // discarded because only the cache warm-up matters.
            var prefetchIds = entities.Select(x => x.ProductId);
            _ = ApiClient.ListObjectCache.Get<ListProduct>(prefetchIds);
        });

        var prefetchTask2 = Task.Run(() =>
        {
            // Orders without a production line are skipped so the null-forgiving Value access
            // never sees a null.
            var prefetchIds = entities.Where(x => x.ProductionLineId.HasValue).Select(x => x.ProductionLineId!.Value);
            _ = ApiClient.ListObjectCache.Get<ListProductionLine>(prefetchIds);
        });

        // Both prefetch tasks finish before the base initialization builds the grid, which is
        // where the warmed cache pays off.
        await Task.WhenAll([prefetchTask1, prefetchTask2]);

        // Must come before base.OnInitialized: GetEntities runs during initialization, and with a
        // null name its switch would match no case and return null.
        _poArchiveFilterName = BestmixArchiveFilter.Active.Name;
        await base.OnInitialized();
        // Built after the base initialization because the dropdown preselects the current
        // _poArchiveFilterName.
        FilterButtons = CreateFilterButtons();
    }

    public override async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
    {
        // Entities are replaced first so that the filter update below makes the grid read the new
        // list.
        await RefreshEntities(forceRefetch);

        //Refresh grid since rows can be added/removed
        //This is done so that grid calls GetEntities again
        UpdateFilter(CreateOverviewFilter());
    }

    //Called on initialize and every time overview filters change
    protected override async Task<IList<ListProductionOrder>?> GetEntities(bool forceRefetch)
    {
        IList<ListProductionOrder>? freshdata = null;

        // Clearing the custom cache makes the next folder query reload from the server instead of
        // returning cached lists.
        if (forceRefetch)
        {
            _customProductionOrdersCache.Clear();
        }

        // Only the names "Active" and "All" load data; any other name leaves freshdata null, and
        // that null is returned as is.
        switch (_poArchiveFilterName)
        {
            case "Active":
                //Don't show archived production orders
                freshdata = await GetUnarchivedProductionOrdersForCurrentFolder();
                break;
            case "All":
                freshdata = await GetAllProductionOrdersForCurrentFolder();
                break;
        }

        return freshdata;
    }

    private async Task RefreshEntities(bool forceRefetch = false)
    {
        // The busy indicator is disposed when the method returns, so the grid stays busy only
        // while the entities are fetched and applied.
        using var busy = new BusyIndicator(this, GridContextCanBeBusy);
        UpdateEntities(await GetEntities(forceRefetch));
    }

    protected override bool CustomOverviewFiltersActive()
    {
        // Reports a custom filter as active whenever the archive option is not All, for example
        // when only active orders are shown.
        return _poArchiveFilterName != BestmixArchiveFilter.All.Name;
    }

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        //Get default standard buttons and menu groups
        var buttons = await base.CreateGroupedButtons();

        //Function buttons
        if (HasAccessBatchProcessing)
        {
            // Group 30 with order 100; the command is synchronous and always enabled once the
            // permission and feature checks pass.
            buttons.AddToSpecificGroup(30,
                new NorrorelMenuButton(
                BestmixToken.Ribbon_Page_BatchProcessing,
            BestmixImage.BatchProcessing,
                    CommandBuilder.Create(BatchProcessing),
                    () => true,
                    100
                ));
        }

        if (HasFunctionItemReport)
        {
            buttons.AddToSpecificGroup(40,
                new NorrorelMenuButton(
                BestmixToken.UILabel_ItemReport,
                BestmixImage.Report,
                    CommandBuilder.CreateAsync(ShowReportWizard, () => !_hasReportWizardOpen, Key.R, ModifierKeys.Control),
                    () => true,
                    110
                ));
        }

        // Group 50 is created here before the approve, unapprove, archive and unarchive buttons
        // below are added to it, ordered 165, 167, 170 and 171.
        buttons.Add(new NorrorelMenuItemCollection(50)); //MENU GROUP - PROD ORDERS

        if (HasFunctionApprove)
        {
            buttons.AddToSpecificGroup(50,
                new NorrorelMenuButton(
                BestmixToken.UILabel_Approve,
                BestmixImage.Approve,
                    CommandBuilder.CreateAsync(ApprovePO),
                    () => true,
                    165
                ));
        }

        if (HasFunctionUnapprove)
        {
            buttons.AddToSpecificGroup(50,
                new NorrorelMenuButton(
                BestmixToken.UILabel_Unapprove,
                BestmixImage.Unapprove,
                    CommandBuilder.CreateAsync(UnapprovePO),
                    () => true,
                    167
                ));
        }

        if (HasFunctionArchive)
        {
            buttons.AddToSpecificGroup(50,
                new NorrorelMenuButton(
                BestmixToken.UILabel_ArchivePOs,
                BestmixImage.Archive,
                    CommandBuilder.CreateAsync(ArchivePO),
                    () => true,
                    170
                ));
        }

        if (HasFunctionUnarchive)
        {
            buttons.AddToSpecificGroup(50,
                new NorrorelMenuButton(
                BestmixToken.UILabel_UnarchivePOs,
                BestmixImage.Unarchive,
                    CommandBuilder.CreateAsync(UnarchivePO),
                    () => true,
                    171
                ));
        }

        return buttons;
    }

    private async Task ShowReportWizard()
    {
        // Reset at the end of the method, which re-enables the report command once the wizard
        // returns.
        _hasReportWizardOpen = true;

        //Selected ids must be captured before the report wizard is opened
        var selectedIds = GetSelectedIds(true);

        //Capture filtered entities and ids before the values are reset when grid commit action has ended.
        var filteredEntities = await GetEntities(false);

        // Restricts the report to the ids currently loaded, compared as strings; for example, ids
        // 5 and 9 give a Contains filter on ["5", "9"].
        var idFilter = new NorrorelFilter<ListProductionOrder>
            (x => x.Id, NorrorelFilterOperator.Contains,
                filteredEntities.Select(x => x.Id.ToString()).ToList());

        var helper = new ReportWizardHelper<ProductionOrder, ListProductionOrder>(this, true, this);
        await helper.ShowProductionOrderReportWizard(null, null, null ,filteredEntities, idFilter, selectedIds);
        _hasReportWizardOpen = false;
    }

    private async Task ApprovePO()
    {
        // Rechecked here because the command itself is always enabled once the button exists.
        if (!HasFunctionApprove)
            return;

        // Only selected orders that are neither approved nor archived are passed; the true flag
        // puts the shared dialog in approve mode.
        var dialog = new ProductionOrderApprovalDialogViewModel(true, GetSelectedListObjects(true)
            .Where(x => !x.IsApproved && !x.IsArchived));

        await DialogProvider.ShowDialog(dialog, this);
    }

    private async Task UnapprovePO()
    {
        if (!HasFunctionUnapprove)
            return;

        // The mirror of ApprovePO: only approved, unarchived selected orders, with the dialog in
        // unapprove mode.
        var dialog = new ProductionOrderApprovalDialogViewModel(false, GetSelectedListObjects(true)
            .Where(x => x.IsApproved && !x.IsArchived));

        await DialogProvider.ShowDialog(dialog, this);
    }

    private void BatchProcessing()
    {
        // Keeps loaded entities that are selected with update permission and are neither approved
        // nor archived; the selection lookup runs again for each entity.
        var suitableEntities = Entities.Where(po =>
            GetSelectedItemsWithUpdatePermission(false).Select(static x => x.Id).Contains(po.Id) &&
            po is { IsApproved: false, IsArchived: false }
        );
        var viewModel =
            new SelectBatchProcessingViewModel<ListProductionOrder>(suitableEntities.Cast<IListObject>().ToList(), this);

        DialogProvider.ShowDialog(viewModel, this);
    }


    /// <summary>
    /// Matches the same conditions ArchivePO applies to the selection: unarchived, approved and
    /// updatable orders.
    /// </summary>
    private NorrorelFilter<ListProductionOrder> GetFilterForArchivePlusButton()
    {
        return new NorrorelFilter<ListProductionOrder>(
            x => x.IsArchived, false,
            x => x.IsApproved, true,
            x => x.HasUpdatePermission, true);
    }

    private Task ArchivePO()
    {
        // Passes selected orders that are approved, unarchived and updatable, with true for the
        // archive direction and the matching filter.
        var dialog = new ProductionOrderArchiveDialogViewModel(
            GetSelectedListObjects(true).Where(x => !x.IsArchived && x.IsApproved && x.HasUpdatePermission),
            BestmixToken.UILabel_ArchiveLots,
            true,
            GetFilterForArchivePlusButton()
        );

        return DialogProvider.ShowDialog(dialog, this);
    }

    private Task UnarchivePO()
    {
        // Only archived, updatable selected orders are offered for unarchiving, with false for the
        // direction and no extra filter.
        var dialog = new ProductionOrderArchiveDialogViewModel(
            GetSelectedListObjects(true).Where(x => x.IsArchived && x.HasUpdatePermission),
            BestmixToken.UILabel_UnarchiveLots,
            false
        );

        return DialogProvider.ShowDialog(dialog, this);
    }

    private NorrorelMenuItemCollection CreateFilterButtons()
    {
        var filterButton = CreateProductionOrderFilterButton();
        // Notifies the context once after setup so the dropdown reflects the preselected archive
        // option.
        filterButton.Filtercontext.FilterEdited();

        var col = new NorrorelMenuItemCollection();
        col.Add(filterButton);

        return col;
    }

    private NorrorelMenuFilterButton CreateProductionOrderFilterButton()
    {
        var context = new NorrorelFilterDropdownContext();

        // Offers every archive filter option, preselecting the one matching _poArchiveFilterName,
        // and routes changes to OnPOArchiveFilterEdited.
        context.AddEnumFilterCheckFieldsOr(
            BestmixArchiveFilter.GetAll(),
            BestmixArchiveFilter.GetByName(_poArchiveFilterName), BestmixToken.UILabel_ArchivePOs,
            OnPOArchiveFilterEdited);

        // All is registered as the default value of the archive field.
        context.DefaultFilterValues.Add(BestmixArchiveFilter.All);

        _poArchiveFilterToken = BestmixToken.UILabel_ArchivePOs;
        context.SelectedFilterValues.Add(_poArchiveFilterToken, []);
        // The selected values hold exactly one name, the current archive option.
        context.SelectedFilterValues[_poArchiveFilterToken].Add(_poArchiveFilterName);

        _productionOrderOverviewFilterDropdownContext = context;

        return new NorrorelMenuFilterButton(_productionOrderOverviewFilterDropdownContext);
    }

    private async Task OnPOArchiveFilterEdited(FilterArgs arg)
    {
        // The new name must be stored before refetching because GetEntities switches on it.
        _poArchiveFilterName = arg.FilterFieldName;
        await RefreshEntities();
        // Clearing before adding keeps a single selected archive option in the dropdown context.
        _productionOrderOverviewFilterDropdownContext.SelectedFilterValues[_poArchiveFilterToken].Clear();
        _productionOrderOverviewFilterDropdownContext.SelectedFilterValues[_poArchiveFilterToken].Add(_poArchiveFilterName);

        FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        // Applied after the refetch so the grid re-queries with both the new entities and the
        // matching IsArchived condition.
        UpdateFilter(CreateOverviewFilter());
    }

    private Task<IList<ListProductionOrder>> GetAllProductionOrdersForCurrentFolder(bool cacheLinkedEntities = true)
    {
        // Task.Run moves the cache query to the thread pool; linked entities are cached unless the
        // caller passes false.
        return Task.Run(() => _customProductionOrdersCache.GetAllProductionOrdersForFolder(CurrentFolderId, cacheLinkedEntities));
    }

    private Task<IList<ListProductionOrder>> GetUnarchivedProductionOrdersForCurrentFolder(bool cacheLinkedEntities = true)
    {
        return Task.Run(() => _customProductionOrdersCache.GetUnarchivedProductionOrdersForFolder(CurrentFolderId, cacheLinkedEntities));
    }

    protected override async Task CurrentFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> subFolderIds)
    {
        // False while no folder was set yet, so the first folder assignment causes no extra
        // refresh; computed before the base call so it compares against the folder shown until
        // now.
        var folderChanged = CurrentFolder?.Id is not null && folder.Id != CurrentFolder.Id;

        await base.CurrentFolderChanged(token, folder, subFolderIds);

        if (folderChanged)
        {
            await RefreshEntities();
        }
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        // The base overview filter is wrapped in an And filter so the archive condition narrows it
        // further.
        var filter = new NorrorelFilter<ListProductionOrder>(NorrorelBooleanOperator.And, base.CreateOverviewFilter());

        //Archived filter
        if (_poArchiveFilterName == BestmixArchiveFilter.Active.Name)
        {
            // With Active selected an order must have IsArchived equal to false; with All no
            // archive condition is added and archived orders show too.
            filter.AddFilterField(NorrorelBooleanOperator.And, static x => x.IsArchived, NorrorelFilterOperator.Equal, false);
        }

        return filter;
    }

    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        await base.HandleAsync(key, cancellationToken);

        if (key == BestmixWorkingDatasetKey.UnitSystemId)
        {
            // A unit system change forces a refetch, which clears the custom order cache before
            // loading the list again.
            await RefreshData(true);
        }
    }

    public override async Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
    {
        if (Entities != null)
        {
            // Only Add and Save notifications for production orders count; their entity ids are
            // joined with the orders already loaded.
            var poNotifications = entityNotifications.Where(x =>
                    x.DomainObjectType == nameof(ProductionOrder) &&
                    x.Action is EntityAction.Add or EntityAction.Save)
                .Select(x => x.EntityId);

            var entities = Entities.Join(poNotifications, x => x.Id, y => y,
                (x, _) => x);

            // An order qualifies when a quantity is set but its visual counterpart is not, for
            // example Quantity 10 with VisualQuantity null.
            var entitiesWithEmptyQuantity = entities.Where(x =>
                (x.Quantity.HasValue && !x.VisualQuantity.HasValue) ||
                (x.IngoingQuantity.HasValue && !x.VisualIngoingQuantity.HasValue))
                .ToList();

            if (entitiesWithEmptyQuantity.Count > 0)
            {
                var ids = entitiesWithEmptyQuantity.Select(x => x.ProductId);
                // Primes the product cache for these orders before the parallel recalculations,
                // and the result is discarded.
                _ = ApiClient.ListObjectCache.Get<ListProduct>(ids);
                // Each qualifying order gets the shared visual quantity calculation in parallel,
                // and each call stops waiting when the token is cancelled.
                await Parallel.ForEachAsync(entitiesWithEmptyQuantity, cancellationToken,
                    async (entity, token) =>
                    {
                        await ExecuteSharedFunction(SharedFunction.ListProductionOrderCalculateVisualQuantities, entity)
                            .WaitAsync(token);
                    });
            }
        }

        // Runs after the visual quantities are filled in, whether or not any recalculation was
        // needed.
        await base.HandleAsync(entityNotifications, cancellationToken);
    }

    public override async Task EditEntity(ListProductionOrder listObject, string? entityPassword = null)
    {
        // A ProductId of 0 means no product version is assigned yet, so one must be chosen and
        // saved before the edit view opens.
        if (listObject.ProductId == 0)
        {
            var template = await ApiClient.Get<ProductionOrderTemplate>(listObject.TemplateId);

            // Manual assignment lets the user pick a product linked to the order's product master;
            // otherwise the application setting decides.
            if (template.AssignProductVersionManually)
            {
                var getProductIdsResult =
                    (await ExecuteFunction(ApiFunction.GetProductIdsLinkedToMaster, new Bestmix.Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithInt(listObject.ProductMasterId)))
                    .Result.Json.FromJson<GetProductIdsLinkedToMasterResult>();

                // With no product linked to the master there is nothing to choose, so a warning is
                // shown and no edit view opens.
                if (!getProductIdsResult.ProductIds.Any())
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoProductsForMaster,
                        BestmixToken.MsgBox_NoProductsForMasterTitle,
                        MsgBoxButton.OK,
                        MsgBoxImage.Exclamation);

                    return;
                }

                string? errorToken;
                // Repeats while verification returns an error token, so the user can pick another
                // product after each error message.
                do
                {
                    var dialog = new ProductionOrderAssignProductManuallyViewModel(getProductIdsResult.ProductIds, listObject.ProductMaster, 850, 250);

                    if (await DialogProvider.ShowDialog(dialog, this))
                    {
                        var selectedProductId = dialog.SelectedProductId!.Value;

                        // A non-null string is the name of a translate token describing why the
                        // chosen product cannot be used.
                        errorToken = (await ExecuteSharedFunction(SharedFunction.ProductionOrderVerifyProduct,
                                new ProductionOrder(), new FunctionArgument().WithInt(selectedProductId)))
                            .Result.String;

                        if (errorToken is not null)
                        {
                            DialogProvider.ShowMessageBox(this,
                                NorrorelTranslateToken.GetByName(errorToken),
                                BestmixDomainType.ProductionOrder.TranslateToken,
                                MsgBoxButton.OK,
                                MsgBoxImage.Error);
                        }
                        else
                        {
                            // Sets the chosen product version on the order and saves it, passing
                            // the template's flag for using the product composition as
                            // constraints.
                            var result = (await ExecuteFunction(
                                    ApiFunction.ProductionOrderSetProductVersionAndSaveProductionOrder, 
                                    new ProductionOrder(), 
                                    new ProductionOrderSetProductVersionAndSaveProductionOrderArg(listObject.Id, selectedProductId, template.UseProductCompositionAsConstraints)))
                                .Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();

                            if (result.HasError)
                            {
                                DialogProvider.ShowMessageBox(this, result.Error,
                                    BestmixDomainType.ProductionOrder.TranslateToken,
                                    MsgBoxButton.OK,
                                    MsgBoxImage.Exclamation);
                            }
                            // The edit view opens even when the constraint result has an error;
                            // that error is only shown as a warning first.
                            await base.EditEntity(listObject, entityPassword);
                        }
                    }
                    else
                    {
                        // Cancelling the dialog ends the loop without opening the edit view.
                        errorToken = null;
                    }
                } while (errorToken != null);
            }
            else
            {
                var appSettings = new ApplicationSettings(ClientContext);

                // UseActiveVersion asks the server to assign the active product version and save
                // the order.
                if (appSettings.DefaultProductVersionForProductionOrder.Name == BestmixDefaultProductVersion.UseActiveVersion.Name)
                {
                    var result = (await ExecuteFunction(ApiFunction.ProductionOrderSetActiveProductAndSaveProductionOrder, new ProductionOrder(), 
                            new FunctionArgument().WithInt(listObject.Id).WithBool(template.UseProductCompositionAsConstraints)))
                        .Result.Json.FromJson<ProductionOrderSetActiveProductToProductionOrderResult>();
                    
                    // Without an active product version nothing is assigned, so the edit view is
                    // not opened.
                    if (!result.ActiveProductExists)
                    {
                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.MsgBox_NoActiveProduct,
                            BestmixToken.MsgBox_NoActiveProductTitle,
                            MsgBoxButton.OK, MsgBoxImage.Exclamation);

                        return;
                    }

                    if (result.ApplyConstraintsResult.HasError)
                    {
                        DialogProvider.ShowMessageBox(this, result.ApplyConstraintsResult.Error,
                            BestmixDomainType.ProductionOrder.TranslateToken,
                            MsgBoxButton.OK,
                            MsgBoxImage.Exclamation);
                    }
                    await base.EditEntity(listObject, entityPassword);
                    return;
                }

                // UseValidityDates lets the server choose the product by validity dates; a failed
                // response is shown with the same no-active-product message.
                if (appSettings.DefaultProductVersionForProductionOrder.Name == BestmixDefaultProductVersion.UseValidityDates.Name)
                {
                    var response = (await ExecuteFunction(ApiFunction.ProductionOrderSetProductUsingValidityDatesAndSaveProductionOrder, new ProductionOrder(),
                        new FunctionArgument().WithInt(listObject.Id).WithBool(template.UseProductCompositionAsConstraints)));
                    var result = response.Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();

                    if (!response.Success)
                    {
                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.MsgBox_NoActiveProduct,
                            BestmixToken.MsgBox_NoActiveProductTitle,
                            MsgBoxButton.OK, MsgBoxImage.Exclamation);

                        return;
                    }

                    if (result.HasError)
                    {
                        DialogProvider.ShowMessageBox(this, result.Error,
                            BestmixDomainType.ProductionOrder.TranslateToken,
                            MsgBoxButton.OK,
                            MsgBoxImage.Exclamation);
                    }
                    await base.EditEntity(listObject, entityPassword);
                    return;
                }

                // Any other setting value throws, so a new default product version option needs
                // its own branch here.
                throw new NotSupportedException(
                    appSettings.DefaultProductVersionForProductionOrder.Name +
                    " has not been implemented!");
            }
        }
        else
        {
            await base.EditEntity(listObject, entityPassword);
        }
    }

    /// <summary>
    /// Only orders of the all-levels optimization subtype are considered; their PO numbers go into
    /// a set so each number is sent once.
    /// </summary>
    public override async Task OnDeleted(IEnumerable<ListProductionOrder> deletedItems)
    {
        //first delete possibly existing floating products
        var sameProductionNumbersAsFloatingProducts = deletedItems.Where(x => x.DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name).Select(static x => x.PONumber).ToHashSet();
        // With no such orders the server function is not called.
        if (sameProductionNumbersAsFloatingProducts.Any())
        {
            var arg = new FunctionArgument().WithJsonObject(sameProductionNumbersAsFloatingProducts);
            await ExecuteFunction(ApiFunction.ProductionOrderDeleteProductionOrdersWithSameProductionNumber, new ProductionOrder(), arg);
        }
    }

    protected override async Task<IEditViewModel> CreateEditViewModel(ListProductionOrder forListObject)
    {
        // The cast throws if the base creates another edit view model type.
        var vm = (ProductionOrderEditViewModel)await base.CreateEditViewModel(forListObject);
        
        // The edit view gets the current archive option and folder, so it works with the same set
        // of orders the overview shows.
        var cache = new CustomProductionOrdersVisibleItemsCache(_customProductionOrdersCache, _poArchiveFilterName, CurrentFolderId);

        vm.VisibleItemsCache = cache;
        
        return vm;
    }

    protected override Task<IEditViewModel> CreateViewModeViewModel(ListProductionOrder forListObject)
    {
        return CreateViewModeViewModel(forListObject.TemplateId);
    }

    protected override Task<IEditViewModel> CreateViewModeViewModel(int templateId)
    {
        // View mode always gets a fresh edit view model that shares this overview's TabManager and
        // is marked read-only through IsViewMode.
        return Task.FromResult<IEditViewModel>(new ProductionOrderEditViewModel { TabManager = TabManager, IsViewMode = true });
    }

    #endregion
}

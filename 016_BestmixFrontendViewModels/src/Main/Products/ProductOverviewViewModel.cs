/*
 * Drives the product overview screen. It loads product list objects, keeps a side detail panel in
 * step with the grid selection, and adds ribbon buttons for reports, approval, activation,
 * sending, finding and batch processing of products. The version chosen in the filter control
 * decides where the grid's data comes from: Active reads through GetEntities, while Latest and All
 * read from AllProductsCache for the current folder. RefreshData, CurrentFolderChanged, the
 * cache-updated event and OnFilterControlQueryResultChanged each reload the entities and then
 * rebuild the overview filter. The batch-processing wizards close the selection dialog held in
 * SelectBatchProcessingViewModel, refuse to start while another post-processing run is active, and
 * hand their work to the task manager instead of awaiting it.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using Bestmix.Frontend.ViewModels.Wizard.SendProducts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Main.Products;

/// <summary>
/// View model for the product overview.
/// </summary>
[UseViewFrom(typeof(ProductOverviewViewModel))]
public class ProductOverviewViewModel : BestmixOverviewViewModel<ListProduct>, IHandle<ProductCacheUpdatedEvent>
{
    /// <summary>
    /// Opens the refresh, substitution and recursive-update wizards and returns the shared state
    /// that decides whether post-processing starts.
    /// </summary>
    private readonly ProductProcessingWizardHelper _productProcessingWizardHelper;
    /// <summary>
    /// Runs the post-processing after a wizard finishes, and its IsPostProcessingInProgress flag
    /// blocks a second batch run.
    /// </summary>
    private readonly ProductProcessingViewModelHelper _productProcessingViewModelHelper;
    //For the FindProducts and SendProducts wizard
    private const int FindProductsWizardWidth = 1200;
    /// <summary>
    /// The Find Products and Send Products wizards both use this width and height as the default
    /// window size when their window user setting is first created.
    /// </summary>
    private const int FindProductsWizardHeight = 600;

    /// <summary>
    /// Set by OnDeleted. The next version change in OnFilterControlQueryResultChanged reads it: for
    /// Latest/All it clears AllProductsCache, and for Active it forces GetEntities to refetch. It
    /// is then reset.
    /// </summary>
    private bool _refreshCacheAfterDelete;

    public string Tooltip_HideDetails => BestmixToken.Tooltip_HideDetails.TokenTranslatedValue;
    public string Tooltip_ShowDetails => BestmixToken.Tooltip_ShowDetails.TokenTranslatedValue;
    /// <summary>
    /// Key of the control user setting that stores the ShowDetails choice as JSON. OnInitialized
    /// reads it and ShowProductDetails writes it.
    /// </summary>
    private string _userSettingsShowDetails = UserSettingKey.UserSettingsProduct_OverviewShowDetails.Name;
    private bool _hasReportWizardOpen;
    /// <summary>
    /// Starts as the Active filter name, so the first RefreshData takes the GetEntities branch
    /// until the filter control reports another version.
    /// </summary>
    private string _productVersionName = BestmixProductVersionFilter.Active.Name;
    /// <summary>
    /// Starts as Anyone. ShowSendProductsWizard maps it to a user filter, and only the Me value
    /// narrows the wizard to the user's own products.
    /// </summary>
    private string _productCreatedByName = BestmixCreatedByFilter.Anyone.Name;
    /// <summary>
    /// Holds products of every version. It is loaded per folder on a worker thread through
    /// GetProductsForCurrentFolder.
    /// </summary>
    private readonly AllProductsCache _allProductsCache;
    /// <summary>
    /// Receives the long-running product processing tasks so they keep running after the wizard
    /// closes.
    /// </summary>
    private readonly ITaskManager _taskManager;
    private readonly ApplicationSettings _applicationSettings;

    public ProductOverviewViewModel(
        ProductProcessingWizardHelper productProcessingWizardHelper,
        ProductProcessingViewModelHelper productProcessingViewModelHelper,
        AllProductsCache allProductsCache,
        ITaskManager taskManager)
    {
        _productProcessingWizardHelper = productProcessingWizardHelper;
        _productProcessingViewModelHelper = productProcessingViewModelHelper;
        _allProductsCache = allProductsCache;
        _taskManager = taskManager;
        // Application settings are read through the client context of this view model, and only
        // UseApprovalRoles is used here.
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    #region Properties
    /// <inheritdoc />
    public override bool CanCreateNew => false;

    /// <inheritdoc />
    public override bool CanCopy => false;

    /// <summary>
    /// While true, the List Reports button's command cannot execute, so only one report wizard
    /// opens from this overview.
    /// </summary>
    public bool HasReportWizardOpen
    {
        get => _hasReportWizardOpen;
        set
        {
            if (_hasReportWizardOpen == value) return;
            _hasReportWizardOpen = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the Name of the chosen version filter. It is only changed from
    /// OnFilterControlQueryResultChanged, and the reload branches compare against it.
    /// </summary>
    public string ProductVersionName
    {
        get => _productVersionName;
        private set
        {
            if (string.Equals(_productVersionName, value, StringComparison.Ordinal)) return;
            _productVersionName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the Name of the chosen created-by filter, set together with ProductVersionName after
    /// each query result.
    /// </summary>
    public string ProductCreatedByName
    {
        get => _productCreatedByName;
        private set
        {
            if (string.Equals(_productCreatedByName, value, StringComparison.Ordinal)) return;
            _productCreatedByName = value;
            OnPropertyChanged();
        }
    }

    private bool _showDetails;
    /// <summary>
    /// Changing this also raises change notifications for DetailIsVisible, DetailIsNotVisible and
    /// DetailGridColumns, since all three are computed from it and the view must re-read them.
    /// </summary>
    public bool ShowDetails
    {
        get => _showDetails;
        set
        {
            if (_showDetails == value) return;

            _showDetails = value;
            OnPropertyChanged(nameof(DetailIsVisible));
            OnPropertyChanged(nameof(DetailIsNotVisible));
            OnPropertyChanged(nameof(DetailGridColumns));
            OnPropertyChanged();
        }
    }

    private bool _preventResetingSelectedItem;
    /// <summary>
    /// A one-shot flag. RefreshDetailPanel sets it after it restores an earlier selection, and
    /// OnFilterControlQueryResultChanged passes it to UpdateFilter once and then clears it.
    /// </summary>
    public bool PreventResetingSelectedItem
    {
        get => _preventResetingSelectedItem;
        set
        {
            if (_preventResetingSelectedItem == value) return;
            _preventResetingSelectedItem = value;
            OnPropertyChanged();
        }
    }

    private ProductOverviewDetailViewModel _productDetailViewModel;
    /// <summary>
    /// Created lazily on first access and kept for the life of this view model, so every caller
    /// works on the same detail panel instance.
    /// </summary>
    public ProductOverviewDetailViewModel ProductDetailViewModel
    {
        get
        {
            if (_productDetailViewModel == null)
            {
                _productDetailViewModel = new ProductOverviewDetailViewModel();
            }
            return _productDetailViewModel;
        }
    }

    /// <summary>
    /// Both visibility flags are false without the ShowDetails permission, so neither the panel nor
    /// its show button appears.
    /// </summary>
    public bool DetailIsVisible => HasFunctionShowDetails && ShowDetails;
    public bool DetailIsNotVisible => HasFunctionShowDetails && !ShowDetails;

    /// <summary>
    /// With details shown, the layout string gives two equal star-sized columns with a 3-unit
    /// column between them. Otherwise one star column fills the width.
    /// </summary>
    public string DetailGridColumns => (HasFunctionShowDetails && ShowDetails) ? "*,3,*" : "*";

    private IUserSetting _detailGridLayoutUserSettings;
    public IUserSetting DetailGridLayoutUserSettings
    {
        get => _detailGridLayoutUserSettings;
        set
        {
            if (Equals(_detailGridLayoutUserSettings, value))
                return;

            _detailGridLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The Find Products button needs both this function permission and HasAccessFindProducts.
    /// </summary>
    public bool HasFunctionFindProducts => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_FindProducts);

    public bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ItemReport);
    public bool HasFunctionListReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ListReport);

    /// <summary>
    /// Send Products needs the ManageProducts feature plus its function permission. The same pair
    /// also drives the button's visibility.
    /// </summary>
    public bool HasAccessSendProducts => Permissions.HasFeature(BestmixFeature.ManageProducts)
                                         && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SendProducts);
    public bool HasAccessFindProducts => Permissions.HasFeature(BestmixFeature.ManageProducts);

    /// <summary>
    /// Batch processing needs two features, ManageProducts and BatchProcessing, as well as the
    /// batch function permission.
    /// </summary>
    public bool HasAccessBatchProcessing => Permissions.HasFeature(BestmixFeature.ManageProducts) &&
                                            Permissions.HasFeature(BestmixFeature.BatchProcessing) &&
                                            Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_BatchProcessing);

    /// <summary>
    /// The Approve and Reject buttons also need the ApprovalRoles feature and UseApprovalRoles
    /// turned on in the application settings.
    /// </summary>
    protected bool HasFunctionApprove =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ApproveOverview);

    protected bool HasFunctionReject =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_RejectOverview);

    protected bool HasFunctionActivateProducts =>
        Permissions.HasFeature(BestmixFeature.ManageProducts) &&
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ActivateProducts);

    /// <summary>
    /// Gates everything about the detail panel: visibility, the persisted setting, the selection
    /// handler and recaptioning.
    /// </summary>
    protected bool HasFunctionShowDetails => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowDetails);
    #endregion

    #region Implemented Members
    /// <summary>
    /// A change to the composition display type or the unit system recaptions the detail panel
    /// before the base class handles the key. The inner permission check binds to the key check as
    /// a single statement.
    /// </summary>
    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        if(key == BestmixWorkingDatasetKey.CompositionDisplayTypeName || key == BestmixWorkingDatasetKey.UnitSystemId)
            if (HasFunctionShowDetails)
            {
                await ProductDetailViewModel.ChangeCompositionCaptions();
            }
        await base.HandleAsync(key, cancellationToken);
    }
    /// <inheritdoc />
    protected override bool HasPermissionToDragItems(List<ListProduct> items)
    {
        // Dragging is allowed with full data permission. Otherwise every item must be updatable
        // and also allow recipe updates or folder-level update permission for its permission
        // version. An empty list passes, because All returns true on no items.
        return Permissions.HasFullDataPermission ||
               items.All(x => x.HasUpdatePermission &&
                              (x.Recipe.HasUpdatePermission || Permissions.HasDataPermissionForListObjectSecurityProperty(x, nameof(ListProduct.FolderId), EntityPermission.Update, x.PermissionVersionName)));
    }
    /// <inheritdoc />
    public override async Task OnViewLoaded()
    {
        // The base load runs first, so the grid exists before the detail panel tries to select and
        // show a product.
        await base.OnViewLoaded();

        if (ShowDetails)
        {
            await RefreshDetailPanel();
        }
    }

    /// <inheritdoc />
    protected override async Task<IEditViewModel> CreateEditViewModel(ListProduct forListObject)
    {
        // The editor is built from the product's master template, fetched by TemplateId, not from
        // the list object's own Id.
        var productDto = await ApiClient.Get<ProductMasterTemplate>(forListObject.TemplateId.Value);
        var formHandler = new FormulaEditViewModelFactory();
        return formHandler.CreateProductEditViewModelOpenedFromOverview(productDto, TabManager);
    }

    /// <inheritdoc />
    protected override DeleteConfirmationViewModel CreateDeleteConfirmationDialogViewModel(IEnumerable<ListProduct> selectedItems)
    {
        // Uses the product-specific confirmation dialog in place of the generic delete
        // confirmation.
        return new DeleteProductsConfirmationViewModel(TabManager, selectedItems);
    }

    /// <inheritdoc />
    public override async Task OnDeleted(IEnumerable<ListProduct> deletedItems)
    {
        // Refetches at once. The flag set next makes the next version switch also refresh the
        // cache or the active entities, which RefreshData does not touch for the other branch.
        await RefreshData(true);
        _refreshCacheAfterDelete = true;
    }

    /// <inheritdoc/>
    public override async Task OnInitialized()
    {
        // Runs after base initialization, so the user settings service and the selection event are
        // ready.
        await base.OnInitialized();
        if (HasFunctionShowDetails)
        {
            // A missing or empty stored value deserializes to null and falls back to false, so
            // details start hidden.
            ShowDetails = JsonExtensions.FromJson<bool?>(
                UserSettingsService.Controls.GetValueForKey(_userSettingsShowDetails)) ?? false;

            // The selection handler is only attached with the ShowDetails permission, so without
            // it LastSelectedItemId is not tracked here.
            SelectedItemChanged += OnSelectedProductChanged;
        }

        if (ShowDetails)
        {
            // The grid layout setting is only fetched when details are shown at startup. Turning
            // details on later leaves it as it was.
            DetailGridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.UserSettingsProduct_OverviewDetail_GridLayout);
        }
    }

    /// <summary>
    /// Refreshes product data.
    /// </summary>
    /// <param name="forceRefetch">Force consult database.</param>
    /// <param name="showPendingChangesMessage">Show dialog to save or delete pending changes.</param>
    public override async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
    {
        // The busy indicator stays active for the whole reload, including the detail refresh, and
        // is released by the using block.
        using (new BusyIndicator(this, GridContextCanBeBusy))
        {
            // The switch compares ProductVersionName with the member identifiers. A filter whose
            // Name does not match Active, Latest or All loads nothing here, and only the filter is
            // rebuilt.
            switch (ProductVersionName)
            {
                case nameof(BestmixProductVersionFilter.Active):
                    {
                        var products = await GetEntities(forceRefetch);
                        UpdateEntities(products);
                        break;
                    }
                case nameof(BestmixProductVersionFilter.Latest):
                case nameof(BestmixProductVersionFilter.All):
                    // For Latest and All the cache is cleared first, so the folder query reloads
                    // every version and no stale data remains.
                    _allProductsCache.Clear();
                    var allProducts = await GetProductsForCurrentFolder();
                    UpdateEntities(allProducts);
                    break;
            }

            // The overview filter is rebuilt after the entity swap in both branches, so it applies
            // to the freshly loaded list.
            UpdateFilter(CreateOverviewFilter());

            // Only a forced refetch re-runs the filter control's query. This in turn triggers
            // OnFilterControlQueryResultChanged.
            if (forceRefetch)
                FilterControlViewModel?.ExecuteQuery();

            if (ShowDetails)
            {
                await RefreshDetailPanel();
            }
        }
    }

    /// <inheritdoc />
    protected override async Task CurrentFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> subFolderIds)
    {
        // Selecting the same folder again, or moving from no folder to no folder, does nothing.
        if (CurrentFolder?.Id == folder?.Id)
            return;
        using (new BusyIndicator(this, GridContextCanBeBusy))
        {
            CurrentFolder = folder;
            // For Active the already loaded Entities are reused and only the filter changes. For
            // Latest and All the new folder's products come from the cache.
            var products = ProductVersionName == BestmixProductVersionFilter.Active.Name
                ? Entities
                : await GetProductsForCurrentFolder();
            var filter = CreateOverviewFilter();
            UpdateEntitiesAndFilter(products, filter);
            // Stores the folder id as JSON so the overview can reopen at this folder. A null id is
            // stored as null.
            UserSettingsService.Data.SetValueForKey(MostRecentSelectedFolderSettingKey.Name, CurrentFolderId?.ToJson());
            // Access properties can depend on the current folder, so the bindings are refreshed
            // after it changes.
            NotifyHasAccessProperties();

            if (ShowDetails)
            {
                await RefreshDetailPanel();
            }
        }
    }

    /// <summary>
    /// Gets all products of current folder from cache.
    /// </summary>
    /// <returns>All products of current folder.</returns>
    private Task<List<ListProduct>> GetProductsForCurrentFolder()
    {
        // The cache lookup runs on a thread-pool thread so loading a large folder does not block
        // the UI thread. CurrentFolderId is read inside that thread.
        return Task.Run(()=>_allProductsCache.GetProductsForFolder(CurrentFolderId));
    }

    /// <inheritdoc />
    public override Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
    {
        // Product entity notifications are ignored here. Reloading is driven by
        // ProductCacheUpdatedEvent instead.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task HandleAsync(ProductCacheUpdatedEvent productCacheUpdatedEvent, CancellationToken cancellationToken)
    {
        // No reload happens while _isDeleteDialogOpen is set, so the list under the dialog stays
        // unchanged.
        if (_isDeleteDialogOpen)
            return;

        // The filter is built before the await, from the state at the time the event arrives.
        var filter = CreateOverviewFilter();
        if (ProductVersionName == BestmixProductVersionFilter.Active.Name)
        {
            UpdateEntitiesAndFilter(await GetEntities(), filter);
        }
        else
        {
            var allProducts = await GetProductsForCurrentFolder();
            UpdateEntitiesAndFilter(allProducts, filter);
        }

        var entityNotifications = productCacheUpdatedEvent.ProductNotifications;
        // When the event holds exactly one notification, and it is a Create from this client, the
        // new product is selected. Batches and changes from other clients leave the selection
        // alone.
        if (entityNotifications.Length == 1 && entityNotifications[0].IsSelfOriginated && entityNotifications[0].Action == EntityAction.Create)
        {
            SelectItem(entityNotifications[0].EntityId);
        }

        // When any notification maps to the ListProduct list type and came from this client, the
        // filter query runs again. Notifications of an unknown domain type are skipped by the
        // null-conditional.
        if (entityNotifications.Where(x => NorrorelDomainType.GetByName(x.DomainObjectType)?.ListObjectType.Name == nameof(ListProduct)).ToList().Any(x => x.IsSelfOriginated))
        {
            FilterControlViewModel?.ExecuteQuery();
        }
    }

    /// <inheritdoc />
    protected override async void OnFilterControlQueryResultChanged()
    {
        // The version and created-by values are read from the filter clauses. A missing created-by
        // clause counts as Anyone.
        var version = (BestmixProductVersionFilter)GetVersion();
        var createdBy = GetCreatedBy() ?? BestmixCreatedByFilter.Anyone;

        // Compared before ProductVersionName is overwritten. Otherwise the change could never be
        // detected.
        var hasVersionChanged = ProductVersionName != version.Name;
        ProductVersionName = version.Name;
        ProductCreatedByName = createdBy.Name;

        // Only a version change reloads entities. A created-by change alone just rebuilds the
        // filter below.
        if (hasVersionChanged)
        {
            switch (version?.Name)
            {
                case nameof(BestmixProductVersionFilter.Latest):
                case nameof(BestmixProductVersionFilter.All):
                {
                    // After a delete the cache is cleared once, so the deleted products are not
                    // served again. The flag is reset before the reload.
                    if (_refreshCacheAfterDelete)
                    {
                        _refreshCacheAfterDelete = false;
                        _allProductsCache.Clear();
                    }

                    var entities = await GetProductsForCurrentFolder();
                    UpdateEntities(entities);
                    break;
                }
                case nameof(BestmixProductVersionFilter.Active):
                    {
                        // The flag is passed as forceRefetch before it is reset, so only the first
                        // Active load after a delete goes back to the server.
                        var entities = await GetEntities(_refreshCacheAfterDelete);
                        _refreshCacheAfterDelete = false;
                        UpdateEntities(entities);
                        break;
                    }
            }
        }

        // Passing the flag keeps a selection that RefreshDetailPanel has just restored. Clearing
        // it right after makes it last for one update only.
        UpdateFilter(CreateOverviewFilter(), PreventResetingSelectedItem);
        PreventResetingSelectedItem = false;
    }

    /// <inheritdoc />
    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        // Product buttons are added to the base groups. Group ids 20 to 50 place them, and
        // priority orders them within a group.
        var menuGroups = await base.CreateGroupedButtons();

        if (HasFunctionItemReport)
        {
            // Item Report is bound to Ctrl+R and runs the report wizard in item mode.
            menuGroups.AddToSpecificGroup(
                40,
                new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report,
                    CommandBuilder.CreateAsync(() => ShowReportWizard(true), key: Key.R, modifier: ModifierKeys.Control),
                    hasAccess: null, priority: 110)
            );
        }

        if (HasFunctionListReport)
        {
            // List Reports is bound to Ctrl+D. Its can-execute check disables the command while a
            // report wizard is open.
            menuGroups.AddToSpecificGroup(
                    40,
                    new NorrorelMenuButton(BestmixToken.UILabel_ListReports, BestmixImage.ListReport,
                            CommandBuilder.Create(ListReports, () => !HasReportWizardOpen, key: Key.D, modifier: ModifierKeys.Control),
                            hasAccess: null, priority: 110)
                        .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ListReport))
                );
        }

        // Approve and Reject share one dialog; the boolean argument selects the operation.
        if (HasFunctionApprove && Permissions.HasFeature(BestmixFeature.ApprovalRoles) && _applicationSettings.UseApprovalRoles)
        {
            menuGroups.AddToSpecificGroup(
                50,
                new NorrorelMenuButton(BestmixToken.Button_Approve, BestmixImage.Approve,
                    CommandBuilder.CreateAsync(() => ShowApproveRejectDialog(true)),
                    hasAccess: null, priority: 130)
            );
        }
        if (HasFunctionReject && Permissions.HasFeature(BestmixFeature.ApprovalRoles) && _applicationSettings.UseApprovalRoles)
        {
            menuGroups.AddToSpecificGroup(
                50,
                new NorrorelMenuButton(BestmixToken.Button_Reject, BestmixImage.Reject,
                    CommandBuilder.CreateAsync(() => ShowApproveRejectDialog(false)),
                    hasAccess: null, priority: 140)
            );
        }
        // Activation is re-checked inside ShowActivateProductsDialog, so the command does nothing
        // if the permission is gone by the time it runs.
        if (HasFunctionActivateProducts)
        {
            menuGroups.AddToSpecificGroup(
                50,
                new NorrorelMenuButton(BestmixToken.Button_ActivateProducts, BestmixImage.ActiveProduct,
                    CommandBuilder.CreateAsync(() => ShowActivateProductsDialog()),
                    hasAccess: null, priority: 150)
            );
        }

        if (HasAccessSendProducts)
        {
            menuGroups.AddToSpecificGroup(50,
                new NorrorelMenuButton(BestmixToken.UILabel_SendProducts, BestmixImage.ExportProduct,
                        CommandBuilder.CreateAsync(() => ShowSendProductsWizard()),
                        hasAccess: null, priority: 160)
                    .WithIsVisible(Permissions.HasFeature(BestmixFeature.ManageProducts) &&
                                   Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SendProducts)));
        }

        // Both the function permission and the ManageProducts feature are required. Priority 81
        // sets the order within group 20.
        if (HasFunctionFindProducts && HasAccessFindProducts)
        {
            const int sortId = 81;
            menuGroups.AddToSpecificGroup(20,
                new NorrorelMenuButton(BestmixToken.Uilabel_FindProducts, BestmixImage.FindProduct,
                    CommandBuilder.CreateAsync(ShowFindProductsWizard),
                    hasAccess: null, priority: sortId)
            );
        }

        // The command opens the selection dialog, which lists the refresh, substitution and
        // recursive-update buttons.
        if (HasAccessBatchProcessing)
        {
            menuGroups.AddToSpecificGroup(30,
                new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing,
                    CommandBuilder.Create(BatchProcessing),
                    hasAccess: null, priority: 100)
            );
        }

        return menuGroups;
    }

    /// <summary>
    /// Shows the activate products dialog.
    /// </summary>
    private async Task ShowActivateProductsDialog()
    {
        if (!HasFunctionActivateProducts) return;

        // The selected product ids go to the dialog together with every visible product that is
        // not an active version.
        var selectedIds = GetSelectedIds();

        var invisibleActiveProducts = GetVisibleListObjects().Where(product => !product.ActiveVersion).ToList();

        var dialog = new ProductActivateDialogViewModel(selectedIds, invisibleActiveProducts);
        await DialogProvider.ShowDialog(dialog, this);
    }

    /// <summary>
    /// Shows the approve/reject dialog.
    /// </summary>
    /// <param name="isApprove"><see langword="true"/> if operation is approve otherwise <see langword="false"/>.</param>
    private async Task ShowApproveRejectDialog(bool isApprove)
    {
        // The same selected ids are used for both approve and reject, and isApprove picks the
        // action in the dialog.
        var selectedIds = GetSelectedIds();
        var dialog = new ProductApproveRejectDialogViewModel(isApprove, selectedIds);
        await DialogProvider.ShowDialog(dialog, this);
    }

    /// <summary>
    /// Shows the item and list report wizards.
    /// </summary>
    /// <param name="isItemReport">Item/List report.</param>
    private async Task ShowReportWizard(bool isItemReport)
    {
        // This view model is passed as both owner arguments of the helper.
        var reportWizardHelper =
            new ReportWizardHelper<Product, ListProduct>(this, isItemReport, this);

        var hasPermissionIgnoreBlockedProducts =
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

        // Without permission to ignore blocked recipes, the report is limited to products whose
        // BlockedRecipe is false. With it, no extra filter is applied.
        var blockedProductsFilter =
            new NorrorelFilter<ListProduct>(p => p.BlockedRecipe, NorrorelFilterOperator.IsEqualTo, false);

        await reportWizardHelper.ShowProductReportWizard(
            reportEntityFilter: hasPermissionIgnoreBlockedProducts ? null : blockedProductsFilter);
    }

    /// <summary>
    /// Opens the list report selection dialog.
    /// </summary>
    private void ListReports()
    {
        // The dialog is opened without being awaited, so this method returns while the selection
        // dialog is still showing.
        var selectedIds = GetSelectedIds();
        var vm =
            new SelectListReportViewModel<ListProduct>(this, selectedIds);
        DialogProvider.ShowDialog(vm, this);
    }

    /// <summary>
    /// Opens the SendProducts wizard.
    /// </summary>
    private async Task ShowSendProductsWizard()
    {
        _ = _applicationSettings.UseApprovalRoles;
        
        // Only eligible selected products are passed on. For example, a selection of an approved
        // unsent product, an unapproved unsent product and a sent product gives one id with
        // approval roles on, or two ids without them.
        List<int> productIds;
        if (_applicationSettings.UseApprovalRoles)
        {
            // Only allow to communicate products that were approved and not sent yet
            productIds = GetSelectedListObjects()
                .Where(x => x.CommunicationStatusName != BestmixProductCommunicationStatus.Sent.Name &&
                            x.ApprovalStatusName == BestmixApprovalStatus.Approved.Name)
                .Select(x => x.Id)
                .ToList();
        }
        else
        {
            // Only allow to communicate products that were not sent yet
            productIds = GetSelectedListObjects()
                .Where(x => x.CommunicationStatusName != BestmixProductCommunicationStatus.Sent.Name)
                .Select(x => x.Id)
                .ToList();
        }


        // The version filter maps All to all versions and any other value to active versions. Only
        // the Me created-by value narrows the list to the user's products.
        var sendProductsHelper = new SharedSendProductsInfo
        {
            ProductIds = productIds,
            FilterProductsName =
                this.ProductVersionName == BestmixProductVersionFilter.All.Name
                    ? BestmixProductFilter.AllVersions.Name
                    : BestmixProductFilter.ActiveVersions.Name,
            UserFilterProductsName = this.ProductCreatedByName == BestmixCreatedByFilter.Me.Name
                ? BestmixUserProductFilter.UserProducts.Name
                : BestmixUserProductFilter.AllProducts.Name,
        };

        // Both pages share the same SendProductsInfo. The selection page works from the ids and
        // filters, and the processing page fills ProductCommunicationIds, which are read after the
        // wizard closes.
        var pages = new List<IWizardPageViewModel>()
        {
            new SelectProductsViewModel(sendProductsHelper),
            new ProcessProductCommunicationViewModel(sendProductsHelper),
        };
        var customWizardSettings = new WizardSettings(
            displayToken: BestmixToken.UILabel_SendProducts,
            image: BestmixImage.ExportProduct,
            windowUserSetting: UserSettingsService.Controls
                .GetOrCreateUserSettingForWindow(UserSettingKey.WizardSendProducts, FindProductsWizardWidth,
                    FindProductsWizardHeight),
            isProgressBarCollapsedKey: UserSettingKey.WizardProgressBarIsCollapsed
        );

        WizardContext wizardContext = new(
            wizardPages: pages,
            wizardSettings: customWizardSettings
        );

        // Sending only happens when the wizard returns true. A cancelled wizard sends nothing.
        if (await DialogProvider.ShowWizard(wizardContext, this, true))
        {
            using (WaitCursor.CreateWaitCursor(false))
            {
                var importExportWizardHelper = new ImportExportWizardHelper(this);
                // Every communication route is fetched, and routes with the PublicAPI file layout
                // are dropped before sending products and labels.
                var communicationRoutes = (await ApiClient.GetListObjects<ListCommunicationRoute>())
                    .Where(c => c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name)
                    .ToList();

                await importExportWizardHelper.SendProductsAndLabels(
                    productCommunicationIds: sendProductsHelper.ProductCommunicationIds,
                    communicationRoutes: communicationRoutes,
                    viewModel: this
                );
            }
        }
    }

    /// <summary>
    /// Opens the EditViewModel for the selected Product
    /// </summary>
    /// <param name="listObject">The product to edit</param>
    public override async Task EditEntity(ListProduct listObject, string entityPassword = null)
    {
        // The blocked check only looks at the product if it is in the current selection. When the
        // id is not selected, the check is skipped and the base edit runs.
        var product = GetSelectedListObjects().FirstOrDefault(x => x.Id == listObject.Id);
        // A blocked product opens only with the ignore-blocked-recipe permission. Otherwise a
        // message box explains this and the editor is not opened.
        if (product?.BlockedRecipe == true && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) == false)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_CannotOpenBlockedProduct,
                BestmixToken.MsgBox_BlockedProductTitle);

            return;
        }

        await base.EditEntity(listObject, entityPassword);
    }

    /// <summary>
    /// Event handler for grid selection. It always records the id, even with details hidden, so
    /// RefreshDetailPanel can restore the selection later.
    /// </summary>
    private async void OnSelectedProductChanged(IListObject listObject)
    {
        LastSelectedItemId = listObject?.Id;

        if (ShowDetails)
        {
            // The cast assumes the overview only raises ListProduct items. A null selection passes
            // through as null.
            var selectedProduct = (ListProduct)listObject;
            await ProductDetailViewModel.SelectedProductChanged(selectedProduct);
        }

    }

    /// <summary>
    /// Called from the view's buttons. These async void wrappers let the UI call the Task-returning
    /// ShowProductDetails.
    /// </summary>
    public async void ShowDetailsButton()
    {
        await ShowProductDetails(true);
    }

    public async void HideDetailsButton()
    {
        await ShowProductDetails(false);
    }

    /// <summary>
    /// Without the ShowDetails permission the call does nothing, so the setting is neither changed
    /// nor saved.
    /// </summary>
    private async Task ShowProductDetails(bool showDetails)
    {
        if (HasFunctionShowDetails)
        {
            ShowDetails = showDetails;
            // The choice is saved at once, so the panel reopens in the same state next time the
            // overview initializes.
            UserSettingsService.Controls.SetValueForKey(_userSettingsShowDetails, ShowDetails.ToJson());

            if (ShowDetails)
            {
                // Hiding just collapses the panel. Showing it reloads the panel for the current
                // selection.
                await RefreshDetailPanel();
            }
        }
    }

    /// <summary>
    /// Makes sure a product is selected, scrolls it into view and loads it into the detail panel.
    /// The dispatcher calls at Background priority wait until pending binding and layout work is
    /// done.
    /// </summary>
    private async Task RefreshDetailPanel()
    {
        var selectedProduct = GetSelectedListObject();
        if (selectedProduct == null)
        {
            if (LastSelectedItemId != null)
            {
                //UI with databinding is not yet initialized, so refresh when finished! 
                await Application.Current.Dispatcher.InvokeAsync(() => SelectItem(LastSelectedItemId.Value), DispatcherPriority.Background);
                // Restoring the earlier selection must survive the next filter update, so the
                // one-shot flag is set here.
                PreventResetingSelectedItem = true;
            }
            else
            {
                //UI with databinding is not yet initialized, so refresh when finished! 
                await Application.Current.Dispatcher.InvokeAsync(SelectFirstItem, DispatcherPriority.Background);
            }

            // The selection is read again after the dispatched select. It can still be null, for
            // example when the list is empty, and the detail panel then gets null.
            selectedProduct = GetSelectedListObject();
        }

        // Scrolling is queued at Background priority as well, so it runs after the selection has
        // been applied to the grid.
        await Application.Current.Dispatcher.InvokeAsync(OverviewContext.ScrollSelectedItemIntoView, DispatcherPriority.Background);

        await ProductDetailViewModel.SelectedProductChanged(selectedProduct);
        // Records the product actually shown, which may differ from the last stored id if that
        // item could not be selected.
        LastSelectedItemId = selectedProduct?.Id;
    }
    #endregion

    /// <summary>
    /// Returns the EditValue of the first clause whose type is exactly VersionFilterViewModel;
    /// subclasses do not match. Null when there is no filter control or no such clause.
    /// </summary>
    private NorrorelEnum GetVersion()
    {
        return ((VersionFilterViewModel)FilterControlViewModel?.FilterControlClauseViewModels
            .FirstOrDefault(x => x.GetType().Equals(typeof(VersionFilterViewModel))))
            ?.EditValue;
    }

    /// <summary>
    /// Works like GetVersion for the created-by clause. A null result is treated as Anyone by the
    /// caller.
    /// </summary>
    private BestmixCreatedByFilter GetCreatedBy()
    {
        return ((CreatedByFilterViewModel)FilterControlViewModel?.FilterControlClauseViewModels
            .FirstOrDefault(x => x.GetType().Equals(typeof(CreatedByFilterViewModel))))
            ?.EditValue;
    }

    #region Find Products
    /// <summary>
    /// Opens the FindProducts wizard.
    /// </summary>
    private async Task ShowFindProductsWizard()
    {
        // The three pages share one SharedQueryDefinition: selecting a definition, editing the
        // query, then showing matching products.
        var queryDefinitionType = BestmixQueryDefinitionType.ProductQueryDefinition;
        var sharedFindQueryDefinition = new SharedQueryDefinition();
        var findProductSelectUserSettingKeys = UserSettingKey.GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(BestmixQueryDefinitionType.ProductQueryDefinition.Name);
        var selectQueryDefinitionViewModel = new SelectQueryDefinitionViewModel(sharedFindQueryDefinition, this, queryDefinitionType, findProductSelectUserSettingKeys);
        var findProductResultViewModel = new FindProductResultViewModel(sharedFindQueryDefinition);
        var pages = new List<IWizardPageViewModel>()
        {
            selectQueryDefinitionViewModel,
            new EditQueryViewModel(sharedFindQueryDefinition, queryDefinitionType),
            findProductResultViewModel
        };
        // The plugin saves the query definition from the selection page after the wizard finishes.
        var saveQueryDefinitionAfterWizardFinished = new SaveQueryDefinitionPlugin(
            selectQueryDefinitionViewModel, queryDefinitionType, 2);
        var plugins = new List<IWizardPlugin>() { saveQueryDefinitionAfterWizardFinished };
        var customWizardSettings = new WizardSettings
        (
            displayToken: BestmixToken.Uilabel_FindProducts,
            image: BestmixImage.FindProduct,
            windowUserSetting: UserSettingsService.Controls
                .GetOrCreateUserSettingForWindow(UserSettingKey.WizardFindEntity, FindProductsWizardWidth,
                    FindProductsWizardHeight),
            isProgressBarCollapsedKey: UserSettingKey.WizardProgressBarIsCollapsed
        );
        WizardContext wizardContext = new(wizardPages: pages, plugin: plugins, wizardSettings: customWizardSettings);
        // The result is not used. Any saving is left to the plugin.
        await DialogProvider.ShowWizard(wizardContext, this, true);
    }

    private ButtonBarDialogViewModelBase _selectBatchProcessingViewModel;
    /// <summary>
    /// Holds the open batch-processing selection dialog so each wizard launcher can close it before
    /// opening its own wizard.
    /// </summary>
    public ButtonBarDialogViewModelBase SelectBatchProcessingViewModel
    {
        get => _selectBatchProcessingViewModel;
        set
        {
            if (Equals(_selectBatchProcessingViewModel, value))
                return;
            _selectBatchProcessingViewModel = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region Batch Processing
    private void BatchProcessing()
    {
        // Opened with no preselected items, so the batch wizards work from their own selection and
        // not from the grid.
        SelectBatchProcessingViewModel = new SelectBatchProcessingViewModel<ListProduct>(
            selectedItems: null,
            wizardOwner: this);
        // The product buttons are appended to the dialog's own buttons before it is shown.
        SelectBatchProcessingViewModel.Buttons.AddRange(
            GetProductBatchProcessingButtons());
        DialogProvider.ShowDialog(SelectBatchProcessingViewModel, this);
    }

    /// <summary>
    /// Each button is added to the menu but shown only if the user has that batch function
    /// permission.
    /// </summary>
    public NorrorelMenuItemCollection GetProductBatchProcessingButtons()
    {
        var menu = new NorrorelMenuItemCollection();
        menu.Add(
            new NorrorelMenuButton(NorrorelTranslateToken.Button_Refresh, NorrorelImage.Refresh,
                CommandBuilder.CreateAsync(ShowRefreshProductsWizard)
            ).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_BpRefreshProducts)),
            new NorrorelMenuButton(BestmixToken.UILabel_Substitution, NorrorelImage.Replace,
                CommandBuilder.CreateAsync(ShowSubstitutionWizard)
            ).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_BpSubstitution)),
            new NorrorelMenuButton(BestmixToken.UILabel_RecursiveUpdate, BestmixImage.RecursiveUpdate,
                CommandBuilder.CreateAsync(ShowRecursiveUpdateWizard)
            ).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_BpRecursiveUpdate))
        );

        return menu;
    }

    private async Task ShowRefreshProductsWizard()
    {
        // The selection dialog is closed first. This also happens when a run is already in
        // progress and the method returns right after.
        await CloseWizardSelectionScreen();
        if (IsPostProcessingInProgress())
            return;

        var refreshSelectionState = await _productProcessingWizardHelper.ShowRefreshProductsWizard(this);

        // Refresh only starts when the wizard allows post-processing and the user chose to save
        // the products. Otherwise nothing is registered.
        if (refreshSelectionState.CanStartPostProcessing && refreshSelectionState.SaveProducts)
        {
            // The returned task is registered with the task manager, not awaited, so the UI stays
            // free while products are refreshed.
            var refreshProductReturnTask = _productProcessingViewModelHelper.RefreshProducts(refreshSelectionState, this);
            _taskManager.RegisterRunningTask(
                BestmixToken.UILabel_RefreshProducts,
                refreshProductReturnTask
            );
        }
    }

    private async Task ShowSubstitutionWizard()
    {
        await CloseWizardSelectionScreen();
        if (IsPostProcessingInProgress())
            return;

        var sharedState = await _productProcessingWizardHelper.ShowSubstituteProductsWizard(this);

        // Substitution starts on CanStartPostProcessing alone. There is no save option to check.
        if (sharedState.CanStartPostProcessing)
        {
            var refreshProductReturnTask = _productProcessingViewModelHelper.StartSubstituteProducts(sharedState, this);
            _taskManager.RegisterRunningTask(
                BestmixToken.UILabel_Substitution,
                refreshProductReturnTask);
        }
    }

    private async Task ShowRecursiveUpdateWizard()
    {
        await CloseWizardSelectionScreen();
        if (IsPostProcessingInProgress())
            return;

        var sharedState = await _productProcessingWizardHelper.ShowRecursiveUpdateWizard(this);

        // The recursive-update state is checked with CanStartProductProcessing, not the
        // post-processing flag the other two wizards use.
        if (sharedState.CanStartProductProcessing)
        {
            // The wrapper task registered here also shows the outcome dialog after the update
            // completes.
            var refreshProductReturnTask = RecursiveUpdate(sharedState);
            _taskManager.RegisterRunningTask(
                BestmixToken.UILabel_RecursiveUpdate,
                refreshProductReturnTask);
        }
    }

    /// <summary>
    /// Shows exactly one outcome: a loop warning, the creation log when events were logged, or a
    /// hideable success message.
    /// </summary>
    private async Task RecursiveUpdate(SharedRecursiveUpdateProductInfo sharedState)
    {
        var result = await _productProcessingViewModelHelper.RecursiveUpdateProducts(sharedState, this);
        if (result.ProductWithLoopDetected != null)
        {
            // Site and customer descriptions are looked up from the list object cache by the
            // looping product's SiteId and CustomerId.
            var siteDescription = SharedBusinessServices.ListObjectCache.Get<ListSite>(result.ProductWithLoopDetected.SiteId.Value).DescriptionOrNoDescription;
            var customerDescription = SharedBusinessServices.ListObjectCache.Get<ListCustomer>(result.ProductWithLoopDetected.CustomerId.Value).DescriptionOrNoDescription;

            // The message text starts with the product code, and site and customer parts are added
            // only when their descriptions are not empty. For example, code P1 with only a site S
            // gives "P1 - Site S", using the translated label for Site.
            var productDescription = new StringBuilder(result.ProductWithLoopDetected.Code);

            if(siteDescription.IsNotNullOrEmpty())
                productDescription.Append($" - {BestmixDomainType.Site.TranslateToken.TokenTranslatedValue} {siteDescription}");
            if(customerDescription.IsNotNullOrEmpty())
                productDescription.Append($" - {BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue} {customerDescription}");

            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.ErrMsg_ProductBatchRecursiveUpdate_LoopDetected.WithParams($"{productDescription}"),
                BestmixToken.UILabel_RecursiveUpdate,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);
        }
        else if (result.EntityCreationLog.AnyLoggedEvents())
        {
            // Logged events are written to a log file, and the user is offered to open it, under
            // the succeeded-with-comments caption.
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, result.EntityCreationLog,
                SharedBusinessServices, BestmixToken.UILabel_RecursiveUpdateSucceededWithComments, null);
        }
        else
        {
            DialogProvider.ShowHideableDialog(this,
                BestmixDomainType.Product.TranslateToken,
                BestmixToken.UILabel_RecursiveUpdateSucceededTitle,
                BestmixToken.UILabel_RecursiveUpdate,
                MsgBoxButton.OK,
                MsgBoxImage.Information);
        }
    }

    private async Task CloseWizardSelectionScreen()
    {
        // Closes the dialog, then clears the property so no closed dialog is kept.
        await SelectBatchProcessingViewModel.TryCloseAsync();
        SelectBatchProcessingViewModel = null;
    }

    private bool IsPostProcessingInProgress()
    {
        // Only one batch run may be active at a time. The user is told why and the caller stops.
        if (_productProcessingViewModelHelper.IsPostProcessingInProgress)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OnlyOneBatchProcessingProductsCanBeDoneAtATime, BestmixToken.UILabel_PostProcessing,
                MsgBoxButton.OK, MsgBoxImage.Information);

            return true;
        }

        return false;
    }
    #endregion
}

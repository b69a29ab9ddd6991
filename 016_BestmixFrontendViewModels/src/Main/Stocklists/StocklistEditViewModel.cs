/*
 * Backs the stocklist edit screen, coordinating a General, a Sites and a Stock part that all share
 * one StocklistViewModelHelper built around a single StocklistSharedState. On the first open it
 * loads the readable sites, the user's saved site selection and the ingredient list, builds the
 * three parts and picks the starting tab. On later opens it keeps the current site selection while
 * the helper refreshes. Site-level changes are tracked in the helper's change management, so they
 * count as pending changes and are written through shared functions after the entity itself is
 * saved. Whether the stocklist is customer-specific selects the permission version used for access
 * checks and decides how the customer field is shown.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists;

public class StocklistEditViewModel : EditViewModelBase<Stocklist>,
    IHasEntityWithPermissionVersion,
    IHasTabIndexValidation
{
    private const int TabIndexGeneral = 0;
    private const int TabIndexSites = 1;
    private const int TabIndexStock = 2;

    private readonly StocklistViewModelHelper _viewModelHelper;
    /// <summary>
    /// Guards the one-time creation of the tab parts, so reopening or refreshing the entity reuses
    /// the existing parts instead of adding them again.
    /// </summary>
    private bool _isInitialized;

    private readonly NorrorelUserSettingKey _siteSelectionUserSettingsKey;
    private readonly NorrorelUserSettingKey _stockIngredientGridUserSettingsKey;
    private readonly NorrorelUserSettingKey _stockGridContextUserSettingsKey;
    private readonly NorrorelUserSettingKey _stockIngredientFilterUserSettingsKey;

    private int _selectedTabIndex;

    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// The helper gets this view model and a fresh shared state, and every tab part created later
    /// receives this same helper, which is how they share site selection and change tracking.
    /// </summary>
    public StocklistEditViewModel()
    {
        var sharedState = new StocklistSharedState();
        _viewModelHelper = new StocklistViewModelHelper(this, sharedState);
        _siteSelectionUserSettingsKey = UserSettingKey.UserSettingsStockList_SiteSelection;
        _stockIngredientGridUserSettingsKey = UserSettingKey.Stocklist_Edit_IngredientGrid;
        _stockGridContextUserSettingsKey = UserSettingKey.Stocklist_Edit_StockGridContext;
        _stockIngredientFilterUserSettingsKey = UserSettingKey.UserSettingsStockList_StockView;
        // Defaults to customer-specific, which the parameterised constructor may override and
        // which OnAfterEntityOpened recomputes for an existing entity.
        IsCustomerSpecific = true;
    }

    public StocklistEditViewModel(bool isCustomerSpecific, bool isCustomerEnabled)
        : this()
    {
        IsCustomerSpecific = isCustomerSpecific;
        IsCustomerEnabled = isCustomerEnabled;
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // New entities need their folder list restricted and their folder cleared if it is not
        // allowed; existing ones instead derive customer-specificity from the stored CustomerId.
        if (IsNewlyCreatedEntity)
        {
            await SetAllowedFolders();
        }
        else
        {
            // A CustomerId of -1 marks the stocklist as not customer-specific, and the setter then
            // re-raises the permission properties.
            IsCustomerSpecific = Entity.CustomerId != -1;
        }

        if (!_isInitialized)
        {
            // The saved site selection is cut down to sites the user can read before it seeds
            // change management and the parts are built.
            var allowedSites = await GetAllowedSites();
            var allowedSelection = GetAllowedSelection(allowedSites);
            await InitializeChangeManagement(allowedSelection);
            GeneralViewModel = new StocklistGeneralControlViewModel(HeaderFormContext, _viewModelHelper);

            AddEditViewModelParts([GeneralViewModel]);

            var sitesViewModel = new StocklistSitesControlViewModel(
                allowedSites,
                IsSitesTabVisible,
                _viewModelHelper,
                _siteSelectionUserSettingsKey);
            AddEditViewModelParts([sitesViewModel]);
            SitesViewModel = sitesViewModel;

            var ingredients = await ApiClient.GetListObjects<ListIngredient>();
            
            var stockViewModel = new StocklistStockControlViewModel(ingredients,
                IsStockTabVisible,
                _viewModelHelper,
                _stockIngredientGridUserSettingsKey,
                _stockGridContextUserSettingsKey,
                _stockIngredientFilterUserSettingsKey);
            AddEditViewModelParts([stockViewModel]);
            StockViewModel = stockViewModel;

            // New entities open on General; otherwise Stock is chosen when that tab is permitted
            // and at least one saved site survived filtering, then Sites if permitted, else
            // General.
            ActiveItem = IsNewlyCreatedEntity
                ? GeneralViewModel
                : IsStockTabVisible && allowedSelection.Any()
                    ? StockViewModel
                    : IsSitesTabVisible
                        ? SitesViewModel
                        : GeneralViewModel;

            _isInitialized = true;
        }
        else
        {
            // On a refresh the current selection is captured before the helper refreshes, then
            // reapplied, so the user's site choice survives reloading while the persisted site ids
            // are taken anew from the entity.
            var allowedSelection = _viewModelHelper.ChangeManagement.SelectedSiteIds.ToList();
            await _viewModelHelper.OnAfterEntityRefresh();
            await InitializeChangeManagement(allowedSelection);
        }
    }

    /// <summary>
    /// Replaces the contents of the helper's lists in place rather than assigning new lists, so
    /// every part holding the shared helper sees the new values.
    /// </summary>
    private Task InitializeChangeManagement(List<int> allowedSelection)
    {
        _viewModelHelper.ChangeManagement.SelectedSiteIds.Clear();
        _viewModelHelper.ChangeManagement.SelectedSiteIds.AddRange(allowedSelection);

        _viewModelHelper.ChangeManagement.PersistedStocklistSiteIds.Clear();
        _viewModelHelper.ChangeManagement.PersistedStocklistSiteIds.AddRange(Entity.PersistedSiteIds);
        return Task.CompletedTask;
    }

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    private bool _isCustomerSpecific;
    public bool IsCustomerSpecific
    {
        get => _isCustomerSpecific;
        private set
        {
            if (_isCustomerSpecific == value)
            {
                return;
            }

            _isCustomerSpecific = value;
            // make the permissions check again based on different version name
            OnPropertyChanged(nameof(PermissionVersionName));
            // The access checks depend on PermissionVersionName whenever the entity has no version
            // name of its own, so they must be re-evaluated whenever this flag changes.
            OnPropertyChanged(nameof(HasAccessCreate));
            OnPropertyChanged(nameof(HasAccessRead));
            OnPropertyChanged(nameof(HasAccessUpdate));
            OnPropertyChanged();
        }
    }

    private bool _isCustomerEnabled;
    public bool IsCustomerEnabled
    {
        get => _isCustomerEnabled;
        private set
        {
            if (_isCustomerEnabled == value)
            {
                return;
            }

            _isCustomerEnabled = value;
            OnPropertyChanged();
        }
    }

    private StocklistGeneralControlViewModel? _generalViewModel;
    public StocklistGeneralControlViewModel? GeneralViewModel
    {
        get => _generalViewModel;
        private set
        {
            if (Equals(_generalViewModel, value))
            {
                return;
            }

            _generalViewModel = value;
            OnPropertyChanged();
        }
    }

    private IStocklistSitesControlViewModel? _sitesViewModel;
    public IStocklistSitesControlViewModel? SitesViewModel
    {
        get => _sitesViewModel;
        private set
        {
            if (Equals(_sitesViewModel, value))
            {
                return;
            }

            _sitesViewModel = value;
            OnPropertyChanged();
        }
    }

    private IStocklistStockControlViewModel? _stockViewModel;
    public IStocklistStockControlViewModel? StockViewModel
    {
        get => _stockViewModel;
        private set
        {
            if (Equals(_stockViewModel, value))
            {
                return;
            }

            _stockViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Builds the bold "code - description" heading and, for customer-specific stocklists, an
    /// italic customer suffix. The parts are joined with an empty separator, so they simply run
    /// together, e.g. code S1 with description Main and CustomerId -1 gives "&lt;b&gt;S1 -
    /// Main&lt;/b&gt;".
    /// </summary>
    protected override string DetailLine
    {
        get
        {
            var returnValue = string.Empty;

            var lineParts = new[]
            {
                "<b>",
                $"{Entity.Code} - {Entity.DescriptionOrNoDescription}",
                "</b>",
                Entity.CustomerId == -1
                    ? string.Empty
                    : $"<i> ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})</i>"
            };

            returnValue = string.Join(returnValue, lineParts);
            return returnValue;
        }
    }

    public bool IsSitesTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Stocklist_TabSites);
    public bool IsStockTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Stocklist_TabStock);

    /// <summary>
    /// Each access check prefers the entity's own permission version name and falls back to the one
    /// implied by IsCustomerSpecific when the entity is null or has none.
    /// </summary>
    public override bool HasAccessCreate =>
        Permissions.HasDataPermission(
            Entity,
            EntityPermission.Create,
            permissionVersionName: Entity?.PermissionVersionName ??
                                   PermissionVersionName);

    public override bool HasAccessRead =>
        Permissions.HasDataPermission(
            Entity,
            EntityPermission.Read,
            permissionVersionName: Entity?.PermissionVersionName ??
                                   PermissionVersionName);

    public override bool HasAccessUpdate => Permissions.HasDataPermission(
        Entity,
        EntityPermission.Update,
        permissionVersionName: Entity?.PermissionVersionName ??
                               PermissionVersionName);

    private string PermissionVersionName => IsCustomerSpecific
        ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
        : PermissionVersions.HasCustomerPermissionVersion.General.Name;


    /// <summary>
    /// Only when customers are enabled and the stocklist is customer-specific does a new entity get
    /// an editable customer lookup, limited to customers the user may create stocklists for under
    /// the Customer permission version; picking one runs SetCustomerForStocklist. Every other case
    /// shows a read-only customer text that hides itself whenever IsCustomerSpecific is false.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Stocklist> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        if (IsCustomerEnabled && IsCustomerSpecific)
        {
            if (IsNewlyCreatedEntity)
            {
                var allowedCustomers = await ApiClient.GetListObjects<ListCustomer>();
                var list = Permissions.FilterForGivenDomainTypeSecurityProperty(allowedCustomers,
                    BestmixDomainType.Stocklist,
                    nameof(Stocklist.CustomerId),
                    EntityPermission.Create,
                    [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);

                formContext.AddFieldForeignKeyLookup(this,
                    this,
                    BestmixToken.Field_Customer,
                    x => x.Customer,
                    list,
                    overridefunctionToExecute: ApiFunction.SetCustomerForStocklist);
            }
            else
            {
                formContext.AddFieldText(BestmixToken.Field_Customer,
                        x => x.Customer,
                        DisplayWidth.ExtremeWide)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithDynamicIsVisible(() => IsCustomerSpecific);
            }
        }
        else
        {
            // just create a readonly field and bind it to the entity
            formContext.AddFieldText(BestmixToken.Field_Customer,
                    x => x!.Customer,
                    DisplayWidth.ExtremeWide)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true)
                .WithDynamicIsVisible(() => IsCustomerSpecific);
        }
    }

    /// <summary>
    /// Keeps only sites whose permission flags include Read and drops the entry with Id -1.
    /// </summary>
    private async Task<List<ListSite>> GetAllowedSites()
    {
        var allowedSites = await ApiClient.GetListObjects<ListSite>();
        return allowedSites.Where(s =>
            s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1)
            .ToList();
    }

    /// <summary>
    /// Reads the saved selection as a JSON list of ids, falls back to an empty list when
    /// deserialisation yields null, and keeps only ids present in the allowed set while preserving
    /// the saved order, e.g. saved [3, 7, 9] with allowed {3, 9} gives [3, 9].
    /// </summary>
    private List<int> GetAllowedSelection(List<ListSite> allowedSites)
    {
        var persistedSelection =
            UserSettingsService.Data.GetValueForKey(_siteSelectionUserSettingsKey.Name)
                .FromJson<List<int>>() ?? new List<int>();

        var allowedSiteIds = allowedSites.Select(site => site.Id).ToHashSet();
        return persistedSelection.Where(allowedSiteIds.Contains).ToList();
    }

    /// <summary>
    /// Site-value edits count as pending only when the base reports nothing and the user may
    /// update, so read-only users are not prompted about site changes they cannot save.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        var returnValue = await base.HasPendingChanges();

        if (!returnValue)
        {
            returnValue = HasAccessUpdate && _viewModelHelper.ChangeManagement.ChangedStocklistSiteIds.Any();
        }

        return returnValue;
    }

    private bool _entityBeingSavedForTheFirstTime;

    /// <summary>
    /// An Id of 0 marks a stocklist that has never been stored; the flag is set only if the base
    /// check lets the save proceed, and OnAfterEntitySaved consumes it.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        var returnValue = await base.OnBeforeEntitySave();
        if (returnValue && Entity.Id == 0)
        {
            _entityBeingSavedForTheFirstTime = true;
        }

        return returnValue;
    }

    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();

        if (_entityBeingSavedForTheFirstTime)
        {
            // After the first save the site values are updated through the shared state before the
            // flag is reset, and this happens ahead of saving changed site values below.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.StocklistUpdateStocklistSiteValuesAfterFirstSave);

            _entityBeingSavedForTheFirstTime = false;
        }

        // Changed site values are saved only after the entity itself has been saved.
        if (_viewModelHelper.ChangeManagement.ChangedStocklistSiteIds.Any())
        {
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction
                .StocklistSaveStocklistSiteValues);
        }
    }


    private List<ListFolder>? _allowedFolders;

    public List<ListFolder>? AllowedFolders
    {
        get => _allowedFolders;
        set
        {
            if (Equals(_allowedFolders, value))
            {
                return;
            }

            _allowedFolders = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Loads the folders, keeps only those for the Stocklist domain type that the user may assign
    /// on create under the entity's permission version (or the fallback), and sorts them by display
    /// value. If the entity's current folder is not in that set, FolderId is set to null through
    /// the API.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting = false)
    {
        var listFolders = await ApiClient.GetListObjects<ListFolder>();
        listFolders = listFolders.Where(x => x.DomainTypeName == BestmixDomainType.Stocklist.Name).ToList();

        listFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(listFolders,
            BestmixDomainType.Stocklist,
            nameof(Stocklist.FolderId),
            EntityPermission.Create,
            [Entity.PermissionVersionName ?? PermissionVersionName]);

        AllowedFolders = listFolders.OrderBy(x => x.DisplayValue).ToList();

        var folderSet = new HashSet<int>(AllowedFolders.Select(f => f.Id));

        // clear the folder when the current folder is not one of the allowed folders
        if (!folderSet.Contains(Entity.FolderId))
        {
            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey,
                Entity,
                new FunctionArgument().WithString("FolderId").WithInt(null));
        }
    }

    /// <summary>
    /// Only the General tab reports its fields, taken from the header form's bound fields; every
    /// other index gets an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        return [];
    }
}

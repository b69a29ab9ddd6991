/*
 * A generic overview screen base that narrows the framework overview to the user's working dataset
 * (site and customer), adds a query-driven filter control, chooses empty-state messages, and gates
 * create and copy actions by general or customer-specific permissions. The constructor inspects
 * TList's interfaces once to set HasSite, MayHaveSite and HasCustomer, and these flags decide
 * which working-dataset filters are added and which empty state is shown. OnInitialized builds the
 * filter control with OnFilterControlQueryResultChanged as its callback, and
 * ApplyFilterControlFilter keeps only rows whose Id is in that control's query result. Changes to
 * working-dataset keys rerun the query and rebuild the combined filter, while the delete and
 * change-folder lock checks pass typed ids to EntityLockHelper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Enums;

namespace Bestmix.Frontend.ViewModels.Common;

[UseViewFrom(typeof(OverviewViewModel<>))]
public class BestmixOverviewViewModel<TList> : OverviewViewModel<TList>
    where TList : class, IListObject, new()
{
    #region Properties

    private bool isCustomerEnabled;

    public bool IsCustomerEnabled
    {
        get => isCustomerEnabled;
        // Set only by CreateNewCustomerSpecificCommand: true when no customer is chosen in the
        // working dataset (CustomerId <= -1).
        protected set
        {
            if (isCustomerEnabled == value)
            {
                return;
            }

            isCustomerEnabled = value;
            OnPropertyChanged(nameof(IsCustomerEnabled));
        }
    }

    /// <summary>
    /// These three flags are fixed in the constructor from TList's interfaces and never change
    /// afterwards.
    /// </summary>
    public bool HasSite { get; }

    public bool MayHaveSite { get; }

    public bool HasCustomer { get; }

    /// <summary>
    /// Built from ClientContext; its SiteId and CustomerId feed the overview filter, the
    /// empty-state choice and customer-specific creation.
    /// </summary>
    protected WorkingDataSet WorkingDataSet { get; }

    protected MultiUserDataControl.EntityLockHelper.EntityLockHelper EntityLockHelper { get; }

    #endregion

    #region ctor/init

    public BestmixOverviewViewModel()
    {
        EntityLockHelper = new MultiUserDataControl.EntityLockHelper.EntityLockHelper();
        WorkingDataSet = new WorkingDataSet(ClientContext);
        HasSite = typeof(TList).Is<IHasSite>();
        MayHaveSite = typeof(TList).Is<IHasOptionalSiteId>();
        HasCustomer = typeof(TList).Is<IHasCustomer>();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The callback passed here runs when the filter control's query result changes, which
        // reapplies the overview filter.
        FilterControlViewModel = await new FilterControlViewModelFactory()
            .CreateFilterControl(DomainType, OnFilterControlQueryResultChanged, false, null, false);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The control is only assigned in OnInitialized, so activation must tolerate it being
        // null.
        if (FilterControlViewModel != null)
        {
            await FilterControlViewModel.RefreshFilterItems();
        }
    }

    #endregion

    #region Working dataset

    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        await base.HandleAsync(key, cancellationToken);

        // A site or customer change reruns the filter control query and rebuilds the overview
        // filter with the new working-dataset values.
        if (key == BestmixWorkingDatasetKey.SiteId || key == BestmixWorkingDatasetKey.CustomerId)
        {
            // The query is only rerun once clause view models exist; the overview filter is
            // rebuilt either way.
            if (FilterControlViewModel?.FilterControlClauseViewModels != null)
            {
                FilterControlViewModel?.ExecuteQuery();
            }

            UpdateFilter(CreateOverviewFilter(), false);
        }

        // A dimension change only reruns the filter control query; the overview filter itself is
        // not rebuilt.
        if (key == BestmixWorkingDatasetKey.DimensionId)
        {
            FilterControlViewModel?.ExecuteQuery();
        }
    }

    /// <summary>
    /// ANDs the base filter with the working-dataset filter, then hides entities blocked by
    /// security.
    /// </summary>
    protected override INorrorelFilter CreateOverviewFilter()
    {
        var baseFilter = base.CreateOverviewFilter();
        var workingDataSetFilter = this.CreateWorkingDataSetFilter();
        var combinedFilter = new NorrorelFilter<TList>(
            NorrorelBooleanOperator.And,
            baseFilter,
            workingDataSetFilter);

        return combinedFilter.WithEntitiesBlockedBySecurityHidden<TList>();
    }

    /// <summary>
    /// Site filtering is exclusive: HasSite wins, and the optional-site filter is added only when
    /// TList has no required site. The customer filter is added independently, so a type with both
    /// gets two clauses ANDed together.
    /// </summary>
    private INorrorelFilter CreateWorkingDataSetFilter()
    {
        var filterList = new List<INorrorelFilter>();
        if (HasSite)
        {
            FilterHelper.AddWorkingDataSetSiteFilter(this.WorkingDataSet, filterList);
        }
        else if (MayHaveSite)
        {
            FilterHelper.AddWorkingDataSetOptionalSiteFilter(this.WorkingDataSet, filterList);
        }

        if (HasCustomer)
        {
            FilterHelper.AddWorkingDataSetCustomerFilter(this.WorkingDataSet, filterList);
        }

        return new NorrorelFilter<TList>(
            NorrorelBooleanOperator.And,
            filterList.ToArray());
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: a held state, missing read permission
    /// (Blocked), active grid filters, a narrowing site, a narrowing customer, custom filters, and
    /// finally Empty. For example, with no grid filters and WorkingDataSet.SiteId of 5 on a site
    /// type, the result is NoResults rather than Empty.
    /// </summary>
    protected sealed override void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        if (NoPermissionForItems())
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        if (gridFiltersActive)
        {
            SetStateToNoResults();
            return;
        }

        if (HasSite || MayHaveSite)
        {
            // Any SiteId other than -2 is treated as narrowing the list, so the empty grid is
            // reported as NoResults.
            if (this.WorkingDataSet.SiteId != -2)
            {
                SetStateToNoResults();
                return;
            }
        }

        if (HasCustomer && this.WorkingDataSet.CustomerId != -2)
        {
            SetStateToNoResults();
            return;
        }

        if (CustomOverviewFiltersActive())
        {
            SetStateToNoResults();
            return;
        }

        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

        void SetStateToNoResults()
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
    }

    /// <summary>
    /// Subclasses return true when their own extra filters narrow the list, so an empty grid shows
    /// NoResults instead of Empty.
    /// </summary>
    protected virtual bool CustomOverviewFiltersActive()
    {
        return false;
    }

    /// <summary>
    /// Default blocked rule: the view counts as blocked when there is no read access for the domain
    /// type.
    /// </summary>
    protected virtual bool NoPermissionForItems()
    {
        return !HasAccessReadForDomainType;
    }

    #endregion

    #region Create

    protected override async Task<NorrorelMenuItemGroupCollection?> CreateGroupedButtons()
    {
        var menuItems = await base.CreateGroupedButtons();

        // Only these five domain types get the separate general and customer-specific create
        // buttons.
        if (this.DomainType.Name == BestmixDomainType.IngredientPricelist.Name ||
            this.DomainType.Name == BestmixDomainType.Stocklist.Name ||
            this.DomainType.Name == BestmixDomainType.ForecastList.Name ||
            this.DomainType.Name == BestmixDomainType.Sample.Name ||
            this.DomainType.Name == BestmixDomainType.MaterialPriceList.Name)
        {
            var menuGroup = menuItems.GetOrCreateGroupWithPriority(10);

            // Setting Create as expression so it is evaluated at runtime instead of buildtime
            var createNewItem = menuGroup.Find(menu =>
                ReferenceEquals(menu.Token, NorrorelTranslateToken.Button_CreateNew));
            // HasAccessCreateGeneral depends on CurrentFolderId and the permission versions, so it
            // must be read on each evaluation.
            createNewItem!.HasAccess = () => HasAccessCreateGeneral;

            // Adds a customer-specific create button bound to Ctrl+Shift+N, enabled by
            // CanCreateNew and visible according to HasAccessCreateCustomerSpecific.
            var createNewCustomerSpceificButton = new NorrorelMenuButton(
                BestmixToken.Button_CreateCustomerSpecificWithoutTemplate,
                BestmixImage.CreateCustomerSpecific,
                this.CommandBuilder.CreateAsync(o => CreateNewCustomerSpecificCommand(), o => CanCreateNew, Key.N,
                    ModifierKeys.Control | ModifierKeys.Shift),
                () => HasAccessCreateCustomerSpecific,
                20);

            menuItems.AddToSpecificGroup(10, createNewCustomerSpceificButton);
        }

        return menuItems;
    }

    /// <summary>
    /// Also raises change notifications for the two create-access properties defined here, so bound
    /// views re-read them alongside the base properties.
    /// </summary>
    public override void NotifyHasAccessProperties()
    {
        base.NotifyHasAccessProperties();

        NotifyOfPropertyChange(nameof(HasAccessCreateGeneral));
        NotifyOfPropertyChange(nameof(HasAccessCreateCustomerSpecific));
    }

    /// <summary>
    /// Creation proceeds when no customer is chosen (CustomerId &lt;= -1) or the user holds
    /// customer-version create permission on the chosen customer; otherwise a message shows that
    /// customer's code and description. For example, CustomerId -1 sets IsCustomerEnabled to true
    /// and creates; CustomerId 42 without permission shows the message and creates nothing.
    /// </summary>
    protected virtual async Task CreateNewCustomerSpecificCommand()
    {

        var customer = ApiClient.ListObjectCache.Get<ListCustomer>(WorkingDataSet.CustomerId);

        if (WorkingDataSet.CustomerId <= -1 ||
            Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<ListCustomer>(customer,
                DomainType,
                nameof(Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId),
                WorkingDataSet.CustomerId.ToString()!,
                Norrorel.Framework.Enums.EntityPermission.Create,
                false, false,
                new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }))
        {
            // The subtype passed to CreateNew is looked up by the domain type's name.
            var norrorelDomainSubType = NorrorelDomainSubType.GetByName(DomainType.Name);
            IsCustomerEnabled = WorkingDataSet.CustomerId <= -1;
            await CreateNew(norrorelDomainSubType);
        }
        else
        {
            await Task.FromResult(DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(customer.Code, customer.DescriptionOrNoDescription),
                BestmixToken.MsgBox_NoPermissions, MsgBoxButton.Ok, MsgBoxImage.Exclamation));
        }
    }

    #endregion

    #region Filter

    /// <summary>
    /// Reapplies the current OverviewFilter unchanged so the overview re-evaluates against the new
    /// query result.
    /// </summary>
    protected virtual void OnFilterControlQueryResultChanged()
    {
        UpdateFilter(OverviewFilter, false);
    }

    /// <summary>
    /// A null QueryResult leaves the list untouched, while an empty result removes every row. For
    /// example, a result of {3, 7} keeps only rows with Id 3 and 7.
    /// </summary>
    protected override IReadOnlyCollection<TList> ApplyFilterControlFilter(IReadOnlyCollection<TList> listObjects)
    {
        if (FilterControlViewModel?.QueryResult != null)
        {
            // A hash set keeps each Contains check constant time across the whole list.
            var idsToKeep = FilterControlViewModel.QueryResult.ToHashSet();
            return listObjects.Where(x => idsToKeep.Contains(x.Id)).ToList();
        }

        return listObjects;
    }

    #endregion

    #region Delete

    /// <summary>
    /// Collects typed ids of every entity about to be deleted so locks held elsewhere can be
    /// detected.
    /// </summary>
    protected override async Task<bool> CheckForLockConflictsOnDelete()
    {
        var entitiesToDelete = (await GetEntitiesToDelete()).Select(x => x.GetTypedId()).ToList();
        return await EntityLockHelper.CheckForLockConflicts(EntityLockActionType.DeletingItems, entitiesToDelete,
            this);
    }

    #endregion

    #region ChangeFolder

    protected override async Task<bool> CheckForLockConflictsOnChangeFolder()
    {
        var entitiesToMove = new List<NorrorelTypedId>();

        // Multi-select uses every selected item; single select uses SelectedItem, which must be
        // set.
        if (OverviewContext.IsMultiSelect)
        {
            entitiesToMove.AddRange(SelectedItems.Select(x => x.GetTypedId()));
        }
        else
        {
            entitiesToMove.Add(SelectedItem!.GetTypedId());
        }

        return await EntityLockHelper.CheckForLockConflicts(EntityLockActionType.ChangeFolder, entitiesToMove,
            this);
    }

    #endregion

    #region Copy

    /// <summary>
    /// With no folder (null or -1), only the general-version create permission on the domain type
    /// is needed. Inside a folder, the create data permission on that folder id is required as
    /// well.
    /// </summary>
    public bool HasAccessCreateGeneral
    {
        get
        {
            if (this.CurrentFolderId is null or -1)
            {
                return Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false,
                    new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            }

            return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainType,
                nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId), this.CurrentFolderId?.ToString(), Norrorel.Framework.Enums.EntityPermission.Create,
                false, new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name })
                   && Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false,
                       new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name });
        }
    }

    /// <summary>
    /// Same rule as HasAccessCreateGeneral, but checked against the customer permission version.
    /// </summary>
    public bool HasAccessCreateCustomerSpecific
    {
        get
        {
            if (this.CurrentFolderId is null or -1)
            {
                return this.Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create,
                    false, new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            }

            return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityProperty(DomainType,
                nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId), this.CurrentFolderId?.ToString(), Norrorel.Framework.Enums.EntityPermission.Create, false,
                new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name })
                && Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false,
                    new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
        }
    }

    /// <summary>
    /// Types with a customer require the general permission version; other types use the plain
    /// create permission.
    /// </summary>
    public virtual bool CanCopyToNew
    {
        get
        {
            if (typeof(TList).Is<IHasCustomer>())
            {
                return this.Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false,
                    new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            }

            return this.Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false);
        }
    }

    /// <summary>
    /// Customer-specific copying is only possible for types that have a customer.
    /// </summary>
    public virtual bool CanCopyToNewCustomerSpecific
    {
        get
        {
            if (typeof(TList).Is<IHasCustomer>())
            {
                return this.Permissions.HasPermissionForGivenDomainType(DomainType, Norrorel.Framework.Enums.EntityPermission.Create, false,
                    new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            }

            return false;
        }
    }

    public virtual bool AllowCopyToAnotherSite
    {
        get { return false; }
    }

    public virtual bool CanCopyToExisting
    {
        // Copying into an existing item requires exactly one selected id.
        get { return GetSelectedIds(true).Count == 1; }
    }

    public virtual bool AllowCopyToNew
    {
        get { return true; }
    }

    public virtual bool AllowCopyToNewCustomerSpecific
    {
        get { return typeof(TList).Is<IHasCustomer>(); }
    }

    public virtual bool AllowCopyToExisting
    {
        get { return true; }
    }

    public override async Task Copy()
    {
        var selectedObjects = GetSelectedListObjects(true);

        // More than one selection takes the multi-copy path; null, one or no selection falls
        // through to the single-copy dialog.
        if (selectedObjects?.Count > 1)
        {
            var norrorelDomainType = selectedObjects![0].GetMappedDomainType();

            // Currently we only copy multiple: Ingredients, Rations and Recipes
            if (norrorelDomainType == BestmixDomainType.Ingredient ||
                norrorelDomainType == BestmixDomainType.Ration ||
                norrorelDomainType == BestmixDomainType.Recipe)
            {
                if (typeof(TList).Is<IHasCustomer>())
                {
                    var hasCustomerObjects = selectedObjects.Cast<IHasCustomer>().ToList();
                    var firstCustomerId = hasCustomerObjects.First().CustomerId;

                    // True only when every selected object shares the first object's customer; for
                    // example, customers 4, 4 and 5 fail and show a warning.
                    var sameCustomer = hasCustomerObjects.Any(x => x.CustomerId != firstCustomerId) == false;

                    if (!sameCustomer)
                    {
                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.ErrMsg_YouCanOnlySelectItemsFromTheSameCustomerToCopy,
                            BestmixToken.UiLabel_Copy, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return;
                    }
                }

                // The hook is told this is a multi-copy; returning false stops before the dialog
                // opens.
                if (!await ExecuteEntitySpecificCopyRequirements(selectedObjects, true))
                {
                    return;
                }

                var dialogViewModel = new Wizard.Copy.Common.SelectCopyMultipleMethodDialogViewModel<TList>(
                    this, CanCopyToNew, CanCopyToNewCustomerSpecific,
                    AllowCopyToNew, AllowCopyToNewCustomerSpecific, AllowCopyToAnotherSite);
                await DialogProvider.ShowDialog(dialogViewModel, this);
            }
            else
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.ErrMsg_SelectOnlyOneItemForCopy,
                    BestmixToken.UiLabel_Copy,
                    MsgBoxButton.Ok,
                    MsgBoxImage.Warning);
            }

            // Ends the multi-selection path so the single-copy dialog below never opens for
            // several items.
            return;
        }

        if (!await ExecuteEntitySpecificCopyRequirements(selectedObjects))
        {
            return;
        }

        var copyDialogViewModel = new Wizard.Copy.Common.SelectCopyMethodDialogViewModel<TList>(
            this, CanCopyToNew, CanCopyToNewCustomerSpecific, CanCopyToExisting,
            AllowCopyToNew, AllowCopyToNewCustomerSpecific, AllowCopyToExisting);

        await DialogProvider.ShowDialog(copyDialogViewModel, this);
    }

    /// <summary>
    /// Extension point for subclasses to validate or prepare a copy; the default always allows it,
    /// and returning false aborts Copy.
    /// </summary>
    protected virtual Task<bool> ExecuteEntitySpecificCopyRequirements(List<TList>? selectedObjects,
        bool isCopyMultiple = false)
    {
        return Task.FromResult(true);
    }

    #endregion
}

/*
 * Provides an abstract overview view model for entities created from a template, turning the
 * template list into create buttons on the ribbon. Template list objects are fetched from the API
 * client on initialization and again on every button rebuild, then split by an abstract permission
 * filter into general and customer-specific lists. Picking a template in a create dropdown records
 * TemplateId, checks the customer create permission in the customer-specific case, and calls
 * CreateNew. CreateNew creates the entity through the abstract CreateNewEntity and opens it in a
 * new tab through an edit view model. Notifications about the template type or application
 * settings rebuild the ribbon and context menu.
 */
using System.Text.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Caliburn.Micro;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
/// TListEntity is the overview row type, TEntity the templated domain object that gets created, and
/// TListEntityTemplate the template list object shown in the create dropdowns; NorrorelDomainType
/// messages arrive through IHandle.
/// </summary>
public abstract class HasTemplateOverviewViewModel<TListEntity, TEntity, TListEntityTemplate> : BestmixOverviewViewModel<TListEntity>, IHandle<NorrorelDomainType>
    where TListEntity : class, IListObject, new()
    where TEntity : DomainObjectWithCodeDescFolder, IHasTemplate, new()
    where TListEntityTemplate : class, IListObjectWithCodeDesc, new()
{
    /// <summary>
    /// Backing field for IsCustomerSpecific; CreateSelected resets it to false on each selection
    /// and sets it to true only for the customer-specific dropdown.
    /// </summary>
    private bool _isCustomerSpecific;
    /// <summary>
    /// Backing field for TemplateId, which holds the id of the template most recently chosen in a
    /// create dropdown.
    /// </summary>
    private int? _templateId;
    /// <summary>
    /// Message and title tokens for the information box shown when a create button has no templates
    /// to offer.
    /// </summary>
    private readonly NorrorelTranslateToken _noExistingEntityTemplatesToken;
    private readonly NorrorelTranslateToken _createNewEntityTitleToken;

    /// <summary>
    /// Marked null! because CacheTemplates assigns both lists, and CreateGroupedButtons calls it
    /// before AddCreateButtons reads them.
    /// </summary>
    private IList<TListEntityTemplate> _allTemplatesForGeneral = null!;
    private IList<TListEntityTemplate> _allTemplatesForCustomerSpecific = null!;
    /// <summary>
    /// Starts as true, so the customer-specific create button is added unless a subclass sets this
    /// to false.
    /// </summary>
    private bool _hasCustomerSpecificEntities = true;

    public abstract bool HasAccessReadOnTemplate { get; }

    /// <summary>
    /// Read access to the overview also requires read access on the template type, so lacking
    /// either denies it.
    /// </summary>
    public override bool HasAccessRead => base.HasAccessRead && HasAccessReadOnTemplate;

    protected HasTemplateOverviewViewModel(NorrorelTranslateToken noExistingEntityTemplatesToken, NorrorelTranslateToken createNewEntityTitleToken)
    {
        _noExistingEntityTemplatesToken = noExistingEntityTemplatesToken;
        _createNewEntityTitleToken = createNewEntityTitleToken;
        // Decided once from the entity type; when true, CreateGroupedButtons gates the create
        // button on HasAccessCreateGeneral.
        HasPermissionVersion = typeof(TEntity).Is<IHasPermissionVersion>();
    }

    /// <seealso cref="BestmixOverviewViewModel{TListEntity}.CreateNew"/>
    public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType? subType)
    {
        // Widens the typed entity from CreateNewCore to IDomainObject; the result can be null when
        // nothing was created.
        return await CreateNewCore(subType);
    }

    protected abstract NorrorelImage EntityImage { get; }

    /// <seealso cref="BestmixOverviewViewModel{TListEntity}.CreateNewCore"/>
    protected virtual async Task<TEntity?> CreateNewCore(NorrorelDomainSubType? subType)
    {
        var entity = await CreateNewEntity(subType);
        if (entity is not null)
        {
            // The entity's template id is passed in, but the base implementation ignores it and
            // builds an edit view model without a subtype.
            var vm = await CreateEditViewModel(entity.TemplateId);
            //overrides the 'IsNewlyCreatedEntity' property on the vm, so we can ask the user, because adding a related entity would cause the entity to open an edit vm
            vm.IsNewlyCreatedEntity = false;
            // The hook runs after IsNewlyCreatedEntity is cleared but before the tab manager is
            // set and the tab opens, so subclasses can adjust the view model first.
            OnBeforeOpeningNewlyCreatedEntity(vm);
            ((ViewModelBase)vm).TabManager = TabManager;
            // The tab is opened before any data is loaded; the entity or working copy is loaded
            // into the view model afterwards.
            await TabManager.OpenTab(vm, entity.GetMappedDomainType(), entity.Id);
            if (vm is IHasRelatedData hasRelatedData)
            {
                // Related data from creation is handed over before the entity is opened.
                hasRelatedData.RelatedData = entity.RelatedData;
            }
            // A WorkingCopyId of 0 means there is no working copy, so the entity is opened
            // directly; any other value opens that working copy of the entity.
            if (entity.WorkingCopyId == 0)
            {
                await vm.OpenEntity(entity.Id);
            }
            else
            {
                await vm.OpenWorkingCopy(entity.Id, entity.WorkingCopyId);
            }
        }

        // When CreateNewEntity returns null, no view model or tab is created and null is returned.
        return entity;
    }

    /// <summary>
    /// Performs the actual creation of the entity, without opening the entity. Inheriting classes can override this method to create the entity in a different way.
    /// </summary>
    protected abstract Task<TEntity?> CreateNewEntity(NorrorelDomainSubType? subtype);

    /// <summary>
    /// The base implementation ignores templateId; overrides can use it to pick a template-specific
    /// edit view model.
    /// </summary>
    protected virtual async Task<IEditViewModel> CreateEditViewModel(int templateId)
    {
        return await base.CreateEditViewModel((NorrorelDomainSubType?)null);
    }

    /// <summary>
    /// Same as CreateEditViewModel: the templateId is unused here and exists for overrides.
    /// </summary>
    protected virtual async Task<IEditViewModel> CreateViewModeViewModel(int templateId)
    {
        return await base.CreateViewModeViewModel((NorrorelDomainSubType?)null);
    }

    //overridable, to be for example able to set the templateId of the new entity, this is mainly for related entities, that are newly created entities
    protected virtual void OnBeforeOpeningNewlyCreatedEntity(IEditViewModel vm)
    {
        //Empty on purpose.
    }

    public override async Task OnInitialized()
    {
        // The templates are fetched before base initialization runs.
        await CacheTemplates();
        await base.OnInitialized();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // On every activation the folder navigation is told whether to ask for a reason for
        // change, using the possibly overridden AskReasonForChange.
        FolderNavigation.SetAskReasonForChange(AskReasonForChange);
    }

    private async Task CacheTemplates()
    {
        // Both null-forgiving operators assume the API returns a list; a null here would fail when
        // it is spread below.
        var templates = (await ApiClient.GetListObjects<TListEntityTemplate>()!)!;
    
        //Separate the general templates from the (potential) templates for customer specific entities.
        AllTemplatesForGeneral = FilterTemplatesOnCreatePermission([..templates]);
        // Each filter call gets its own copy of the fetched templates, so filtering for one list
        // cannot change the input of the other.
        AllTemplatesForCustomerSpecific = FilterTemplatesOnCreatePermission([..templates], isCustomerSpecific: true);
    }

    protected abstract List<TListEntityTemplate> FilterTemplatesOnCreatePermission(List<TListEntityTemplate> templates, bool isCustomerSpecific = false);

    /// <summary>
    /// Templates we do not need to version separately, but that is also filterable based on permissions. This way, without permissions to create templates, you are not able to create entities.
    /// </summary>
    protected bool HasPermissionVersion { get; init; }

    /// <summary>
    /// The setter raises a change notification only when the value actually changes.
    /// </summary>
    protected virtual bool HasCustomerSpecificEntities
    {
        get => _hasCustomerSpecificEntities;
        set
        {
            if (_hasCustomerSpecificEntities == value)
            {
                return;
            }

            _hasCustomerSpecificEntities = value;
            
            NotifyOfPropertyChange(() => HasCustomerSpecificEntities);
        }
    }

    public bool IsCustomerSpecific
    {
        get => _isCustomerSpecific;
        private set
        {
            if (_isCustomerSpecific == value) return;
            _isCustomerSpecific = value;
            NotifyOfPropertyChange(() => IsCustomerSpecific);
        }
    }

    public int? TemplateId
    {
        get => _templateId;
        set
        {
            if (_templateId == value)
            {
                return;
            }

            _templateId = value;
            NotifyOfPropertyChange(() => TemplateId);
        }
    }

    protected IList<TListEntityTemplate> AllTemplatesForGeneral
    {
        get => _allTemplatesForGeneral;
        set
        {
            // Nothing is raised if the same list, by Equals, is assigned again.
            if (Equals(_allTemplatesForGeneral, value)) return;
            _allTemplatesForGeneral = value;
            NotifyOfPropertyChange(() => AllTemplatesForGeneral);
        }
    }
    
    protected IList<TListEntityTemplate> AllTemplatesForCustomerSpecific
    {
        get => _allTemplatesForCustomerSpecific;
        set
        {
            if (Equals(_allTemplatesForCustomerSpecific, value)) return;
            _allTemplatesForCustomerSpecific = value;
            NotifyOfPropertyChange(() => AllTemplatesForCustomerSpecific);
        }
    }

    /// <summary>
    /// True, if the favorites system should ask the user for the reason for change when a new favorite is added to a folder.
    /// </summary>
    protected virtual bool AskReasonForChange => false;

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        NorrorelMenuItemGroupCollection buttonGroupsCollection = await base.CreateGroupedButtons();
        // Single throws unless the priority-10 group has exactly one CreateNew button; its items
        // are cleared so repeated rebuilds do not stack template entries.
        var createButton = buttonGroupsCollection.GetOrCreateGroupWithPriority(10).Single(x => x.Token == NorrorelTranslateToken.Button_CreateNew);
        createButton.Items.Clear();
        if (HasPermissionVersion)
        {
            createButton.HasAccess = () => HasAccessCreateGeneral;
        }

        // Templates are fetched again on every rebuild, so added or removed templates and
        // permission changes show up in the dropdowns.
        await CacheTemplates();
        AddCreateButtons(createButton, AllTemplatesForGeneral, false);
        if (HasCustomerSpecificEntities)
        {
            // The customer-specific button goes into the same priority-10 group as the regular
            // create button.
            AddCreateCustomerSpecificButton(buttonGroupsCollection.GetOrCreateGroupWithPriority(10));
        }
        
        CreateAdditionalButtons(buttonGroupsCollection);
        return buttonGroupsCollection;
    }

    /// <summary>
    /// Some typeviews need some extra buttons in the changebar.
    /// </summary>
    /// <remarks>As of version 4.8 there is no access check for these buttons.</remarks>
    protected virtual void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonBarItems)
    {
    }

    private void AddCreateCustomerSpecificButton(NorrorelMenuItemCollection menuBarItems)
    {
        // Its own command does nothing; AddCreateButtons then replaces it with a dropdown or a
        // message box command.
        var createCustomerSpecificButton = new NorrorelMenuButton(BestmixToken.Button_CreateCustomerSpecificWithTemplate, BestmixImage.CreateCustomerSpecific, CommandBuilder.CreateAsync(() => Task.CompletedTask),
            () => HasAccessCreateCustomerSpecific, 20);
        menuBarItems.Add(createCustomerSpecificButton);
        AddCreateButtons(createCustomerSpecificButton, AllTemplatesForCustomerSpecific, true);
    }

    private void AddCreateButtons(NorrorelMenuItem parentMenuItem, IList<TListEntityTemplate> allTemplates, bool isCustomerSpecificEntity)
    {
        // The list is picked by the flag rather than the allTemplates argument; both callers pass
        // the list that matches the flag.
        bool anyTemplates = isCustomerSpecificEntity ? AllTemplatesForCustomerSpecific.Any() : AllTemplatesForGeneral.Any();
        var parentButton = (NorrorelMenuButton)parentMenuItem;

        if (anyTemplates)
        {
            // With templates, the button becomes a dropdown whose own command does nothing and is
            // only enabled while CanCreateNew holds; choosing an entry runs CreateSelected.
            parentButton.Type = NorrorelMenuButton.ButtonType.Dropdown;

            var commandBuilder = CommandBuilder.CreateAsync(template => CreateSelected(template, isCustomerSpecificEntity));            
            parentButton.Command = CommandBuilder.Create(() =>
            {
            }, () => CanCreateNew);
            
            
            // Build and add the dropdown list part of the button that contains all templates linked to the parent button.
            var templateIds = isCustomerSpecificEntity ? AllTemplatesForCustomerSpecific.Where(x => x.HasReadPermission).Select(x => x.Id) : AllTemplatesForGeneral.Where(x => x.HasReadPermission).Select(x => x.Id);
            // The filter is built from the ids of templates with read permission; for example,
            // with templates A (readable) and B (not readable), the id filter holds only A's id.
            NorrorelFilter<TListEntityTemplate> filterByTemplateIds = new(x => (object)x.Id, templateIds);
            var list = new NorrorelMenuButtonList(
                allTemplates.OrderBy(x => x.DescriptionOrNoDescription).ToList(),
                filterByTemplateIds,
                null,
                commandBuilder,
                null
            )
            {
                DisplayMemberPath = nameof(IListObjectWithCodeDesc.DescriptionOrNoDescription)
            };
            // Entries are sorted by DescriptionOrNoDescription, which is also the text displayed
            // for each entry.
            parentButton.Items.Add(list);
        }
        else
        {
            // Without templates, clicking the button only shows an information box and nothing is
            // created.
            parentButton.Command = CommandBuilder.Create(() => DialogProvider.ShowMessageBox(this, _noExistingEntityTemplatesToken, _createNewEntityTitleToken, MsgBoxButton.Ok, MsgBoxImage.Information));
        }
    }

    protected Task CreateSelected(object template, bool isCustomerSpecificEntity)
    {
        // Clearing first means that choosing the same template again still raises a TemplateId
        // change notification.
        TemplateId = null;

        TListEntityTemplate selectedTemplate = template.Cast<TListEntityTemplate>();
        TemplateId = selectedTemplate.Id;

        // The working data set customer is read from the cache up front because the warning
        // message below shows its code and description.
        ListCustomer workingDataSetCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(WorkingDataSet.CustomerId)!;
        IsCustomerSpecific = false;

        if (isCustomerSpecificEntity)
        {
            IsCustomerSpecific = true;
            // The customer field is enabled only when the working data set has a real customer,
            // meaning an id above -1.
            IsCustomerEnabled = WorkingDataSet.CustomerId > -1;
            // A create data permission is required for a real working data set customer (id above
            // -1; -1 has no customer to check); when it is missing the user gets a warning and
            // nothing is created.
            if (WorkingDataSet.CustomerId > -1 && !Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<ListCustomer>(workingDataSetCustomer, DomainType, nameof(IHasCustomerId.CustomerId), WorkingDataSet.CustomerId.ToString()!, EntityPermission.Create, takePermissionFromForeignObject: false,throwExceptionIfNoPermission: false, specificVersionsToCheck: new HashSet<string>() {PermissionVersions.HasCustomerPermissionVersion.Customer.Name }))
            {
                // The message box result is returned as a completed task, and no entity is
                // created.
                return Task.FromResult(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(workingDataSetCustomer.Code, workingDataSetCustomer.DescriptionOrNoDescription), BestmixToken.MsgBox_NoPermissions, MsgBoxButton.Ok, MsgBoxImage.Warning));
            }
        }

        // The template's domain subtype is passed only when the template implements
        // IHasDomainSubType; otherwise null is passed.
        return CreateNew((selectedTemplate as IHasDomainSubType)?.DomainSubType);
    }

    public async Task HandleAsync(NorrorelDomainType domainType, CancellationToken cancellationToken)
    {
        // Application setting changes can affect the buttons, so they are rebuilt; other domain
        // types are ignored.
        if (domainType == BestmixDomainType.ApplicationSetting)
        {
            await UpdateRibbonAndContextMenu();
        }
    }

    public override async Task HandleAsync(List<EntityNotification> notifications, CancellationToken cancellationToken)
    {
        // A notification matches when its DomainObjectType equals the name of the domain type
        // registered for the template list object.
        if (notifications.Any(notification => notification.DomainObjectType == NorrorelDomainType.GetByType<TListEntityTemplate>().Name))
        {
            await UpdateRibbonAndContextMenu();
        }

        // Base notification handling always runs, after any rebuild.
        await base.HandleAsync(notifications, cancellationToken);
    }

    protected async Task UpdateRibbonAndContextMenu()
    {
        // Since the number of templates can affect a button, we perform a full reload here.
        Buttons = await CreateButtonCollection();
        // The context menu gets a separately built collection instead of sharing the ribbon's
        // instance.
        UpdateContextMenu(await CreateButtonCollection());
    }
}

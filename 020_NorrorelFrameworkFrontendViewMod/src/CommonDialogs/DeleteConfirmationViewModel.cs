/*
 * Backs a dialog that checks a set of list objects of one domain type for incoming references
 * before deleting them, shows the references per object and deletes the ones allowed. The
 * constructor wraps each object in an EntityToDeleteRow keyed by Id. OnInitialized builds the
 * relation-type combobox form and the entities grid. OnViewLoaded then runs
 * SearchWhereReferencedAll, which fills ReferencesPerEntity and sets each row's CanBeDeleted.
 * Selecting a row builds a fresh references grid over that row's relations, filtered through
 * RelationTypeFilter. DeleteSelected asks for confirmation, deletes the deletable rows one by one
 * through the API and closes the dialog with the confirmation result.
 */
#nullable enable
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Delete;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Velopack; 
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;


namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class DeleteConfirmationViewModel : ViewModelBase
{
    private ApplicationSettings _appSettings;

    /// <summary>
    /// Relations found by the last reference search, keyed by entity Id. SearchWhereReferencedAll
    /// replaces the whole dictionary before each search, so results from an earlier run do not
    /// survive.
    /// </summary>
    private Dictionary<int, List<RefMapRelationDto>> _ReferencesPerEntity = new Dictionary<int, List<RefMapRelationDto>>();
    protected Dictionary<int, List<RefMapRelationDto>> ReferencesPerEntity
    {
        get { return _ReferencesPerEntity; }
        set
        {
            _ReferencesPerEntity = value;
            OnPropertyChanged(nameof(ReferencesPerEntity));
        }
    }

    private List<RefMapRelationDto> _References;

    protected List<RefMapRelationDto> References
    {
        get { return _References; }
        set
        {
            _References = value;
            OnPropertyChanged(nameof(References));
        }
    }

    /// <summary>
    /// The UserSetting for the layoutcontrol containing the display of the warning label and grid  
    /// </summary>
    public IControlUserSetting LayoutControlUserSetting
    {
        get { return _LayoutControlUserSetting; }
        set
        {
            _LayoutControlUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlUserSetting));
        }
    }

    private IControlUserSetting _LayoutControlUserSetting;

    public NorrorelUserSettingKey LayoutControlSettingKey
    {
        get { return _LayoutControlSettingKey; }
        set
        {
            _LayoutControlSettingKey = value;
            OnPropertyChanged(nameof(LayoutControlSettingKey));
        }
    }

    private NorrorelUserSettingKey _LayoutControlSettingKey;

    public NorrorelDomainType EntityDomainType
    {
        get { return _EntityDomainType; }
        set
        {
            // Change notifications are raised for the derived members as well.
            // EntityUserSettingCategory, DisplayToken and EntitiesToBeDeletedToken are computed
            // from the domain type, and bound views would otherwise keep their old values.
            _EntityDomainType = value;
            OnPropertyChanged(nameof(EntityUserSettingCategory));
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(EntitiesToBeDeletedToken));
            OnPropertyChanged(nameof(EntityDomainType));
        }
    }

    public NorrorelUserSettingCategory EntityUserSettingCategory => EntityDomainType.UserSettingCategory;

    private NorrorelDomainType _EntityDomainType;

    public NorrorelFormContext<DeleteConfirmationViewModel> RelationTypeFormContext
    {
        get { return _RelationTypeFormContext; }
        set
        {
            _RelationTypeFormContext = value;
            OnPropertyChanged(nameof(RelationTypeFormContext));
        }
    }

    private NorrorelFormContext<DeleteConfirmationViewModel>? _RelationTypeFormContext;

    private NorrorelGridContext<EntityToDeleteRow>? _EntitiesContext;

    public NorrorelGridContext<EntityToDeleteRow>? EntitiesContext
    {
        get { return _EntitiesContext; }
        set
        {
            _EntitiesContext = value;
            OnPropertyChanged(nameof(EntitiesContext));
        }
    }

    private NorrorelGridContext<RefMapRelationDto> _ReferencesContext;

    public NorrorelGridContext<RefMapRelationDto>? ReferencesContext
    {
        get { return _ReferencesContext; }
        set
        {
            _ReferencesContext = value;
            OnPropertyChanged(nameof(ReferencesContext));
        }
    }

    /// <summary>
    /// Holds one row per entity passed to the constructor, keyed by entity Id. ToDictionary throws
    /// if two entities share an Id. DeleteAll removes entries as they are deleted, so the
    /// dictionary shrinks to the rows still pending.
    /// </summary>
    public Dictionary<int, EntityToDeleteRow> EntitiesToDeleteDict { get; }

    private EntityToDeleteRow? _CurrentRow;

    public EntityToDeleteRow? CurrentRow
    {
        get { return _CurrentRow; }
        set
        {
            _CurrentRow = value;
            OnPropertyChanged(nameof(CurrentRow));
        }
    }

    private bool _DeleteConfirmed;

    public bool DeleteConfirmed
    {
        get { return _DeleteConfirmed; }
        set
        {
            _DeleteConfirmed = value;
            OnPropertyChanged(nameof(DeleteConfirmed));
        }
    }

    /// <summary>
    /// True only while no search or delete is running and at least one row passed the reference
    /// check, so it is false for an empty dictionary. Its change notification comes from the
    /// IsProcessing setter, which runs after each search ends, so new CanBeDeleted values show up
    /// at that point.
    /// </summary>
    public bool DeleteEnabled => !IsProcessing && EntitiesToDeleteDict.Values.Any(x => x.CanBeDeleted == true);
    public bool CancelEnabled => !IsProcessing;

    #region ListView/Filter/Combobox

    private string? _SelectedRelationTypeName;

    public string? SelectedRelationTypeName
    {
        get { return _SelectedRelationTypeName; }
        set
        {
            _SelectedRelationTypeName = value;
            OnPropertyChanged(nameof(SelectedRelationTypeName));
        }
    }

    private NorrorelFilter<RefMapRelationDto>? _RelationTypeFilter;

    public NorrorelFilter<RefMapRelationDto>? RelationTypeFilter
    {
        get { return _RelationTypeFilter; }
        set
        {
            _RelationTypeFilter = value;
            OnPropertyChanged(nameof(RelationTypeFilter));
        }
    }

    #endregion

    public override NorrorelImage Image => NorrorelImage.BestmixLogo;

    /// <summary>
    /// Joins the translated delete button text, a space and the plural domain type name lowered by
    /// the UI-language rule. For a plural name of Recipes, this gives the delete text followed by
    /// recipes in lower case.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => (NorrorelTranslateToken.Button_Delete.TokenTranslatedValue + " " + EntityDomainType.TranslateTokenPlural.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()).AsToken();

    public NorrorelTranslateToken EntitiesToBeDeletedToken => NorrorelTranslateToken.UILabel_EntitiesToBeDeleted.WithParams(EntityDomainType.TranslateTokenPlural.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization());

    public NorrorelTranslateToken ReferencedByToken
    {
        get { return _ReferencedByToken; }
        private set
        {
            _ReferencedByToken = value;
            OnPropertyChanged(nameof(ReferencedByToken));
        }
    }

    private NorrorelTranslateToken _ReferencedByToken;

    private WindowUserSetting _WindowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get { return _WindowUserSetting; }
        set
        {
            _WindowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    public Task Cancel()
    {
        return TryCloseAsync(null);
    }

    public DeleteConfirmationViewModel(NorrorelDomainType domainType, ITabManager? tabmanager, IEnumerable<IListObject> entities) : base()
    {
        // The domain type is set before Ensure.NotNull, but the entities are only enumerated after
        // the check. The application settings read here decide which version and status columns
        // CreateEntitiesContext keeps.
        EntityDomainType = domainType;
        Ensure.NotNull(entities);
        EntitiesToDeleteDict = entities.Select(x => new EntityToDeleteRow(x)).ToDictionary(x => x.Entity.Id);
        TabManager = tabmanager;

        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.DeleteConfirmation_Window, 800, 600);

        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Layout settings are stored per domain type. The key name is the domain type name, an
        // underscore and the shared layout key name, filed under the entity's setting category.
        LayoutControlSettingKey = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationLayoutControl.Name);
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(LayoutControlSettingKey);

        // Starts on Blocking, so the first view shows only relations that prevent deletion.
        // ApplyRelationTypeFilter must run after this assignment because it reads
        // SelectedRelationTypeName.
        SelectedRelationTypeName = NorrorelDeleteRelationType.Blocking.Name;
        CreateRelationTypeSelectionForm();
        CreateEntitiesContext();
        ApplyRelationTypeFilter();
    }

    public override async Task OnViewLoaded()
    {
        // Relies on OnInitialized having created EntitiesContext first.
        EntitiesContext!.Items = EntitiesToDeleteDict.Values;
        ReferencesContext = null;
        ReferencedByToken = NorrorelTranslateToken.Empty;
        // The references grid and its label are cleared before the search, so no relations from an
        // earlier run are shown while the search is in progress.
        await SearchWhereReferencedAll();
        // Clearing the selection first makes the next assignment a real change even when the first
        // row was already selected. The change handler then rebuilds the references grid from the
        // fresh search results.
        EntitiesContext.SelectedItem = null;
        EntitiesContext.SelectedItem = EntitiesToDeleteDict.Values.FirstOrDefault();
    }

    private void CreateEntitiesContext()
    {
        // Takes the field list of the domain type's lookup grid and rebinds each field through the
        // row's Entity property, after two result columns placed in front.
        var gridcontext = GridContextBuilder.CreateLookupEditContext(EntityDomainType.ListObjectType);

        var resultgrid = new NorrorelGridContext<EntityToDeleteRow>();
        resultgrid.SelectedItemChanged = EntitySelectedHandler;
        resultgrid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForDeleteConfirmationGrid(EntityDomainType));

        resultgrid.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.Image, x => x.Tooltip).WithWidthInPixels(60);
        resultgrid.AddFieldLabel(NorrorelTranslateToken.Field_ResultDetail,  x => x.Result).WithWidthInPixels(100);

        foreach (var gridcontextcolumn in gridcontext.GridFields)
        {
            // The version column is dropped when recipe versions are switched off in the
            // application settings.
            if (gridcontextcolumn.HeaderTokenName == NorrorelTranslateToken.Field_Version.Name && _appSettings.UseRecipeVersions == false) continue;
            // Recipes use their own status switch, and every other domain type uses the general
            // one.
            bool useStatus = EntityDomainType.Name == BestmixDomainType.Recipe.Name ? _appSettings.UseRecipeStatuses : _appSettings.UseStatuses;
            if (gridcontextcolumn.HeaderTokenName == BestmixToken.Field_Status.Name && useStatus == false) continue;
            // A field bound to Code becomes Entity.Code, because the grid rows are
            // EntityToDeleteRow wrappers rather than the list objects themselves.
            gridcontextcolumn.FieldOverrideBindingPath = nameof(EntityToDeleteRow.Entity) + "." + gridcontextcolumn.FieldBindingPath;
            resultgrid.GridFields.Add(gridcontextcolumn);
        }

        // Only list object types that implement IHasIsPrivate get the read-only Public checkbox
        // bound to Entity.IsPublic.
        if (typeof(IHasIsPrivate).IsAssignableFrom(EntityDomainType.ListObjectType))
        {
            resultgrid.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, nameof(EntityToDeleteRow.Entity) + ".IsPublic", false).WithIsOneWayBinding(true);
        }

        AddExtraFieldsToEntitiesGridContext(resultgrid);
        // The key is built the same way as the layout key, so each domain type keeps its own
        // column layout for this grid.
        var key = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationEntitiesGrid.Name);
        resultgrid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(key);

        EntitiesContext = resultgrid;
    }

    /// <summary>
    /// Hook for subclasses to add columns. It runs after the standard and Public columns and before
    /// the user settings are attached, and does nothing here.
    /// </summary>
    protected virtual void AddExtraFieldsToEntitiesGridContext(NorrorelGridContext<EntityToDeleteRow> ctx)
    {
        // We need to implement this method in subclasses
    }

    /// <summary>
    /// Runs on each selection change in the entities grid. A null row keeps the current references
    /// grid. Any other row disposes the previous references grid and builds a new one over that
    /// entity's list in ReferencesPerEntity.
    /// </summary>
    private async Task EntitySelectedHandler(EntityToDeleteRow? row)
    {
        await Task.CompletedTask;

        if (row == null) return;

        ReferencesContext?.Dispose();
        CurrentRow = row;

        var ctx = new NorrorelGridContext<RefMapRelationDto>();
        ctx.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.StatusImage, x => x.StatusToken).WithWidthInPixels(60);
        ctx.AddFieldImage(NorrorelTranslateToken.Field_Relation, x => x.Image, x => x.SourceDomainTypeName).WithWidthInPixels(60);
        ctx.AddFieldText(NorrorelTranslateToken.Field_Reason, x => x.Reason, false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_DetailInfo, x => x.RelationDisplay);
        ctx.Items = ReferencesPerEntity.GetValueForKey(row.Entity.Id);
        ctx.IsMultiSelect = false;
        // The filter is read through a delegate rather than copied now, so changing the relation
        // type in the combobox affects this grid without rebuilding it.
        ctx.DynamicFixedFilter = () => RelationTypeFilter!;

        var key = NorrorelUserSettingKey.GetOrCreateKey(EntityUserSettingCategory, EntityDomainType.Name + "_" + NorrorelUserSettingKey.DeleteConfirmationRelationsGrid.Name);
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(key);

        // The Delete menu entry is enabled only when the selected relation can be deleted through
        // a nested dialog, and it runs DeleteReference.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete, CommandBuilder.CreateAsync(DeleteReference, _ => ctx.SelectedItem?.CanDeleteViaSubDialog == true), null));
        ReferencesContext = ctx;
        // Uses CurrentRow, which was just assigned above, so the label names the entity that is
        // now selected.
        ReferencedByToken = NorrorelTranslateToken.UILabel_EntityIsReferencedBy.WithParams(EntityDomainType.DisplayValue, CurrentRow.Entity.DisplayValue);
    }

    /// <summary>
    /// Opens a nested confirmation dialog for the object that holds the selected reference, using
    /// only the first selected item. If the nested dialog reports a deletion, the reference search
    /// runs again for all entities. The same row is then reselected through null, so the references
    /// grid is rebuilt without the removed relation.
    /// </summary>
    private async Task DeleteReference(object? arg)
    {
        if (arg is IEnumerable<RefMapRelationDto> arg2 && arg2.First() is RefMapRelationDto refMap)
        {
            if (refMap.SourceListObject is IListObject sourceObject)
            {
                var domainType = sourceObject.GetMappedDomainType();
                // The nested dialog works on the source object's own domain type, not on this
                // dialog's type.
                var vm = new DeleteConfirmationViewModel(domainType, TabManager, [sourceObject]);
                var deleted = await DialogProvider.ShowWindow(vm, true, this);
                if (deleted)
                {
                    var row = EntitiesContext!.SelectedItem;
                    EntitiesContext.SelectedItem = null;
                    await SearchWhereReferencedAll();
                    EntitiesContext.SelectedItem = row;
                }
            }
        }
    }

    /// <summary>
    /// Builds a combobox over every NorrorelDeleteRelationType, showing each display value and
    /// storing its Name in SelectedRelationTypeName. Clearing and null input are turned off, so a
    /// relation type always stays selected.
    /// </summary>
    private void CreateRelationTypeSelectionForm()
    {
        var ctx = new NorrorelFormContext<DeleteConfirmationViewModel>();

        var relationtypectx = GridContextBuilder.CreateComboBoxContext(() => NorrorelDeleteRelationType.GetAll(), null, x => x.DisplayValue, x => x.Name);
        ctx.AddFieldLookupedit<string?>(NorrorelTranslateToken.UILabel_Show, vm => vm.SelectedRelationTypeName, relationtypectx, DisplayWidth.Medium, RelationTypeChanged)
                .WithHideClear(true)
                .WithAllowNullInput(false)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.BestmixLogo, NorrorelTranslateToken.Field_ShowRelations,
                    NorrorelTranslateToken.Field_ShowRelationsInfo, this));

        ctx.Entity = this;
        RelationTypeFormContext = ctx;
    }

    /// <summary>
    /// Called by the form when the combobox value changes. It stores the new name and rebuilds the
    /// filter from it.
    /// </summary>
    private async Task RelationTypeChanged(string? arg)
    {
        await Task.CompletedTask;
        SelectedRelationTypeName = arg;
        ApplyRelationTypeFilter();
    }

    /// <summary>
    /// Maps the chosen name to a filter. All gives no filter at all, CascadeDelete keeps relations
    /// with IsCascadeDelete true, Blocking keeps IsBlocked true and NonBlocking keeps IsBlocked
    /// false. A name matching none of these yields a filter with no fields.
    /// </summary>
    private void ApplyRelationTypeFilter()
    {
        // Resetting to null first means choosing All leaves no filter from an earlier choice
        // behind.
        RelationTypeFilter = null;

        if (SelectedRelationTypeName == NorrorelDeleteRelationType.All.Name) return;
        
        var filt = new NorrorelFilter<RefMapRelationDto>();
        if (SelectedRelationTypeName == NorrorelDeleteRelationType.CascadeDelete.Name)
        {
            filt.AddFilterField(NorrorelBooleanOperator.And, x => x.IsCascadeDelete, NorrorelFilterOperator.Equals, true);
        }

        if (SelectedRelationTypeName == NorrorelDeleteRelationType.Blocking.Name)
        {
            filt.AddFilterField(NorrorelBooleanOperator.And, x => x.IsBlocked, NorrorelFilterOperator.Equals, true);
        }
        else if (SelectedRelationTypeName == NorrorelDeleteRelationType.NonBlocking.Name)
        {
            filt.AddFilterField(NorrorelBooleanOperator.And, x => x.IsBlocked, NorrorelFilterOperator.Equals, false);
        }

        RelationTypeFilter = filt;
    }

    /// <summary>
    /// Runs the reference check for every row in turn and updates the busy text with the entity
    /// name, the number done and the number left. With three rows, the second message shows 1 done
    /// and 2 remaining. ReferencesPerEntity is replaced at the start, so rows the loop has not
    /// reached yet have no entry while it runs.
    /// </summary>
    protected virtual async Task SearchWhereReferencedAll()
    {
        // IsProcessing disables Delete and Cancel during the search. The progress bar stays off
        // here, unlike in DeleteAll, which turns it on.
        IsProcessing = true;
        ShowProgressBar = false;
        ReferencesPerEntity = new Dictionary<int, List<RefMapRelationDto>>();

        using (new BusyIndicator(this, EntitiesContext!, ReferencesContext!))
        {
            int counter = 0;
            int totalcount = EntitiesToDeleteDict.Values.Count();
            foreach (var row in EntitiesToDeleteDict.Values)
            {
                var message = NorrorelTranslateToken.CheckingPermissionsProgress.WithParams(row.Entity.DisplayValue, counter, totalcount - counter);
                EntitiesContext!.BusyStatus.DisplayToken = message;

                await SearchWhereReferencedSingle(row);
                counter++;
            }

            // set list-items of "included" productionorders that are blocked to the main productionorder that is blocked
            if (ReferencesPerEntity.Values.SelectMany(x => x).Any(x => x.IsBlocked && x.IsBlockedByDeleteAction && !x.IsBlockedByCascadeDelete && !x.IsBlockedBySecurity &&
                x.SourceDomainTypeName == BestmixDomainType.ProductionOrder.Name))
            {
                await DeleteConfirmationViewModelHelper.MapIncludedProductionOrdersToMainProductionOrders(EntityDomainType, ReferencesPerEntity, ApiClient);
            }
        }
        // These resets run after the using block, so the busy indicator ends before Delete and
        // Cancel are enabled again.
        IsProcessing = false;
        ShowProgressBar = false;
        ElapsedTime = string.Empty;
    }

    // Collects all RefMaps where this entity is referenced from
    protected virtual async Task SearchWhereReferencedSingle(EntityToDeleteRow row, List<RefMapRelationDto>? customRelations = null)
    {
        // Gathers the entity's direct relations and adds the relations reached through each
        // cascade chain. It then drops repeated cascade entries, decides CanBeDeleted and stores
        // the sorted list under the entity Id.
        var entity = row.Entity;

        var result = await GetRefMapRelationsForEntity(entity.GetTypedId());

        // add recursively
        var cascadedeletes = result.Where(x => x.IsCascadeDelete).ToList();
        // Loops over a snapshot because result grows inside the loop. The appended results are not
        // expanded again here, since GetCascadedRefMapRelationsRecursive already walks the deeper
        // levels.
        foreach (var refmap in cascadedeletes)
        {
            result.AddRange(await GetCascadedRefMapRelationsRecursive(refmap));
        }

        // remove cascade deletes of the same entity
        var processedEntities = new HashSet<NorrorelTypedId>();
        // Keeps only the first cascade relation per source entity. For example, if two cascade
        // relations share source type and source id 7, only the earlier one stays. Non-cascade
        // relations are never removed here.
        foreach (var refmap in result.Where(x => x.IsCascadeDelete).ToList())
        {
            var typedId = NorrorelTypedId.Create(refmap.SourceDomainTypeName, refmap.SourceEntityId);
            if (processedEntities.Contains(typedId))
                result.Remove(refmap);
            else
                processedEntities.Add(typedId);
        }

        // Custom relations are appended after the duplicate removal, so that step never removes
        // them.
        if (!customRelations.IsNullOrEmpty())
            result.AddRange(customRelations);

        // Very special case where an object can overrule reference checks
        if (entity is ICanOverruleDeleteRelation overruler && overruler.DeleteRelationsAreOverruled == true)
        {
            // The overrule entry is inserted at index 0 before sorting. The row cannot be deleted
            // regardless of permission or blocking.
            result.Insert(0, new RefMapRelationDto(overruler));
            row.CanBeDeleted = false;
        }
        else
        {
            // A row is deletable only with delete permission on the entity and no blocked relation
            // in the combined list, including cascaded ones.
            row.CanBeDeleted = Permissions.HasDataPermission(row.Entity, EntityPermission.Delete)
                                && result.Any(x => x.IsBlocked) == false;
        }

        row.NumCascadedDeleteEntities = result.Count(x => x.IsCascadeDelete == true);
        row.NumNonCascadeDeleteRelations = result.Count(x => x.IsCascadeDelete == false);

        // sort
        result = result.OrderByDescending(x => x.IsCascadeDelete).ThenByDescending(x => x.IsBlocked).ToList();

        // Cascade deletes come first in the sorted list, and within each group blocked relations
        // come before unblocked ones. Each search overwrites the entry for this Id.
        ReferencesPerEntity[entity.Id] = result;
    }

    /// <summary>
    /// Pages through the server search. Each call sends the previous progress info back, and the
    /// loop repeats until the server marks the info finished. The relations from each answer are
    /// collected, then cleared from the info together with its counters, so they are not sent back
    /// on the next call.
    /// </summary>
    private async Task<List<RefMapRelationDto>> GetRefMapRelationsForEntity(NorrorelTypedId typedId)
    {
        var result = new List<RefMapRelationDto>();
        var domainType = typedId.DomainType;

        // The handler is given accessors for ProgressPercentage and CurrentProgressInfo. Its
        // LongRunningTaskId is copied into the request info below.
        using var handler = new ProgressNotificationHandler(this, () => ProgressPercentage, null, null, () => CurrentProgressInfo);

        var info = new Delete.SearchWhereReferencedProgressInfo(domainType, typedId.Id);
        info.LongRunningTaskId = handler.LongRunningTaskId;

        while (!info.IsFinished)
        {
            info = (await ApiClient.ExecuteFunction(NorrorelApiFunction.SearchWhereReferencedBeforeDelete, domainType, typedId.Id, new FunctionArgument().WithJsonObject((object)info), handler)).Result.Json.FromJson<Delete.SearchWhereReferencedProgressInfo>();
            result.AddRange(info.RefMapRelations);
            info.RefMapRelations = new List<RefMapRelationDto>();
            info.NumberOfBlockingReferences = info.NumberOfNonBlockingReferences = 0;
        }

        return result;
    }

    /// <summary>
    /// Follows a cascade chain depth first from the source entity of parentRefmap. It adds each
    /// cascade relation of that entity followed by that relation's own subtree. The shared
    /// processedEntities set is passed down, so an entity already visited returns an empty list.
    /// </summary>
    private async Task<List<RefMapRelationDto>> GetCascadedRefMapRelationsRecursive(RefMapRelationDto parentRefmap, HashSet<NorrorelTypedId>? processedEntities = null)
    {
        if (processedEntities == null)
            processedEntities = new HashSet<NorrorelTypedId>();

        var result = new List<RefMapRelationDto>();

        var targetEntityId = NorrorelTypedId.Create(parentRefmap.SourceDomainTypeName, parentRefmap.SourceEntityId);
        // Stops cycles in cascade chains. The set is passed down to recursive calls and filled
        // here with each visited entity.
        if (processedEntities.Contains(targetEntityId))
        {
            return result;
        }
        processedEntities.Add(targetEntityId);

        var parentRefmaps = await GetRefMapRelationsForEntity(targetEntityId);

        foreach (var refmap in parentRefmaps.Where(x => x.IsCascadeDelete))
        {
            result.Add(refmap);
            var subresult = await GetCascadedRefMapRelationsRecursive(refmap, processedEntities);
            result.AddRange(subresult);
        }
        // When the cascaded entity has any blocked relation, the parent relation object is
        // flagged. That object is already in the caller's result list, so the flag shows up there.
        if (parentRefmaps.Any(x => x.IsBlocked))
        {
            parentRefmap.IsBlockedByCascadeDelete = true;

            // True only when every blocked relation of the cascaded entity points from an entity
            // to itself, with source type and id equal to target type and id. For example, blocked
            // relations A5 to A5 and B3 to A5 give false.
            parentRefmap.IsCascadeBlockedByWorkingCopy = parentRefmaps.Where(x => x.IsBlocked).All(x => x.SourceDomainTypeName == x.TargetDomainTypeName && x.SourceEntityId == x.TargetEntityId);
        }

        return result;
    }



    // The following section handles deletions

    private double _ProgressPercentage;

    /// <summary>
    /// Handed to ProgressNotificationHandler as an accessor by both the reference search and
    /// DeleteSingle. DeleteAll resets it to 0 before each entity.
    /// </summary>
    public double ProgressPercentage
    {
        get { return _ProgressPercentage; }
        set
        {
            _ProgressPercentage = value;
            OnPropertyChanged(nameof(ProgressPercentage));
        }
    }

    private bool _ShowProgressBar;

    public bool ShowProgressBar
    {
        get { return _ShowProgressBar; }
        set
        {
            _ShowProgressBar = value;
            OnPropertyChanged(nameof(ShowProgressBar));
        }
    }

    /// <summary>
    /// Starts as 0s and is cleared to empty when a search or delete ends. CurrentProgressInfo fills
    /// it in while progress is reported.
    /// </summary>
    private string _ElapsedTime = "0s";
    public string ElapsedTime
    {
        get { return _ElapsedTime; }
        set
        {
            _ElapsedTime = value;
            OnPropertyChanged(nameof(ElapsedTime));
        }
    }

    private bool _IsProcessing;

    public bool IsProcessing
    {
        get { return _IsProcessing; }
        set
        {
            _IsProcessing = value;
            OnPropertyChanged(nameof(DeleteEnabled));
            OnPropertyChanged(nameof(CancelEnabled));
            OnPropertyChanged(nameof(IsProcessing));
        }
    }

    /// <summary>
    /// The getter always returns an empty string. The setter parses the assigned JSON as
    /// DeleteProgressInfo to build ElapsedTime. For example, 120 total, 30 remaining and 12 seconds
    /// give 90/120 in 12.0 sec., using the current culture's decimal separator.
    /// </summary>
    public string CurrentProgressInfo
    {
        get { return string.Empty; }
        set
        {
            // A null or unparsable value leaves ElapsedTime unchanged, because any parsing
            // exception is swallowed here.
            try
            {
                var progress = value?.FromJson<DeleteProgressInfo>();
                if (progress != null)
                {
                    ElapsedTime = $"{progress.TotalNumberOfReferences - progress.RemainingNumberOfReferences}/{progress.TotalNumberOfReferences} in {progress.DurationInSeconds:F1} sec.";
                }
            }
            catch { }
            OnPropertyChanged(nameof(CurrentProgressInfo));
        }
    }

    /// <summary>
    /// Because the method is async void, callers cannot await it. The dialog closes with true only
    /// when the user confirmed, and stays open after a cancel.
    /// </summary>
    public async void DeleteSelected()
    {
        await DeleteAll();
        if (DeleteConfirmed) await TryCloseAsync(DeleteConfirmed);
    }

    public virtual bool GetConfirmationFromWarningMessage()
    {
        // Returns true only when the message box result equals true, so a null result counts as a
        // cancel.
        return DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_DeleteMultiConfirmation.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
            NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
             MsgBoxButton.OkCancel, MsgBoxImage.Warning) == true;
    }

    public virtual async Task DeleteAll()
    {
        // Only rows whose CanBeDeleted is true are picked, and they are picked before the question
        // is asked. Rows blocked by the reference check are therefore never sent to the API.
        var entities = EntitiesToDeleteDict.Values.Where(x => x.CanBeDeleted == true).Select(x => x.Entity).ToList();
        DeleteConfirmed = GetConfirmationFromWarningMessage();
        if (DeleteConfirmed == false) return;

        IsProcessing = true;
        ShowProgressBar = true;

        using (new BusyIndicator(this, EntitiesContext!, ReferencesContext!))
        {
            int counter = 0;
            int totalcount = entities.Count();
            foreach (var entity in entities.ToList())
            {
                // Progress values are reset for each entity, so the bar and the text start fresh
                // for every deletion.
                ProgressPercentage = 0;
                ElapsedTime = string.Empty;

                var message = NorrorelTranslateToken.DeleteProgress.WithParams(entity.DisplayValue, counter, totalcount - counter);
                EntitiesContext!.BusyStatus.DisplayToken = message;
                ReferencesContext!.BusyStatus.DisplayToken = message;
                await DeleteSingle(entity);
                // A row is removed only after DeleteSingle returns. If a deletion throws, the rows
                // already deleted are gone while the failing row and the ones after it remain.
                EntitiesToDeleteDict.Remove(entity.Id);
                counter++;
            }
        }
        IsProcessing = false;
        ShowProgressBar = false;
        ElapsedTime = string.Empty;
    }

    /// <summary>
    /// Production orders go through a dedicated API function in a single call, and a failed result
    /// becomes a NorrorelException carrying the server's reason. Other domain types call
    /// ApiClient.Delete repeatedly, passing back the returned progress info until it reports
    /// finished.
    /// </summary>
    protected virtual async Task DeleteSingle(IListObject entity, bool blockNotification = false)
    {
        var domainType = entity.GetMappedDomainType();
        using var handler = new ProgressNotificationHandler(this, () => ProgressPercentage, null, null, () => CurrentProgressInfo);

        var info = new Delete.DeleteProgressInfo(domainType, entity.Id)
        {
            BlockNotification = blockNotification
        };
        info.LongRunningTaskId = handler.LongRunningTaskId;

        // use special function for deleting productionorders: checks many prerequisities
        if (domainType.Name == BestmixDomainType.ProductionOrder.Name)
        {
            var result = await ApiClient.ExecuteFunction(ApiFunction.DeleteProductionOrder, BestmixDomainType.ProductionOrder, entity.Id, null, null);
            if (result.Success)
            {
                info.IsFinished = true;
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, result.ReasonFailure!);
            }
            return;
        }

        while (!info.IsFinished)
        {
            info = await ApiClient.Delete(domainType, entity.Id, info);
        }
    }
}

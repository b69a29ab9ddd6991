/*
 * Shows, in a dialog, which entities refer to a given list object and lets the user follow those
 * references. The constructor sets up the history and the async command, and OnInitialized then
 * loads references for the starting entity. Each ShowReferences call adds the entity to History if
 * it is new, replaces ReferencesContext with a fresh grid context, and fills it from the
 * SearchWhereReferenced API call while a busy indicator is shown. Double-clicking a row repeats
 * this for that row's source object. The Edit menu item opens the selected source object in an
 * edit tab and, for a newly created tab, closes the dialog.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class SearchWhereReferencedDialogViewModel : DialogViewModelBase
{
    private readonly IListObject _entity;
    /// <summary>
    /// Entities visited in this dialog, in the order first shown; the Contains check keeps each one
    /// in the list once.
    /// </summary>
    private ObservableCollection<IListObject> _history;
    private NorrorelGridContext<RefMap> _referencesContext;
    private ICommand _showReferencesCommand;
    public ObservableCollection<IListObject> History { get => _history; set { _history = value; OnPropertyChanged(nameof(History)); } }
    public NorrorelGridContext<RefMap> ReferencesContext { get => _referencesContext; set { _referencesContext = value; OnPropertyChanged(nameof(ReferencesContext)); } }
    public ICommand ShowReferencesCommand { get => _showReferencesCommand; set { _showReferencesCommand = value; OnPropertyChanged(nameof(ShowReferencesCommand)); } }
    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.FromText($"{_entity}'");

    public SearchWhereReferencedDialogViewModel(IListObject entity, ITabManager tabmanager)
    {
        _entity = entity;
        History = new ObservableCollection<IListObject>();
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.ShowWhereReferenced_Dialog, 800, 600);
        UseModernStyle = false;

        // The command parameter is cast to IListObject, so any other parameter type throws
        // InvalidCastException when the command runs.
        ShowReferencesCommand = CommandBuilder.CreateAsync(e => ShowReferences((IListObject)e));
        TabManager = tabmanager;
        UseModernStyle = false;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The first load starts only after base initialization has completed.
        await ShowReferences(_entity);
    }

    private async Task ShowReferences(IListObject entity)
    {
        // Revisiting an entity already in History adds nothing, but the grid is still rebuilt and
        // reloaded for it.
        if (!History.Contains(entity))
        {
            History.Add(entity);
        }

        // A new context is built on every call, so the previous rows, selection and handlers are
        // replaced rather than changed in place.
        var referencesContext = new NorrorelGridContext<RefMap>();
        referencesContext.AddFieldImage(NorrorelTranslateToken.Field_ItemType, x => x.TargetDomainTypeImage);
        // Drill-down: double-clicking a row whose source is entity B reloads the grid with the
        // references to B and appends B to History.
        referencesContext.RowDoubleClicked = reference => ShowReferences(reference.SourceListObject);
        // Edit reads ReferencesContext.SelectedItem when it is clicked; with no selection,
        // EditEntity receives null and returns.
        referencesContext.ContextMenuItems =
        [
            new NorrorelMenuButton(
                NorrorelTranslateToken.Button_Edit,
                NorrorelImage.Edit,
                CommandBuilder.CreateAsync(() => EditEntity(ReferencesContext.SelectedItem?.SourceListObject)),
                () => true)
        ];

        // Set before the busy indicator is created, so the indicator and the view both use the new
        // context.
        ReferencesContext = referencesContext;
        
        // Disposing the indicator ends the busy state even when the API call throws.
        using (new BusyIndicator(this, ReferencesContext))
        {
            var result = await ApiClient.ExecuteFunction(
                NorrorelApiFunction.SearchWhereReferenced, 
                entity.GetMappedDomainType(), 
                entity.Id);
            
            var references = result.Result.Json.FromJson<List<RefMap>>();
            
            // Fetch FK-lists for the entities that have references
            if (references != null)
            {
                var sourceTypes = references.Select(x => x.GetSourceDomainType().Name).Distinct();
                IList<IEnumerable<IListObject>> fkLists = new List<IEnumerable<IListObject>>();

                foreach (var type in sourceTypes)
                {
                    fkLists.Add(await ApiClient.GetListObjects(NorrorelDomainType.GetByName(type).ListObjectType));
                }
            }
            
            // Sorting by source type name groups the rows by type; a null deserialization result
            // leaves Items null.
            ReferencesContext.Items = references?.OrderBy(x => x.GetSourceDomainType().Name).ToList();
        }
    }

    protected async Task EditEntity(IListObject? dto)
    {
        if (dto == null) return;
        // The subtype is passed only when the object implements IHasDomainSubType; otherwise it is
        // null.
        await EditEntity(dto.GetMappedDomainType(), dto.Id, (dto as IHasDomainSubType)?.DomainSubType);
    }
    
    protected async Task EditEntity(NorrorelDomainType t, int id, NorrorelDomainSubType subtype)
    {
        // An id of 0 skips the lookup for an existing edit tab and always creates a new view
        // model.
        IEditViewModel vm = id != 0 ? TabManager.GetEditTab(t.DomainObjectType, id) as IEditViewModel : null;

        if (vm != null)
        {
            // An existing tab is only brought forward; the dialog stays open and the entity is not
            // reloaded.
            await TabManager.OpenTab(vm);

            return;
        }

        vm = ViewModelFactory.CreateEditViewModel(t.DomainObjectType, TabManager);
        
        await TabManager.OpenTab((INorrorelViewModel)vm, t, id);
        
        var dialog = WrapperParent;
        
        // The dialog is closed after the new tab is opened but before the entity is loaded into
        // it.
        await dialog.TryCloseAsync();

        // The new view model must implement IManagesEntity, otherwise this cast throws
        // InvalidCastException.
        await ((IManagesEntity)vm).OpenEntity(id);
    }
}

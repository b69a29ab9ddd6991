/*
 * Edits how an entity that implements IHasNutrientSelectionTableSelection picks nutrient selection
 * tables, either one table at a time or by whole folders, inside a parent view model that supplies
 * the entity, access rights, dialogs, user settings and function execution. Build constructs the
 * instance and then, in a fixed order, creates the option form, the plus button and both grids,
 * picks the active grid and clears a default table whose folder is not selected. The selection
 * type field decides which plus button and which grid are exposed. The mandatory checkbox and the
 * selection type together decide whether the default-table lookup is shown. Per-table additions,
 * removals and default flags go through API functions on the parent entity, while folder changes
 * edit the entity's folder id collection directly and then refresh the candidate default tables.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Helpers;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.ViewModels.Management.Common;

/// <summary>
/// The constructor casts the parent's entity to IHasNutrientSelectionTableSelection, so the parent
/// must hold an entity of that kind; the parent's HasAccessUpdate, DialogProvider,
/// UserSettingsService and ExecuteFunction are used throughout.
/// </summary>
public sealed class NutrientSelectionTableSelectionValueViewModel<TParentViewModel> : ViewModelBase, IDisposable where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
    private IHasNutrientSelectionTableSelection _entity;

    public IHasNutrientSelectionTableSelection Entity
    {
        get => _entity;
        set
        {
            // Skips the notification when the same value is assigned, so bindings are not
            // refreshed without a change; the other properties follow the same pattern.
            if (Equals(_entity, value)) return;

            _entity = value;

            OnPropertyChanged();
        }
    }



    private NorrorelMenuItemCollection _buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) return;

            _buttons = value;

            OnPropertyChanged();
        }
    }

    private INorrorelGridContext _nstGridContext;

    /// <summary>
    /// This is the grid the view binds to. SetCurrentNstGridContext points it at one of the two
    /// private grid contexts below, depending on the entity's selection type.
    /// </summary>
    public INorrorelGridContext NstGridContext
    {
        get => _nstGridContext;
        private set
        {
            if (Equals(_nstGridContext, value)) return;

            _nstGridContext = value;

            OnPropertyChanged();
        }
    }




    /// <summary>
    /// Both grids are created once in Build and kept. Switching the selection type only swaps which
    /// one NstGridContext exposes, so neither grid is rebuilt.
    /// </summary>
    private NorrorelGridContext<NutrientSelectionTableSelectionValue> _nutrientSelectionTableGridContext;
    private NorrorelGridContext<IListObject> _nutrientSelectionTableFolderGridContext;



    private NorrorelFormContext<IHasNutrientSelectionTableSelection> _optionFormContext;

    public NorrorelFormContext<IHasNutrientSelectionTableSelection> OptionFormContext
    {
        get => _optionFormContext;
        private set
        {
            if (Equals(_optionFormContext, value)) return;

            _optionFormContext = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds the cached tables whose FolderId is among the entity's selected folder ids. It is
    /// recomputed after folders are added or removed, so the default lookup only offers tables from
    /// selected folders.
    /// </summary>
    private List<ListNutrientSelectionTable> _possibleDefaultNutrientSelectionTables;

    public List<ListNutrientSelectionTable> PossibleDefaultNutrientSelectionTables
    {
        get => _possibleDefaultNutrientSelectionTables;
        private set
        {
            if (Equals(_possibleDefaultNutrientSelectionTables, value)) return;

            _possibleDefaultNutrientSelectionTables = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Mirrors the entity flag so the default-table lookup can read it through
    /// WithDynamicIsRequired.
    /// </summary>
    private bool _mandatoryNST;

    public bool MandatoryNST
    {
        get => _mandatoryNST;
        set
        {
            if (_mandatoryNST == value) return;

            _mandatoryNST = value;

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only when the selection is mandatory and the type is per folder. For example, mandatory
    /// with type per table gives false, which hides the default lookup.
    /// </summary>
    private bool _defaultNstVisible;

    public bool DefaultNstVisible
    {
        get => _defaultNstVisible;
        set
        {
            if (_defaultNstVisible == value) return;

            _defaultNstVisible = value;

            OnPropertyChanged();
        }
    }

    private readonly TParentViewModel _parentViewModel;
    /// <summary>
    /// Separate setting keys give the per-table grid and the folder grid their own stored grid
    /// settings.
    /// </summary>
    private readonly NorrorelUserSettingKey _userSettingKeyPerNst;
    private readonly NorrorelUserSettingKey _userSettingKeyPerFolder;

    /// <summary>
    /// Built once from the related domain type's translated name and reused as the text of the
    /// information dialog.
    /// </summary>
    private readonly NorrorelTranslateToken _tokenInfoNST;




    /// <summary>
    /// Private so that instances only come from Build. The constructor copies state from the parent
    /// entity and sets _tokenInfoNST, which CreateOptionCtx reads afterwards.
    /// </summary>
    private NutrientSelectionTableSelectionValueViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKeyPerNst, NorrorelUserSettingKey userSettingKeyPerFolder)
    {
        this._parentViewModel = viewModel;
        this._userSettingKeyPerNst = userSettingKeyPerNst;
        _userSettingKeyPerFolder = userSettingKeyPerFolder;

        Entity = _parentViewModel.Entity.Cast<IHasNutrientSelectionTableSelection>();

        // Example: MandatoryNST true and NstSelectionTypeName equal to the PerFolder name gives
        // true; any other type name gives false.
        DefaultNstVisible = Entity.MandatoryNST && Entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name;
        MandatoryNST = Entity.MandatoryNST;
        _tokenInfoNST = BestmixToken.Field_InfoNST.WithParams(Entity.RelatedDomainType.TranslateToken.TokenTranslatedValue);
    }

    public static NutrientSelectionTableSelectionValueViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKeyPerNst, NorrorelUserSettingKey userSettingKeyPerFolder)
    {
        var vm = new NutrientSelectionTableSelectionValueViewModel<TParentViewModel>(viewModel, userSettingKeyPerNst, userSettingKeyPerFolder);

        // CreateOptionCtx needs the token set in the constructor. SetCurrentNstGridContext must
        // come after both grids exist, or NstGridContext would be assigned a null field.
        vm.CreateOptionCtx();
        vm.CreateButtons();
        vm.CreateNutrientSelectionTableGridContext();
        vm.CreateNutrientSelectionTableFolderGridContext();
        vm.SetCurrentNstGridContext();
        // Runs last and clears a stored default whose table lies outside the selected folders.
        vm.ValidateDefaultNutrientSelectionTable();

        return vm;
    }



    /// <summary>
    /// Builds the option form: a selection type lookup, the mandatory checkbox with an information
    /// dialog, and a default-table lookup whose visibility and requiredness are read from
    /// DefaultNstVisible and MandatoryNST each time they are evaluated.
    /// </summary>
    private void CreateOptionCtx()
    {
        var optionFormContext = new NorrorelFormContext<IHasNutrientSelectionTableSelection>();

        // One information dialog view model is shared by the checkbox's info command and the
        // checkbox callback, which resets its token.
        var iviewModel = new FieldInformationDialogViewModel(_parentViewModel.Image, BestmixToken.Field_InformationNST, _tokenInfoNST);

        UpdateInformationVM(iviewModel);

        optionFormContext.AddFieldEnumLookup(BestmixToken.Field_Selection, x => x.NstSelectionTypeName, NorrorelEnum.GetAll<BestmixNstSelectionType>(), OnNstSelectionTypeChanged, Norrorel.Framework.Enums.DisplayWidth.Auto);


        optionFormContext.AddFieldCheckBox(BestmixToken.Field_MandatoryNST, x => x.MandatoryNST, (arg) =>
            {
                // Visibility is computed from the new checkbox value arg together with the current
                // selection type name.
                DefaultNstVisible = arg && Entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name;
                UpdateInformationVM(iviewModel);

                // Set after visibility because the lookup's required state is read from this
                // property.
                MandatoryNST = arg;

                return Task.CompletedTask;
            })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(iviewModel, this));

        // The lookup offers PossibleDefaultNutrientSelectionTables with nstFilter applied, which
        // keeps only tables whose IsPublic equals true.
        var possibleNutrientSelectionTables = ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>();

        var nstFilter = new NorrorelFilter<ListNutrientSelectionTable>(x => x.IsPublic, NorrorelFilterOperator.Equal, true);

        PossibleDefaultNutrientSelectionTables =
            possibleNutrientSelectionTables.Where(x => Entity.NutrientSelectionTableFolders.EntityIds.Contains(x.FolderId)).ToList();

        // The chosen table is written back through DefaultNstSelected, which stores only its id on
        // the entity.
        optionFormContext.AddFieldForeignKeyLookup(null, this,
                BestmixToken.UiLabel_SelectDefaultNutrientSelectionTable, x => x.DefaultNutrientSelectionTable, () =>
                    PossibleDefaultNutrientSelectionTables,
                () => nstFilter, null, arg => DefaultNstSelected(arg), synchronizeSingleSelectFromListWithLookupSelectedItem: false)
            .WithIndentation(25)
            .WithDynamicIsVisible(() => DefaultNstVisible)
            .WithDynamicIsRequired(() => MandatoryNST);


        OptionFormContext = optionFormContext;

        optionFormContext.Entity = Entity;
    }

    private Task DefaultNstSelected(ListNutrientSelectionTable arg)
    {
        // A null argument clears the default id.
        Entity.DefaultNutrientSelectionTableId = arg?.Id;

        return Task.CompletedTask;
    }

    private Task OnNstSelectionTypeChanged(string arg)
    {
        // Set first because the visibility check and SetCurrentNstGridContext both read
        // NstSelectionTypeName from the entity.
        Entity.NstSelectionTypeName = arg;

        DefaultNstVisible = Entity.MandatoryNST && Entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name;

        // The plus button is rebuilt so that it picks tables or folders to match the new mode.
        CreateButtons();
        SetCurrentNstGridContext();

        return Task.CompletedTask;
    }

    private void UpdateInformationVM(FieldInformationDialogViewModel vm)
    {
        // Called at creation and on every checkbox change, always with the same token.
        vm.DialogInfoToken = _tokenInfoNST;
    }



    private void CreateButtons()
    {
        NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

        // The collection holds exactly one button. The table picker is used only for the per-table
        // type; any other type gets the folder picker.
        buttons.Add(Entity.NstSelectionType == BestmixNstSelectionType.PerNutrientSelectionTable ? CreateNstPlusButton() : CreateNstFolderPlusButton());


        Buttons = buttons;
    }


    /// <summary>
    /// Selected public tables are sent as one id list to the add function on the parent entity. The
    /// per-table grid reads Entity.NutrientSelectionTables on demand.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateNstPlusButton()
    {
        NorrorelTranslateToken tokenTitle = BestmixToken.UiLabel_AddNutrientSelectionTable;

        var selectViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
                              .Create<ListNutrientSelectionTable>();

        selectViewModel.Filter = new NorrorelFilter<ListNutrientSelectionTable>(x => x.IsPublic, NorrorelFilterOperator.Equal,
            true);

        selectViewModel.EntitiesSelected += 
            async (_, args) => await ExecuteFunction(ApiFunction.AddNutrientSelectionTableToNutrientSelectionTableCollection, _parentViewModel.Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

        return NorrorelPlusButtonBuilder.Create(tokenTitle, selectViewModel);
    }

    /// <summary>
    /// Offers only folders whose DomainTypeName equals the NutrientSelectionTable type name. Chosen
    /// folders are added to the entity locally, without an API call, and the candidate default
    /// tables are then recomputed.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateNstFolderPlusButton()
    {
        NorrorelTranslateToken tokenTitle = BestmixToken.UiLabel_AddNutrientSelectionTable;

        var selectViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListFolder>();

        selectViewModel.Filter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(NutrientSelectionTable));

        selectViewModel.EntitiesSelected += (_, args) =>
        {
            AddNutrientSelectionTableFolderToNutrientSelectionTableFolderCollection(args.Entities);

            var possibleNutrientSelectionTables = ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>();

            PossibleDefaultNutrientSelectionTables =
                possibleNutrientSelectionTables.Where(x => Entity.NutrientSelectionTableFolders.EntityIds.Contains(x.FolderId)).ToList();

        };


        return NorrorelPlusButtonBuilder.Create(tokenTitle, selectViewModel);
    }

    /// <summary>
    /// Keeps only folders the user can read and drops ids already present. Example: choosing
    /// folders 3, 5 and 8, where 8 is unreadable and 5 is already selected, adds only 3.
    /// </summary>
    private void AddNutrientSelectionTableFolderToNutrientSelectionTableFolderCollection(IEnumerable<IListObject> nstFolderIds)
    {
        var newFolderIds = nstFolderIds.Where(x => x.HasReadPermission).Select(x => x.Id)
            .Except(Entity.NutrientSelectionTableFolders.EntityIds).ToList();

        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(Entity.NutrientSelectionTableFolders, newFolderIds);
    }



    /// <summary>
    /// Per-table grid: rows come from Entity.NutrientSelectionTables, the Default checkbox calls
    /// IsDefaultChanged, and the remove menu item is tied to a delegate that reads the parent's
    /// HasAccessUpdate.
    /// </summary>
    private void CreateNutrientSelectionTableGridContext()
    {
        var grid = new NorrorelGridContext<NutrientSelectionTableSelectionValue>();

        grid.AddSubEntityLookupEditFields(x => x.NutrientSelectionTable, null, true);

        grid.AddFieldCheckBox(BestmixToken.Field_Default, x => x.IsDefault, true, IsDefaultChanged).WithIsSortable(false);

        grid.DynamicItems = () => Entity.NutrientSelectionTables;
        grid.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKeyPerNst);

        grid.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveNutrientSelectionTables, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveNutrientSelectionTableSelections()),
            () => _parentViewModel.HasAccessUpdate));

        _nutrientSelectionTableGridContext = grid;
    }

    /// <summary>
    /// Folder grid: rows are the folder collection's list objects, and the label columns cast each
    /// one to IListObjectWithCodeDesc, so every item must implement it or the explicit cast throws.
    /// </summary>
    private void CreateNutrientSelectionTableFolderGridContext()
    {
        var grid = new NorrorelGridContext<IListObject>();

        grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => ((IListObjectWithCodeDesc)x).Code);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => ((IListObjectWithCodeDesc)x).DescriptionText);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => ((IListObjectWithCodeDesc)x).ExtendedDescriptionText).WithIsVisible(false);

        grid.DynamicItems = () => Entity.NutrientSelectionTableFolders.ListObjects;
        grid.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKeyPerFolder);

        grid.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveNutrientSelectionTables, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveNutrientSelectionTableSelections()),
            () => _parentViewModel.HasAccessUpdate));

        _nutrientSelectionTableFolderGridContext = grid;

    }

    private void SetCurrentNstGridContext()
    {
        // Any type name other than the per-table name selects the folder grid.
        NstGridContext = Entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name
            ? _nutrientSelectionTableGridContext
            : _nutrientSelectionTableFolderGridContext;
    }


    /// <summary>
    /// Example: a default table in folder 7 while the selected folders are 2 and 4 has its default
    /// id set to null.
    /// </summary>
    private void ValidateDefaultNutrientSelectionTable()
    {
        if (Entity.DefaultNutrientSelectionTableId.HasValue && !Entity.NutrientSelectionTableFolders.EntityIds.Contains(Entity.DefaultNutrientSelectionTable.FolderId))
        {
            Entity.DefaultNutrientSelectionTableId = null;
        }

    }

    /// <summary>
    /// Chooses the branch by the runtime type of the active grid's selected items. Table rows are
    /// removed through the API, while folders are removed locally. An empty selection returns
    /// before any dialog is shown.
    /// </summary>
    private async Task RemoveNutrientSelectionTableSelections()
    {
        if (NstGridContext?.SelectedItems is IList<NutrientSelectionTableSelectionValue> selectedNutrientSelectionTables)
        {
            if (selectedNutrientSelectionTables.IsNullOrEmpty())
            {
                return;
            }

            var result = _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedNutrientSelectionTables, BestmixToken.MsgBox_RemoveSelectedNutrientSelectionTablesTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

            if (result == true)
            {
                // Sends the NutrientSelectionTableId of each row to the removal function, not a
                // row id.
                var nutrientSelectionTableIds = selectedNutrientSelectionTables.Select(row => row.NutrientSelectionTableId).ToList();

                await _parentViewModel.ExecuteFunction(ApiFunction.RemoveNutrientSelectionTableFromNutrientSelectionTableCollection, _parentViewModel.Entity, new FunctionArgument().WithIntList(nutrientSelectionTableIds));
                _nutrientSelectionTableGridContext.ResetSelectedItem();

            }



        }
        else
        {
            if (NstGridContext?.SelectedItems is IList<IListObject> selectedNutrientSelectionTableFolders)
            {
                if (selectedNutrientSelectionTableFolders.IsNullOrEmpty())
                {
                    return;
                }

                var result = _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedFolders, BestmixToken.MsgBox_RemoveSelectedFoldersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);

                if (result == true)
                {
                    var nutrientSelectionTableFolderIds = selectedNutrientSelectionTableFolders.Select(row => row.Id).ToList();
                    RemoveNutrientSelectionTableFromNutrientSelectionTableFolderCollection(nutrientSelectionTableFolderIds);

                    _nutrientSelectionTableFolderGridContext.ResetSelectedItem();
                }


                // The candidate default tables are recomputed whether or not the user confirmed
                // the removal.
                var possibleNutrientSelectionTables = ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>();

                PossibleDefaultNutrientSelectionTables =
                    possibleNutrientSelectionTables.Where(x => Entity.NutrientSelectionTableFolders.EntityIds.Contains(x.FolderId)).ToList();
            }
        }
    }

    /// <summary>
    /// Removes only ids that are present and clears the default when its table's folder was
    /// removed. Example: removing folders 4 and 9 from the collection 2, 4 removes only 4, and a
    /// default in folder 4 is cleared.
    /// </summary>
    private void RemoveNutrientSelectionTableFromNutrientSelectionTableFolderCollection(IEnumerable<int> nstFolderIds)
    {
        var blobFolderIdsToRemove = nstFolderIds.Intersect(Entity.NutrientSelectionTableFolders.EntityIds).ToList();

        EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdBlobCollection(Entity.NutrientSelectionTableFolders, blobFolderIdsToRemove);

        if (Entity.DefaultNutrientSelectionTable != null && blobFolderIdsToRemove.Contains(Entity.DefaultNutrientSelectionTable.FolderId))
        {
            Entity.DefaultNutrientSelectionTableId = null;
        }
    }

    private async Task IsDefaultChanged(RowCellValue arg)
    {
        // The row and cell value are cast directly, so the argument must come from the per-table
        // grid's Default checkbox column.
        var row = (NutrientSelectionTableSelectionValue)arg.CurrentRow;
        var value = (bool)arg.CellValue;

        // Example: checking Default on the row for table 12 sends 12 and true to
        // SetDefaultNutrientSelectionTable on the parent entity.
        await _parentViewModel.ExecuteFunction(ApiFunction.SetDefaultNutrientSelectionTable, _parentViewModel.Entity, new FunctionArgument().WithInt(row.NutrientSelectionTableId).WithBool(value));
    }



    public void Dispose()
    {
        // Disposes only the current button collection; the grids and the form context are not
        // disposed here.
        Buttons?.Dispose();
    }

}

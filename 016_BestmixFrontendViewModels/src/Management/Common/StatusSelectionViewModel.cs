/*
 * Shows the statuses of the parent view model's entity in a grid, lets the user add statuses
 * through a searchable flyout and remove selected rows through a context menu. Instances come only
 * from Build, which runs the private constructor and then creates the buttons and the grid
 * context. Both steps rely on the entity and user-setting key stored by the constructor. Adding
 * and removing each call an API function with the parent's entity and a list of status ids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Common;

/// <summary>
/// The constraint lets the code read the parent's Entity, its HasAccessUpdate flag, its dialog
/// provider and its user settings service.
/// </summary>
public class StatusSelectionViewModel<TParentViewModel> : ViewModelBase
    where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
    // Referenz auf das ViewModel, in das dieses UserControl eingebunden ist.
    private readonly TParentViewModel _parentViewModel;
    private IHasStatuses _entity;
    private NorrorelMenuItemCollection _buttons;
    private NorrorelGridContext<StatusSelectionValue> _statusSelectionGridContext;

    // Benutzerschlüssel für diese Grid-Konfiguration (erlaubt, je Kontext andern Setting-Key zu verwenden)
    private readonly NorrorelUserSettingKey _userSettingKey;

    /// <summary>
    /// The parent's entity is read and cast to IHasStatuses once here, so later changes to the
    /// parent's entity reach this view model only if Entity is assigned again.
    /// </summary>
    private StatusSelectionViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        _parentViewModel = viewModel;
        Entity = ((IHasEntity)_parentViewModel).Entity.Cast<IHasStatuses>();
        _userSettingKey = userSettingKey;
    }

    public IHasStatuses Entity
    {
        get => _entity;
        set
        {
            // Assigning the same value returns early, so no PropertyChanged is raised for a no-op.
            if (object.Equals(_entity, value)) return;
            _entity = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Entity)));
        }
    }

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (object.Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Buttons)));
        }
    }

    public NorrorelGridContext<StatusSelectionValue> StatusSelectionGridContext
    {
        get => _statusSelectionGridContext;
        // Only CreateStatusGridContext assigns this, during Build.
        private set
        {
            if (object.Equals(_statusSelectionGridContext, value)) return;
            _statusSelectionGridContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusSelectionGridContext)));
        }
    }

    public static StatusSelectionViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        StatusSelectionViewModel<TParentViewModel> instance = new(viewModel, userSettingKey);

        // Menu-Buttons und Grid initialisieren
        instance.CreateButtons();
        // Runs after the constructor because the grid needs Entity and _userSettingKey, which the
        // constructor sets.
        instance.CreateStatusGridContext();

        return instance;
    }

    private void CreateButtons()
    {
        NorrorelMenuItemCollection flyoutCollection = new();

        flyoutCollection.Add(CreateStatusesPlusButton());

        Buttons = flyoutCollection;
    }

    private NorrorelMenuFlyoutButton CreateStatusesPlusButton()
    {
        var listViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListStatus>(null, null, null, false, false, null, true);

        listViewModel.Filter = GetStatusFilter();
        // When the user confirms a selection, the ids of every chosen ListStatus go to
        // AddStatusToStatusSelection with the parent's entity as it is at that moment. For
        // example, picking statuses 4 and 9 sends the int list [4, 9].
        listViewModel.EntitiesSelected += async (_, args) =>
            await ExecuteFunction(
                ApiFunction.AddStatusToStatusSelection,
                  ((IHasEntity)_parentViewModel).Entity,
                new Norrorel.Framework.Core.FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));

        NorrorelMenuFlyoutButton plusButton = NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddStatus, listViewModel);

        return plusButton;
    }

    private NorrorelFilter<ListStatus> GetStatusFilter()
    {
        // Suchfilter anlegen: nur Rezept-Stati, auf die der Benutzer Lesezugriff hat
        NorrorelFilter<ListStatus> domainSubTypeNameEqualsFilterRecipeStatus = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixStatusType.RecipeStatus.Name);
        // Combined with And below, a status is offered only if it is a recipe status and the user
        // may read it.
        NorrorelFilter<ListStatus> hasReadPermissionFilter = new(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);

        return new NorrorelFilter<ListStatus>(NorrorelBooleanOperator.And, hasReadPermissionFilter, domainSubTypeNameEqualsFilterRecipeStatus);
    }

    private void CreateStatusGridContext()
    {
        var gridContext = new NorrorelGridContext<StatusSelectionValue>();

        gridContext.AddSubEntityLookupEditFields(
            x => x.Status,
            null,
            true);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, x => x.Status.Sequence);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Status.Folder.DisplayValue);

        // The delegate reads Entity when the grid calls it, so assigning a new Entity changes the
        // rows without rebuilding the grid context.
        gridContext.DynamicItems = () => Entity.Statuses;

        // The settings come from the parent's user settings service, looked up or created under
        // this view model's own key.
        gridContext.UserSettings = ((ViewModelBase)_parentViewModel).UserSettingsService.Controls
                            .GetOrCreateUserSetting(_userSettingKey);

        // Kontextmenü mit dem Entfernen-Button
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(
                                                                        BestmixToken.Button_RemoveStatuses,
                                                                        NorrorelImage.Delete,
                                                                        CommandBuilder.CreateAsync(async _ => await RemoveStatus(), null, System.Windows.Input.Key.Delete),
                                                                        () => _parentViewModel.HasAccessUpdate));

        StatusSelectionGridContext = gridContext;
    }

    private async Task RemoveStatus()
    {
        // The pattern match stops here if the grid context or its SelectedItems is null.
        if (StatusSelectionGridContext?.SelectedItems is { } selectedItems)
        {
            // An empty selection returns before any confirmation dialog is shown.
            if (selectedItems.IsNullOrEmpty()) return;

            // The comparison with true treats both a false and a null dialog result as a cancel.
            if (_parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel,
                                                                BestmixToken.MsgBox_RemoveSelectedStatuses,
                                                                BestmixToken.MsgBox_RemoveSelectedStatusesTitle) is true)
            {
                // The ids are copied into a list before the async call, so later changes to the
                // selection do not alter what is sent.
                var statusIds = selectedItems.Select(row => row.StatusId).ToList();

                // The selection is cleared only when the call succeeds, so after a failure the
                // same rows stay selected for another attempt.
                if (( await _parentViewModel.ExecuteFunction(ApiFunction.RemoveStatusSelectionFromStatuses, _parentViewModel.Entity, new Norrorel.Framework.Core.FunctionArgument().WithIntList(statusIds))).Success)
                    StatusSelectionGridContext.ResetSelectedItem();
            }
        }
    }
}

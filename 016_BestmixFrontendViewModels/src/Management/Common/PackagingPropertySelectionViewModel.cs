/*
 * Shows the packaging properties selected on a parent view model's entity in a grid, and lets the
 * user add properties to that selection or remove them from it. Build creates the instance, then
 * adds a plus button with a searchable flyout and then builds the grid context. The grid reads its
 * rows through a delegate over Entity. Adding and removing each send the parent's entity and a
 * list of integer ids to an API function. Removing asks for confirmation first, and its
 * context-menu button is tied to the parent's update access.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Common;

/// <summary>
/// The parent type supplies the entity, the access flags, the dialog provider, the user settings
/// service and ExecuteFunction that this view model relies on.
/// </summary>
public class PackagingPropertySelectionViewModel<TParentViewModel>
    : ViewModelBase
    where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
    private readonly TParentViewModel _parentViewModel;
    private readonly NorrorelUserSettingKey _userSettingKey;

    private IHasPackagingPropertySelection _entity;
    public IHasPackagingPropertySelection Entity
    {
        get => _entity;
        set
        {
            // Assigning the same value again raises no PropertyChanged.
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            OnPropertyChanged(nameof(Entity));
        }
    }

    private NorrorelMenuItemCollection _menuItems;
    public NorrorelMenuItemCollection Buttons
    {
        get => _menuItems;
        set
        {
            if (Equals(_menuItems, value))
            {
                return;
            }

            _menuItems = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    private NorrorelGridContext<PackagingPropertySelectionValue> _packagingPropertySelectionGridContext;
    public NorrorelGridContext<PackagingPropertySelectionValue> PackaginPropertySelectionGridContext
    {
        get => _packagingPropertySelectionGridContext;
        private set
        {
            if (Equals(_packagingPropertySelectionGridContext, value))
            {
                return;
            }

            _packagingPropertySelectionGridContext = value;
            OnPropertyChanged(nameof(PackaginPropertySelectionGridContext));
        }
    }


    /// <summary>
    /// The constructor is private, so instances come only from here. The grid context needs
    /// _userSettingKey and Entity, which the constructor sets before this step runs.
    /// </summary>
    public static PackagingPropertySelectionViewModel<TParentViewModel> Build(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        var result = new PackagingPropertySelectionViewModel<TParentViewModel>(viewModel, userSettingKey);
        result.CreateButtons();
        result.CreatePackagingPropertySelectionGridContext();
        return result;
    }

    private PackagingPropertySelectionViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        _parentViewModel = viewModel;
        // Entity is taken once, here. The add and remove calls pass _parentViewModel.Entity, not
        // this property.
        Entity = _parentViewModel.Entity.Cast<IHasPackagingPropertySelection>();
        _userSettingKey = userSettingKey;
    }

    private void CreateButtons()
    {
        NorrorelMenuItemCollection result = [];

        result.Add(
            CreatePackagingPropertiesPlusButton()
        );

        Buttons = result;
    }

    private NorrorelMenuFlyoutButton CreatePackagingPropertiesPlusButton()
    {
        var buttonTitle = BestmixToken.UiLabel_AddPackagingProperty;
        var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListPackagingProperty>();
        // The flyout offers only packaging properties whose HasReadPermission equals true.
        flyout.Filter = new NorrorelFilter<ListPackagingProperty>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
        flyout.EntitiesSelected += async (_, args) =>
        {
            // Each picked entity is cast to IHasId to get its id. For example, picking properties
            // with ids 4 and 9 sends the list [4, 9].
            await ExecuteFunction(ApiFunction.AddPackagingPropertyToSelection, _parentViewModel.Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => ((IHasId)x).Id)));
        };

        return NorrorelPlusButtonBuilder.Create(buttonTitle, flyout);
    }

    private void CreatePackagingPropertySelectionGridContext()
    {
        NorrorelGridContext<PackagingPropertySelectionValue> result = new();

        // None of the columns can be sorted. The extended description column starts hidden.
        result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.PackagingProperty.Code)
            .WithIsSortable(false);

        result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.PackagingProperty.DescriptionText)
            .WithIsSortable(false);

        result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.PackagingProperty.ExtendedDescriptionText)
            .WithIsSortable(false)
            .WithIsVisible(false);

        // This is a delegate rather than a copied list, so the grid reads the current
        // PackagingPropertySelections each time it evaluates its items.
        result.DynamicItems = () => Entity.PackagingPropertySelections;
        // The grid's settings are looked up or created under the key passed to Build, so each key
        // gets its own settings.
        result.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);

        // The remove entry's last argument is a predicate over the parent's HasAccessUpdate,
        // evaluated when the framework asks for it.
        result.ContextMenuItems = [
            new NorrorelMenuButton(
                BestmixToken.Button_RemovePackagingProperties,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async _ => await RemovePackagingProperty()),
                () => _parentViewModel.HasAccessUpdate)
        ];

        PackaginPropertySelectionGridContext = result;
    }

    private async Task RemovePackagingProperty()
    {
        // The null-conditional covers a grid context that has not been set. A null or empty
        // selection returns before any dialog appears.
        var selectedItems = PackaginPropertySelectionGridContext?.SelectedItems;
        if (selectedItems is null)
        {
            return;
        }
        if (selectedItems.IsNullOrEmpty())
        {
            return;
        }

        // ShowMessageBox returns a nullable bool. A null result counts as No, just like an
        // explicit No.
        if (_parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel, BestmixToken.MsgBox_RemoveSelectedPackagingProperties, BestmixToken.MsgBox_RemoveSelectedPackagingPropertiesTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) ?? false)
        {
            // The ids sent are each row's PackagingPropertyId, so they identify the property to
            // remove.
            List<int> idList = selectedItems
                .Select(row => row.PackagingPropertyId)
                .ToList();
            // The selection is reset only when the function reports success. After a failure the
            // rows stay selected.
            if ((await _parentViewModel.ExecuteFunction(ApiFunction.RemovePackagingPropertyFromSelection, _parentViewModel.Entity, new FunctionArgument().WithIntList(idList))).Success)
            {
                PackaginPropertySelectionGridContext.ResetSelectedItem();
            }
        }
    }
}

/*
 * Lets a user keep the recipe label settings of a product master template in an editable grid.
 * Build creates the view model, loads the folder, label definition, declaration set and language
 * lookups, and sets up the grid and the add button. OnInitialized then fills each existing row's
 * alternative-set list. The change handlers write the picked ids back into the row. Picking the
 * declaration or alternative set that the label definition already names stores null, so no
 * override is kept. A row can be added only while the list is empty and the parent grants create
 * access.
 */
namespace Bestmix.Frontend.ViewModels.Management.Common;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;

#region DefaultLabelSelectionViewModel

/// <summary>
/// The parent must expose the entity being edited and its access rights; the grid's user settings
/// also come from it.
/// </summary>
public class DefaultLabelSelectionViewModel<TParentViewModel>
    : ViewModelBase where TParentViewModel : ViewModelBase, IHasEntity, IHasAccessProperties
{
    #region Crt/Dstr

    /// <summary>
    /// The constructor is private, so Build is the only way to get an instance, and it returns only
    /// after the grid context and buttons exist.
    /// </summary>
    public static async Task<DefaultLabelSelectionViewModel<TParentViewModel>> Build(
        TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        var vm = new DefaultLabelSelectionViewModel<TParentViewModel>(viewModel, userSettingKey);

        await vm.CreateDefaultLabelSelectionGridContext();
        vm.CreateButtons();

        return vm;
    }

    private DefaultLabelSelectionViewModel(TParentViewModel viewModel, NorrorelUserSettingKey userSettingKey)
    {
        this._parentViewModel = viewModel;
        // The parent's entity is taken as a ProductMasterTemplate, and its RecipeLabelSettings
        // list is what the grid shows and edits.
        this.Entity = ((IHasEntity)viewModel).Entity.Cast<ProductMasterTemplate>();
        this._userSettingKey = userSettingKey;
        // The working data set provides the data language that becomes the main language of a
        // newly added row.
        this._wds = new WorkingDataSet(this.ClientContext);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Rows are handled one after another, and each row with a declaration set costs two server
    /// requests to build its alternative-set list.
    /// </summary>
    public override async Task OnInitialized()
    {
        foreach (var recipeLabelSetting in this.Entity.RecipeLabelSettings)
        {
            await InitializeAlternativeSetLists(recipeLabelSetting);
        }
    }

    private ProductMasterTemplate entity;

    public ProductMasterTemplate Entity
    {
        get => this.entity;
        set
        {
            if (object.Equals(this.entity, value))
            {
                return;
            }

            this.entity = value;
            // CanAddDefaultLabelSelection depends on the entity's settings list, so bound controls
            // are told to re-read it when the entity changes.
            this.OnPropertyChanged(() => this.CanAddDefaultLabelSelection);
            this.OnPropertyChanged(() => this.Entity);
        }
    }

    private NorrorelMenuItemCollection buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get => this.buttons;
        set
        {
            if (object.Equals(this.buttons, value))
            {
                return;
            }

            this.buttons = value;
            this.OnPropertyChanged(() => this.Buttons);
        }
    }

    private NorrorelGridContext<RecipeLabelSettingsValue> defaultLabelSelectionGridContext;

    public NorrorelGridContext<RecipeLabelSettingsValue> DefaultLabelSelectionGridContext
    {
        get => this.defaultLabelSelectionGridContext;
        set
        {
            if (object.Equals(this.defaultLabelSelectionGridContext, value))
            {
                return;
            }

            this.defaultLabelSelectionGridContext = value;
            this.OnPropertyChanged(() => this.DefaultLabelSelectionGridContext);
        }
    }

    public NorrorelTranslateToken DefaultLabelSelectionToken =>
        this.ClientContext.Session.PermissionSet.IsProductSpecification()
            ? BestmixToken.UiLabel_ProductSpecification
            : BestmixToken.UiLabel_DefaultLabelSelection;

    /// <summary>
    /// With a null Entity or list, Count &lt; 1 compares a null int? and yields false, so adding is
    /// blocked. For example, 0 rows with create access gives true, and 1 row gives false.
    /// </summary>
    public bool CanAddDefaultLabelSelection => this.Entity?.RecipeLabelSettings?.Count < 1 && ((IHasAccessProperties)this._parentViewModel).HasAccessCreate;

    #endregion

    #region Methods

    private void CreateButtons()
    {
        // The add command uses the same predicate as its can-execute check, so the button disables
        // once a row exists.
        this.Buttons = new NorrorelMenuItemCollection { new NorrorelMenuButton(
            BestmixToken.UiLabel_AddDefaultLabelSelection,
            NorrorelImage.Plus,
            command: this.CommandBuilder.Create(this.AddDefaultLabelSelection, () => this.CanAddDefaultLabelSelection)),
        };
    }

    private void AddDefaultLabelSelection()
    {
        // The check is repeated here, so calling the method directly cannot add a second row.
        if (this.CanAddDefaultLabelSelection)
        {
            // A new row starts as used, with the working data language as its main language; the
            // code assumes that language id has a value.
            this.Entity.RecipeLabelSettings.Add(new RecipeLabelSettingsValue()
            {
                Language1Id = this._wds.DataLanguageId!.Value,
                Use = true
            });
        }

        // Raised after the add, so the add button picks up the new row count and disables itself.
        this.NotifyOfPropertyChange(() => this.CanAddDefaultLabelSelection);
    }

    private async Task CreateDefaultLabelSelectionGridContext()
    {
        var folders = await this.ApiClient.GetListObjects<ListFolder>();
        // Only folders for the Label domain type are kept, then narrowed to those the user may
        // read through the FolderId security property.
        var foldersForLabels = folders.Where(x => x.DomainTypeName == BestmixDomainType.Label.Name).ToList();
        foldersForLabels = this.Permissions.FilterForGivenDomainTypeSecurityProperty(
            foldersForLabels,
            BestmixDomainType.Label,
            "FolderId",
            EntityPermission.Read);

        var languages = await this.ApiClient.GetListObjects<ListDataLanguage>();

        var labelDefinitions = await this.ApiClient.GetListObjects<ListLabelDefinition>();
        var declarationSets = await this.ApiClient.GetListObjects<ListDeclarationSet>();

        var gridContext = new NorrorelGridContext<RecipeLabelSettingsValue>();

        // The folder, label definition and declaration set columns share one item list across all
        // rows, whereas the alternative set column below reads each row's own list.
        gridContext
            .AddFieldForeignKeyLookup(
                this,
                NorrorelTranslateToken.Field_Folder,
                x => x.Folder,
                foldersForLabels,
                this.OnFolderChanged,
                true)
            .WithDecorator(x => Decorating(x, nameof(RecipeLabelSettingsValue.FolderId)));

        gridContext
            .AddFieldForeignKeyLookup(
                this,
                BestmixToken.UiLabel_LabelDefinition,
                x => x.LabelDefinition,
                labelDefinitions,
                this.OnLabelDefinitionChanged,
                true)
            .WithDecorator(x => Decorating(x, nameof(RecipeLabelSettingsValue.LabelDefinitionId)));

        // OverrideDeclarationSet is passed to the decorator, so a row that overrides its
        // definition's declaration set shows a yellow cell.
        gridContext
            .AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_DeclarationSet,
                x => x.DisplayDeclarationSet,
                declarationSets,
                this.OnDeclarationSetChanged,
                true)
            .WithDecorator(x => Decorating(x, nameof(RecipeLabelSettingsValue.DeclarationSetId), ((RecipeLabelSettingsValue)x.CurrentRow).OverrideDeclarationSet));

        // Null input is allowed and a clear button is shown, so clearing the cell reaches
        // OnAlternativeSetChanged with a null value.
        gridContext
            .AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_AlternativeSet,
                x => x.DisplayAlternativeSet,
                x => x.AlternativeSets,
                this.OnAlternativeSetChanged,
                false)
            .WithDecorator(x => Decorating(x, nameof(RecipeLabelSettingsValue.AlternativeSetId), ((RecipeLabelSettingsValue)x.CurrentRow).OverrideAlternativeSet))
            .WithAllowNullInput()
            .ShowClearButton = true;

        gridContext
            .AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_MainLanguage,
                x => x.Language1,
                languages,
                this.OnLanguage1Changed,
                true);

        gridContext
            .AddFieldMultiSelect(
                BestmixToken.Field_ExtraLanguages,
                x => x.ExtraLanguagesDisplayValue,
                this.CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectExtraLanguages(this, x)),
                this.CommandBuilder.CreateAsync(LabelSelectionCommandProvider.ClearExtraLanguages));

        // The servings column is added only when the FoodOrPetFood feature is enabled.
        if (this.Permissions.HasFeature(
                BestmixFeature.FoodOrPetFood,
                false))
        {
            gridContext
                .AddFieldMultiSelect(
                    BestmixToken.Navigation_Servings,
                    x => x.ServingsDisplayValue,
                    this.CommandBuilder.CreateAsync(x => LabelSelectionCommandProvider.SelectServings(this, x)),
                    this.CommandBuilder.CreateAsync(LabelSelectionCommandProvider
                        .ClearServings));
        }

        gridContext.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.OnlyEmptyStateMini;
        gridContext.ShowEditorButtonsAlways = true;
        // The list is read through a delegate on each use, so rows added to or removed from the
        // entity are reflected in the grid.
        gridContext.DynamicItems = () => this.Entity.RecipeLabelSettings;
        gridContext.ShowAutoFilterRow = true;
        // The remove entry is also bound to the Delete key, and its access check always passes.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection(
            new NorrorelMenuButton(
                BestmixToken.Button_RemoveSelections,
                NorrorelImage.Delete,
                this.CommandBuilder.CreateAsync(this.RemoveDefaultLabelSelections, null, Key.Delete),
                hasAccess: () => true));

        // Column layout settings are stored under the key passed to Build, through the parent's
        // user settings service.
        gridContext.UserSettings =
            (IControlUserSetting)(this._parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(
                this._userSettingKey));

        this.DefaultLabelSelectionGridContext = gridContext;
    }

    /// <summary>
    /// Selected rows are copied with ToList before any removal. With nothing selected, the method
    /// returns without showing the confirmation.
    /// </summary>
    private Task RemoveDefaultLabelSelections()
    {
        var selectedLabels = this.DefaultLabelSelectionGridContext.SelectedItems.ToList();
        if (selectedLabels.IsNullOrEmpty())
        {
            return Task.CompletedTask;
        }

        var result = this.DialogProvider.ShowMessageBox(
            this,
            BestmixToken.MsgBox_RemoveSelectionsConfirmation,
            BestmixToken.Button_RemoveSelections,
            MsgBoxButton.YesNo,
            MsgBoxImage.Question);

        // Only a Yes answer removes rows; the add button's state is refreshed either way.
        if (result == true)
        {
            foreach (var selectedLabel in selectedLabels)
            {
                this.Entity.RecipeLabelSettings.Remove(selectedLabel);
            }
        }

        this.NotifyOfPropertyChange(() => this.CanAddDefaultLabelSelection);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Picking the folder the row already has leaves the row untouched.
    /// </summary>
    private Task OnFolderChanged(RecipeLabelSettingsValue row, ListFolder value)
    {
        if (row.FolderId == value.Id)
        {
            return Task.CompletedTask;
        }

        row.FolderId = value?.Id ?? default;
        return Task.CompletedTask;
    }

    private Task OnLanguage1Changed(RecipeLabelSettingsValue row, ListDataLanguage value)
    {
        if (row.Language1Id == value.Id)
        {
            return Task.CompletedTask;
        }

        row.Language1Id = value.Id;

        return Task.CompletedTask;
    }

    /// <summary>
    /// The full label definition is fetched so that its declaration and alternative set ids are
    /// copied into the row. The alternative-set list is then rebuilt, since it depends on the row's
    /// effective declaration set.
    /// </summary>
    private async Task OnLabelDefinitionChanged(RecipeLabelSettingsValue row, ListLabelDefinition value)
    {
        if (row.LabelDefinitionId == value?.Id)
        {
            return;
        }

        row.LabelDefinitionId = value!.Id;
        var difinition = await this.ApiClient.Get<LabelDefinition>(row.LabelDefinitionId);
        row.LabelDefinitionDeclarationSetId = difinition.DeclarationSetId;
        row.LabelDefinitionAlternativeSetId = difinition.AlternativeSetId;

        await this.InitializeAlternativeSetLists(row);
    }

    public async Task OnDeclarationSetChanged(RecipeLabelSettingsValue row, ListDeclarationSet value)
    {
        // The comparison uses the displayed (effective) id, so picking the set already in effect
        // changes nothing.
        if (row.DisplayDeclarationSetId == value?.Id)
        {  
            return;
        }

        // An id is kept only if it differs from the definition's own set. For example, if the
        // definition uses set 5, picking 5 stores null and picking 7 stores 7.
        row.DeclarationSetId = row.LabelDefinitionDeclarationSetId == value?.Id
            ? null
            : value?.Id;
        
        // The alternative set override is reset because the list is rebuilt from the new
        // declaration set below.
        row.AlternativeSetId = default;

        await this.InitializeAlternativeSetLists(row);
    }

    private Task OnAlternativeSetChanged(
        RecipeLabelSettingsValue row,
        ListAlternativeSet value)
    {
        if (row.DisplayAlternativeSetId == value?.Id)
        {
            return Task.CompletedTask;
        }

        // As with the declaration set, choosing the definition's own alternative set stores null
        // in AlternativeSetId instead of storing it as an override.
        if (value != null && row.LabelDefinitionAlternativeSetId != value.Id)
        {
            row.AlternativeSetId = value.Id;
        }
        else if (value != null)
        {
            row.AlternativeSetId = default;
            // Re-picking the definition's own alternative set also undoes an earlier explicit
            // clear.
            row.AlternativeSetIsCleared = false;
        }
        else if (row.LabelDefinitionDeclarationSetId != null && value == null)
        {
            row.AlternativeSetId = default;
            row.AlternativeSetIsCleared = true;
        }

        return Task.CompletedTask;
    }

    private async Task InitializeAlternativeSetLists(RecipeLabelSettingsValue row)
    {
        // A row with no effective declaration set, or whose current alternative set the user may
        // not read, gets an empty list instead of a server lookup.
        if (row.DisplayDeclarationSetId == null || row.DisplayAlternativeSet?.HasReadPermission == false)
        {
            row.AlternativeSets = new List<ListAlternativeSet>();
        }
        else
        {
            // DisplayDeclarationSetId was checked for null above, so it has a value here.
            var declSet = await this.ApiClient.Get<DeclarationSet>(row.DisplayDeclarationSetId!.Value);
            var alternativeSets = await this.ApiClient.GetListObjects<ListAlternativeSet>();

            // A hash set makes the membership test cheap while filtering, and the result keeps the
            // order of the server's alternative-set list.
            var altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);
            row.AlternativeSets = alternativeSets.Where(x => altSetIds.Contains(x.Id)).ToList();
        }
    }

    /// <summary>
    /// Checks run in order and the first match wins, so a missing required value (red) is shown in
    /// place of the override colour (yellow). For example, an overridden declaration set that
    /// cannot be resolved is shown red. Null means no decoration.
    /// </summary>
    public static NorrorelGridCellDecoration? Decorating(
        RowCellValue rowCell,
        string fieldName,
        bool? isOverridden = default)
    {
        var currentRow = rowCell.CurrentRow.Cast<RecipeLabelSettingsValue>();

        if (fieldName == nameof(RecipeLabelSettingsValue.FolderId) && currentRow.Folder == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == nameof(RecipeLabelSettingsValue.LabelDefinitionId) && currentRow.LabelDefinition == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == nameof(RecipeLabelSettingsValue.DeclarationSetId) && currentRow.DisplayDeclarationSet == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == nameof(RecipeLabelSettingsValue.Language1Id) && currentRow.Language1 == null)
        {
            return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled);
        }

        if (fieldName == nameof(RecipeLabelSettingsValue.DeclarationSetId) && isOverridden == true)
        {
            return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
        }

        if (fieldName == nameof(RecipeLabelSettingsValue.AlternativeSetId) && isOverridden == true)
        {
            return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
        }

        return default;
    }

    #endregion

    #region private variables

    /// <summary>
    /// The parent is used both for the create-access check and for the user settings service.
    /// </summary>
    private readonly TParentViewModel _parentViewModel;
    private readonly NorrorelUserSettingKey _userSettingKey;
    private readonly WorkingDataSet _wds;

    #endregion
}

#endregion

/*
 * Lists every selection whose domain type is Recipe and lets the user tick which of them contain
 * the given recipe. On initialization it loads those selections, builds one row per selection with
 * its tick set from the selection's entity ids, then builds the folder navigation and a grid over
 * the rows. Picking a folder replaces the grid's fixed filter. Save sends only the rows whose
 * HasChanges is true to an API function and, on success, copies each row's current tick into its
 * original value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Translations;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Selections;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipeSelectionsDialogViewModel : ViewModelBase, ICanSaveAndClose, IHasButtonBar
{
    /// <summary>
    /// The recipe being edited: its Id becomes every row's EntityId and is the id looked up in each
    /// selection's EntityIds.
    /// </summary>
    private readonly Recipe _recipe;

    private WindowUserSetting windowUserSetting;
    private FolderNavigationViewModel<ListSelection> selectionFolderNavigationViewModel;
    private NorrorelGridContext<EntitySelectionOverviewRow> selectionGridContext;

    private NorrorelFilter<EntitySelectionOverviewRow> folderFilter;
    private List<EntitySelectionOverviewRow> rows;
    private NorrorelMenuItemCollection buttons;

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForWindow(
        BestmixToken.Navigation_RecipeSelectionsOverview);

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image => BestmixDomainType.Selection.Image;

    public WindowUserSetting WindowUserSetting
    {
        get => windowUserSetting;
        set
        {
            if (Equals(windowUserSetting, value)) return;
            windowUserSetting = value;
            OnPropertyChanged();
        }
    }

    public RecipeSelectionsDialogViewModel(Recipe recipe)
    {
        _recipe = recipe;
        Buttons = CreateButtons();

        // The title joins the translated label, " - " and the recipe's display value into one
        // token.
        DisplayToken = (BestmixToken.Field_SelectionsForRecipe.TokenTranslatedValue + " - " + recipe.DisplayValue).AsToken();
        // If the window setting has to be created, it starts at 800 by 600.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_SelectionsOverview_Window, 800d, 600d);
    }

    /// <summary>
    /// The wait cursor and busy indicator stay up until the rows and grid exist.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            IList<ListSelection> selections = await (ApiClient.GetListObjects<ListSelection>(ApiFilter.ForField("DomainTypeName", BestmixDomainType.Recipe.Name))); 

            SelectionFolderNavigationViewModel = new FolderNavigationViewModel<ListSelection>(selections, SelectionFolderChanged);
            CreateRows(selections);
            CreateSelectionsGrid();
        }
    }

    private void SelectionFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFolderIds)
    {
        // No folder, or a folder whose HierarchicalId is -1, filters on the whole allFolderIds
        // list. Any other folder keeps only selections whose FolderId equals that folder's Id.
        NorrorelFilter<EntitySelectionOverviewRow> filter = folder != null && folder.HierarchicalId != -1
                ? new NorrorelFilter<EntitySelectionOverviewRow>(x => x.Selection.FolderId, folder.Id)
                : new NorrorelFilter<EntitySelectionOverviewRow>(x => x.Selection.FolderId, allFolderIds, false);

        SelectionGridContext.FixedFilter = filter;
    }

    public FolderNavigationViewModel<ListSelection> SelectionFolderNavigationViewModel
    {
        get => selectionFolderNavigationViewModel;
        set
        {
            if (Equals(selectionFolderNavigationViewModel, value)) return;
            selectionFolderNavigationViewModel = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<EntitySelectionOverviewRow> SelectionGridContext
    {
        get => selectionGridContext;
        set
        {
            if (Equals(selectionGridContext, value)) return;
            selectionGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<EntitySelectionOverviewRow> FolderFilter
    {
        get => folderFilter;
        set
        {
            if (Equals(folderFilter, value)) return;
            folderFilter = value;
            OnPropertyChanged();
        }
    }

    public List<EntitySelectionOverviewRow> Rows
    {
        get => rows;
        set
        {
            if (Equals(rows, value)) return;
            rows = value;
            // CanSave is computed from Rows, so it is announced as changed whenever Rows is
            // replaced.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged();
        }
    }

    private void CreateRows(IList<ListSelection> selections)
    {
        List<EntitySelectionOverviewRow> rows = new();

        foreach (ListSelection selection in selections)
        {
            EntitySelectionOverviewRow row = new()
            {
                Selection = selection, SelectionId = selection.Id, EntityId = _recipe.Id
            };
            // Both flags start from the same membership test, so a selection whose EntityIds
            // contain the recipe id starts ticked. OriginallySelected keeps that loaded value
            // until a successful Save overwrites it.
            row.OriginallySelected = row.Selected = selection.EntityIds.Contains(_recipe.Id);

            rows.Add(row);
        }

        Rows = rows;
    }

    private void CreateSelectionsGrid()
    {
        NorrorelGridContext<EntitySelectionOverviewRow> gridContext = new();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Selection.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Selection.DescriptionText);
        // The extended description column exists but is hidden by default.
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Selection.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Selection.Folder.DescriptionOrNoDescription);

        // Each row's IsReadOnly decides whether its tick can be edited.
        gridContext.AddFieldCheckBox(BestmixToken.Field_UsedIn, x => x.Selected)
            .WithDynamicIsReadonly<EntitySelectionOverviewRow>(x => x.IsReadOnly)
            .WithShowCheckboxAutoFilterOptions();

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_SelectionsOverview_Grid);
        // The grid reads Rows through this delegate on demand, so it uses whatever list Rows holds
        // at that moment.
        gridContext.DynamicItems = () => Rows;

        SelectionGridContext = gridContext;
    }

    public async Task<bool> Save()
    {
        // With no changed rows there is nothing to send, and returning true lets SaveAndClose
        // still close.
        if (Rows.Any(r => r.HasChanges)== false) return true;

        List<EntitySelectionOverviewRow> rows = Rows.Where(r => r.HasChanges).ToList();

        // Only the changed rows are serialized as the JSON argument, together with a new Selection
        // as the function's entity.
        FunctionResponse response = await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction.SaveEntityOverviewSelections, new Selection(), new FunctionArgument().WithJsonObject(rows));


        if (response.Success)
        {
            // After success the current ticks become the new originals on every row, so the rows
            // just saved stop counting as changes.
            Rows.ForEach(x => { x.OriginallySelected = x.Selected; });
        }

        return response.Success;
    }


    /// <summary>
    /// CanSave is false before rows are loaded. After that it needs at least one selection with
    /// update permission.
    /// </summary>
    public bool CanSave =>
        Rows != null && Rows.Any(r => r.Selection.HasUpdatePermission);

    /// <summary>
    /// The dialog closes only when Save returns true, so a failed save leaves it open.
    /// </summary>
    public async Task SaveAndClose()
    {
        if (await Save())
        {
            await TryCloseAsync();
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(BestmixToken.Navigation_RecipeSelectionsOverview);

    public NorrorelMenuItemCollection Buttons
    {
        get => buttons;
        set
        {
            if (Equals(buttons, value)) return;
            buttons = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Save and close, save and close are added with orders 10, 20 and 50, and each enable
    /// predicate always returns true.
    /// </summary>
    private NorrorelMenuItemCollection CreateButtons()
    {
        NorrorelMenuItemCollection buttons = new();

        buttons.Add(ButtonBuilder.CreateSaveCloseButton(this, () => true, 10));
        buttons.Add(ButtonBuilder.CreateSaveButton(this, () => true, 20));
        buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

        return buttons;
    }
}

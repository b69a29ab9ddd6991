/*
 * Builds the recipes tab of a multiblend snapshot comparison. It shows a grid of fixed recipe
 * identity columns followed by one value column for each snapshot the controller returns. On
 * initialization the grid is built first, and then an empty row collection is created.
 * RepopulateRowsForGrid asks the controller to refill that collection for the selected dimension,
 * site and value option, then restores the previous selection by recipe id. The grid pulls its
 * rows through delegates, so it shows whatever the collection holds when it queries them.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonRecipesControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
{
    private readonly MultiblendSnapshotComparisonController _snapshotController;
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Read only once, in the constructor, so a later change to the user setting has no effect on
    /// an existing instance.
    /// </summary>
    private readonly int _priceValuesDecimals;

    private MultiblendSnapshotComparisonRecipeRowCollection? _recipeRows;

    public MultiblendSnapshotComparisonRecipesControlViewModel(MultiblendSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
    {
        _snapshotController = snapshotController;
        _gridUserSettingKey = gridUserSettingKey;
        var priceValuesDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        // If the setting is missing, two decimals are used. Otherwise the stored JSON is parsed as
        // an int, so a stored "4" gives 4 decimals.
        _priceValuesDecimals = priceValuesDecimalsJson == null ? 2 : priceValuesDecimalsJson.FromJson<int>();
    }

    public override NorrorelTranslateToken? DisplayToken => BestmixToken.Navigation_Recipes;

    public MultiblendSnapshotComparisonRecipeRowCollection? RecipeRows
    {
        get => _recipeRows;
        private set
        {
            // Returns without raising PropertyChanged when the new value equals the current one.
            if (Equals(_recipeRows, value))
                return;
            _recipeRows = value;
            OnPropertyChanged(nameof(RecipeRows));
        }
    }

    protected override void RebuildGrid() => GridContext = CreateRecipesContext();

    protected override async Task RepopulateRowsForGrid()
    {
        // The selected recipe id is captured before the controller refills the rows, so the same
        // recipe can be selected again afterwards.
        var selectedRecipe = (GridContext.SelectedItem as MultiblendSnapshotComparisonRecipeRow)?.MaterialTypedId;
        await SnapshotController.RepopulateRecipeRows(RecipeRows, SelectedDimensionId, SelectedSiteId, ValueOptionName, _priceValuesDecimals);
        ResetSelectedRow(selectedRecipe);
    }

    private void ResetSelectedRow(NorrorelTypedId? selectedRecipeId)
    {
        MultiblendSnapshotComparisonRecipeRow? selectedRow = null;
        // Needs RecipeRows to have been created by OnInitialized. If the previous recipe is gone
        // or nothing was selected, the first row is used. An empty collection leaves the selection
        // null.
        if (selectedRecipeId != null) selectedRow = RecipeRows.FirstOrDefault(row => row.MaterialTypedId == selectedRecipeId);
        if (selectedRow == null) selectedRow = RecipeRows.FirstOrDefault();
        GridContext.SelectedItem = selectedRow;
        GridContext.ScrollSelectedItemIntoView();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The grid is built before the collection exists. This works because the grid's item
        // delegates read RecipeRows only when they are invoked.
        RebuildGrid();
        RecipeRows = new MultiblendSnapshotComparisonRecipeRowCollection();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    private NorrorelGridContext<MultiblendSnapshotComparisonRecipeRow> CreateRecipesContext()
    {
        var applicationSettings = new ApplicationSettings(ClientContext);
        var grid = new NorrorelGridContext<MultiblendSnapshotComparisonRecipeRow>{
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };
        grid.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        grid.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        grid.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        if (applicationSettings.UseRecipeVersions)
        {
            grid.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
        }
        // Only the identity columns added so far are marked fixed. The snapshot columns added
        // below stay movable by the grid's own rules, with moving turned off explicitly.
        grid.GridFields.ForEach(x => x.IsFixed = true);

        var recipeSnapshots = _snapshotController.GetSnapshotContexts();
        for (int i = 0; i < recipeSnapshots.Count; i++)
        {
            var recipeSnapshot = recipeSnapshots[i];
            var snapshotTime = recipeSnapshot.SnapshotTime;
            string snapshotDescription = recipeSnapshot.Description;
            bool usesLoadedResults = recipeSnapshot.UsesLoadedResults;
            // Copies the loop index so each column's lambdas keep their own snapshot. Capturing i
            // directly would leave every column reading index Count, for example 3 with three
            // snapshots.
            var tempCounter = i;
            // Column n reads SnapshotValues[n], so each row needs one entry per snapshot, in the
            // controller's snapshot order. The header is the snapshot description, and IsDifferent
            // feeds the decorator.
            grid.AddFieldVariableType("MultiblendSnapshotComparisonRecipeValue", NorrorelTranslateToken.FromText(snapshotDescription), x => x.SnapshotValues[tempCounter].VisualValue, x => x.DataType, x => null, x => x.SnapshotValues[tempCounter].NrOfDecimals)
                    .WithDecorator<MultiblendSnapshotComparisonRecipeRow>(arg => _snapshotController.SnapshotDecorator(tempCounter,
                                                                                HighLight,
                                                                                arg.CurrentRow.CustomColors,
                                                                                arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithAlignment(NorrorelGridFieldAlignment.Right)
                    .WithHeaderImage(usesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                    .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(snapshotTime, usesLoadedResults));
        }

        // Rows flagged IsTopRow are returned as top items. DynamicItems still returns the whole
        // collection, top rows included.
        grid.DynamicTopItems = () => RecipeRows.Where(x => x.IsTopRow).ToList();
        grid.DynamicItems = () => RecipeRows;
        grid.ShowAutoFilterRow = false;
        // The column layout is stored under the key passed in by the creator of this view model.
        grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        return grid;

    }


}

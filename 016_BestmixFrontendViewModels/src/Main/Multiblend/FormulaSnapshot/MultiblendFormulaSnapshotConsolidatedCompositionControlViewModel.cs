/*
 * Shows consolidated composition rows in a grid with one value column for each snapshot context
 * the controller returns, after four fixed label columns. OnInitialized builds the display-type
 * form context, then the grid, then the row collection. The grid reads rows through delegates, so
 * RepopulateRowsForGrid can refill the same collection through the controller without rebuilding
 * the grid. RebuildGrid asks for the snapshot contexts again, so the value columns match the
 * snapshots that exist at the time it runs.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using System;
using System.Linq;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot;

public class MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel : MultiblendFormulaCompositionSnapshotTabViewModelBase
{
    private NorrorelFormContext2<MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel> _displayTypeFormContext;
    private RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection _consolidatedCompositionRows;

    public MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel(MultiblendFormulaSnapshotController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController, gridUserSettingKey)
    {
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

    public NorrorelFormContext2<MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel> DisplayTypeFormContext
    {
        get => _displayTypeFormContext;
        set { if (Equals(_displayTypeFormContext, value)) { return; } _displayTypeFormContext = value; OnPropertyChanged(nameof(DisplayTypeFormContext)); }
    }

    public RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection ConsolidatedCompositionRows
    {
        get => _consolidatedCompositionRows;
        private set { if (Equals(_consolidatedCompositionRows, value)) { return; } _consolidatedCompositionRows = value; OnPropertyChanged(nameof(ConsolidatedCompositionRows)); }
    }

    /// <summary>
    /// Replaces the whole grid context instead of editing it, because the number of snapshot
    /// columns can change between rebuilds.
    /// </summary>
    protected override void RebuildGrid()
    {
        GridContext = CreateConsolidatedCompositionContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // The controller replaces the contents of this existing collection in place, so the grid's
        // item delegates pick up the new rows without the property being reassigned.
        await SnapshotController.RepopulateConsolidatedCompositionRows(ConsolidatedCompositionRows, RecipeId, SelectedFormulaTypedId, SelectedDimensionId, FormulaSiteId, ValueOptionName, CompositionValueTypeName, _compositionDecimals, HasFunctionShowPrices);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        DisplayTypeFormContext = this.CreateDisplayTypeContext<MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel>();
        // The grid is built before the row collection exists. This works because DynamicItems and
        // DynamicTopItems are only lambdas, and they read the collection later.
        RebuildGrid();
        ConsolidatedCompositionRows = new RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection();
    }

    public override void Clear()
    {
        // The collection is only created in OnInitialized, so clearing before that point would
        // dereference null.
        if (IsInitialized)
        {
            ConsolidatedCompositionRows.Clear();
        }
    }

    private NorrorelGridContext<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow> CreateConsolidatedCompositionContext()
    {
        var consolidatedCompositionContext = new NorrorelGridContext<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow>
        {
            ShowAutoFilterRow = false,
            IsHierarchical = false,
            CustomSortHandler = new BestmixFixedItemsSortHandler()
        };

        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        // Only the four label columns added so far are marked fixed. The snapshot columns added
        // below stay unfixed.
        consolidatedCompositionContext.GridFields.ForEach(x => x.IsFixed = true);

        var snapshotContexts = _snapshotController.GetSnapshotContexts();
        for (int index = 0; index < snapshotContexts.Count; index++)
        {
            var snapshotContext = snapshotContexts[index];
            var time = snapshotContext.SnapshotTime;
            var desc = snapshotContext.Description;
            var loadedresults = snapshotContext.UsesLoadedResults;
            // Each iteration gets its own copy of the index. The lambdas below capture it, and if
            // they captured the shared loop variable, every column would read position Count when
            // it ran and go out of range.
            var tempCounter = index;

            // The header comes from the snapshot description, and the value and decimals come from
            // SnapshotValues at this column's position. Each row's SnapshotValues must therefore
            // follow the same order as the snapshot contexts and be at least as long.
            consolidatedCompositionContext.AddFieldVariableType("RecipeMultiblendFormulaSnapshotConsolidatedCompositionValue",
                NorrorelTranslateToken.FromText(desc),
                x => x.SnapshotValues[tempCounter].VisualValue,
                x => x.DataType,
                x => null,
                x => x.SnapshotValues[tempCounter].NrOfDecimals)
            .WithDecorator<RecipeMultiblendFormulaSnapshotConsolidatedCompositionRow>(arg => !arg.CurrentRow.CustomColors.IsNotNullOrEmpty() ? _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent) : new NorrorelGridCellDecoration(NorrorelColor.GetByName(arg.CurrentRow.CustomColors[tempCounter])))
            .WithIsSortable(true)
            .WithAllowMoving(false)
            .WithAlignment(NorrorelGridFieldAlignment.Right)
            .WithHeaderImage(loadedresults ? BestmixImage.LoadResults : NorrorelImage.None)
            .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(time, loadedresults));
        }

        // Rows flagged IsTopRow are supplied separately as the top items. The whole collection is
        // still returned as the regular items.
        consolidatedCompositionContext.DynamicTopItems = () => ConsolidatedCompositionRows.Where(x => x.IsTopRow).ToList();
        consolidatedCompositionContext.DynamicItems = () => ConsolidatedCompositionRows;
        consolidatedCompositionContext.ShowAutoFilterRow = false;
        // Column layout settings are stored under the key passed to the constructor.
        consolidatedCompositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);

        return consolidatedCompositionContext;
    }
}

/*
 * Shows a grid that compares material consumption values across multiblend snapshots. The grid
 * opens with material identity columns, pinned in place, followed by one column per snapshot
 * context from the controller. Refreshing asks the controller to refill the shared ConsumptionRows
 * collection in place, then selects the same material again where it can. On initialization the
 * grid is built before the collection is created. This works because the grid's item delegates
 * read ConsumptionRows only when they are invoked.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using AutoMapper;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.ImportExport.Domain.Dtos;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

public class MultiblendSnapshotComparisonConsumptionControlViewModel : MultiblendSnapshotComparisonTabViewModelBase
{
    private readonly MultiblendSnapshotComparisonController _snapshotController;
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    /// <summary>
    /// Read once at construction, so a later change to the user setting is not seen until a new
    /// instance is created.
    /// </summary>
    private readonly int _consumptionDecimals;

    public MultiblendSnapshotComparisonConsumptionControlViewModel(MultiblendSnapshotComparisonController snapshotController, NorrorelUserSettingKey gridUserSettingKey) : base(snapshotController)
    {
        this._snapshotController = snapshotController;
        this._gridUserSettingKey = gridUserSettingKey;

        var consumptionDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
        // Defaults to 4 decimals when no setting is stored; otherwise the stored JSON text is
        // deserialized to an int.
        this._consumptionDecimals = consumptionDecimalsSetting == null ? 4 : consumptionDecimalsSetting.FromJson<int>()!;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Consumption;

    #region Properties

    private MultiblendSnapshotComparisonConsumptionRowCollection _consumptionRows;
    public MultiblendSnapshotComparisonConsumptionRowCollection ConsumptionRows
    {
        get => this._consumptionRows;
        private set
        {
            // Skips the property-changed notification when the same collection instance, or an
            // equal one, is assigned again.
            if (object.Equals(this._consumptionRows, value)) return;
            this._consumptionRows = value;
            OnPropertyChanged(nameof(ConsumptionRows));
        }
    }

    #endregion

    protected override void RebuildGrid()
    {
        this.GridContext = CreateConsumptionContext();
    }

    protected override async Task RepopulateRowsForGrid()
    {
        // The selected material is captured before repopulating so it can be selected again once
        // the collection has been refilled.
        var selectedMaterialTypedId = (GridContext.SelectedItem as MultiblendSnapshotComparisonConsumptionRow)?.MaterialTypedId;
        // The controller refills the existing collection rather than replacing it, using the
        // current dimension, site, value option and decimal count.
        await _snapshotController.RepopulateConsumptionRows(ConsumptionRows, SelectedDimensionId, SelectedSiteId, ValueOptionName, _consumptionDecimals);
        ResetSelectedRow(selectedMaterialTypedId);
    }

    /// <summary>
    /// Prefers the row with the same material id, falls back to the first row, and ends with no
    /// selection when the collection is empty. For example, if material M disappears after a
    /// refresh, the first row is selected instead.
    /// </summary>
    private void ResetSelectedRow(NorrorelTypedId? selectedMaterialTypedId)
    {
        MultiblendSnapshotComparisonConsumptionRow? row = null;
        if (selectedMaterialTypedId != null)
        {
            row = ConsumptionRows.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId);
        }
        row ??= ConsumptionRows.FirstOrDefault();
        this.GridContext.SelectedItem = row;
        this.GridContext.ScrollSelectedItemIntoView();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        RebuildGrid();
        this.ConsumptionRows = new MultiblendSnapshotComparisonConsumptionRowCollection();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    private NorrorelGridContext<MultiblendSnapshotComparisonConsumptionRow> CreateConsumptionContext()
    {
        var appSettings = new ApplicationSettings(this.ClientContext);

        var context = new NorrorelGridContext<MultiblendSnapshotComparisonConsumptionRow>()
        {
            CustomSortHandler = new BestmixFixedItemsSortHandler(),
        };

        context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description)
               .WithIsFixed(true);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
               .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite)
               .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer)
               .WithIsVisible(false);

        if (appSettings.UseRecipeVersions)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
        }

        // Pins every field added so far, including Version when recipe versions are used, so the
        // identity columns are pinned and the snapshot columns added below are not.
        context.GridFields.ForEach(x => x.IsFixed = true);

        var snapshotContexts = this._snapshotController.GetSnapshotContexts();
        for (var counter = 0; counter < snapshotContexts.Count; counter++)
        {
            // Copies the loop values into locals so each lambda captures its own column index. A
            // C# for-loop variable is shared across iterations, so capturing counter directly
            // would make every column read index Count.
            var tempCounter = counter;
            var tempSnapshotContext = snapshotContexts[counter];
            var tempSnapshotTime = tempSnapshotContext.SnapshotTime;
            var tempSnapshotDescription = tempSnapshotContext.Description;
            var tempUsesLoadedResults = tempSnapshotContext.UsesLoadedResults;
            // Column i reads SnapshotValues[i] from each row, so every row's SnapshotValues must
            // match snapshotContexts in order and length. With three snapshots, columns 0 to 2
            // read entries 0 to 2. The decorator colors a cell from that entry's IsDifferent flag.
            context.AddFieldVariableType("MultiblendSnapshotComparisonConsumptionValue",
                                         NorrorelTranslateToken.FromText(tempSnapshotDescription),
                                         x => x.SnapshotValues[tempCounter].VisualValue,
                                         x => x.DataType,
                                         x => null,
                                         x => x.SnapshotValues[tempCounter].NrOfDecimals)
                   .WithDecorator<MultiblendSnapshotComparisonConsumptionRow>(arg => _snapshotController.SnapshotDecorator(tempCounter, HighLight, arg.CurrentRow.CustomColors, arg.CurrentRow.SnapshotValues[tempCounter].IsDifferent))
                   .WithIsSortable(false)
                   .WithAllowMoving(false)
                   .WithAlignment(NorrorelGridFieldAlignment.Right)
                   .WithHeaderImage(tempUsesLoadedResults ? BestmixImage.LoadResults : NorrorelImage.None)
                   .WithContextMenuItems(_snapshotController.SnapshotContextMenuItem(tempSnapshotTime, tempUsesLoadedResults));
        }

        // Both delegates are evaluated against whatever collection ConsumptionRows holds at the
        // moment the grid queries them.
        context.DynamicTopItems = () => this.ConsumptionRows.Where(x => x.IsTopRow).ToList();
        context.DynamicItems = () => this.ConsumptionRows;

        context.ShowAutoFilterRow = false;
        // The column layout is stored under the key passed to the constructor, so different
        // instances can keep separate grid settings.
        context.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._gridUserSettingKey);

        return context;
    }
}

/*
 * Shows the material consumption of multiblend optimization results in a grid, limited to the
 * selected dimension and site, with info rows always kept. The base class decides when columns are
 * rebuilt and when rows are refilled. RebuildGrid builds fixed descriptive columns plus one column
 * per step value. RepopulateRowsForGrid filters the shared result's rows, formats each cell
 * against its left neighbour, swaps the rows into ConsumptionRowCollection and restores the
 * selection. The grid reads rows lazily through DynamicItems, so the collection created in
 * OnInitialized must exist before the grid asks for them.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics.Multiblend;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;

public class MultiblendOptimizationParametricsConsumptionControlViewModel : MultiblendOptimizationParametricsResultsControl
{
    [DisallowNull]
    private MultiblendOptimizationParametricsConsumptionRowCollection? _consumptionRowCollection;
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _consumptionDecimals;
    private readonly int _priceDecimals;

    public MultiblendOptimizationParametricsConsumptionControlViewModel(
        SharedBlendOptimizationParametrics sharedState,
        NorrorelUserSettingKey gridUserSettingKey)
        : base(sharedState)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // Both decimal counts are read once, at construction, and later setting changes are not
        // seen here. A missing setting falls back to 4 decimals for consumption and 2 for price.
        _consumptionDecimals = ((IUserSettingsVault)UserSettingsService.Data)
            .GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
        _priceDecimals = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_MaterialConsumption;

    public MultiblendOptimizationParametricsConsumptionRowCollection? ConsumptionRowCollection
    {
        get => _consumptionRowCollection;
        private set
        {
            if (Equals(_consumptionRowCollection, value)) return;
            _consumptionRowCollection = value;
            OnPropertyChanged(nameof(ConsumptionRowCollection));
        }
    }

    protected override void RebuildGrid()
    {
        GridContext = CreateConsumptionContext(SharedState.OptimizationParametricsResult!.StepValues);
    }

    protected override Task RepopulateRowsForGrid(int selectedDimensionId, int selectedSiteId, string valueOptionName)
    {
        // Keeps the selected material before the rows are replaced, so ResetSelectedRow can select
        // the same material in the new set.
        var selectedMaterialTypedId = (GridContext?.SelectedItem as MultiblendOptimizationParametricsConsumptionRow)?.MaterialTypedId;
        // Info rows pass regardless of the filter; other rows must match both the dimension and
        // the site.
        var rows = SharedState.OptimizationParametricsResult!.ConsumptionRowCollection
            .Where(row => row.IsInfoRow || (row.DimensionId == selectedDimensionId && row.SiteId == selectedSiteId))
            .ToList();
        SetConsumptionVisualValues(rows, valueOptionName);
        // Depends on OnInitialized having assigned the collection.
        ConsumptionRowCollection!.ReplaceAll(rows);
        ResetSelectedRow(selectedMaterialTypedId);
        return Task.CompletedTask;
    }

    private void SetConsumptionVisualValues(List<MultiblendOptimizationParametricsConsumptionRow> consumptionRows, string valueOptionName)
    {
        foreach (var row in consumptionRows)
        {
            // Info rows are shown with price decimals and all other rows with consumption
            // decimals.
            row.NrOfDecimals = row.IsInfoRow ? _priceDecimals : _consumptionDecimals;
            // Each cell is formatted relative to the cell before it, with the first cell compared
            // to 0 and unsigned. For values 10, 12, 12, the second cell gets prior 10 and the
            // third gets prior 12. Steps rows turn the difference display off.
            double? priorValue = 0;
            for (var index = 0; index < row.ConsumptionValues.Count; index++)
            {
                var value = row.ConsumptionValues[index];
                value.SetVisualValue(
                    priorValue,
                    valueOptionName,
                    row.NrOfDecimals,
                    signDifference: index != 0,
                    showDifference: !row.IsStepsRow);
                priorValue = value.Value;
            }
        }
    }

    private void ResetSelectedRow(NorrorelTypedId? selectedMaterialTypedId)
    {
        // Without a grid there is no selection to restore.
        if (GridContext is null) return;
        MultiblendOptimizationParametricsConsumptionRow? row = null;
        if (selectedMaterialTypedId is not null)
            row = ConsumptionRowCollection!.FirstOrDefault(row => row.MaterialTypedId == selectedMaterialTypedId);
        // Falls back to the first row when nothing was selected or that material is no longer
        // present; an empty collection leaves the selection null.
        if (row is null)
            row = ConsumptionRowCollection!.FirstOrDefault();
        GridContext.SelectedItem = row;
        GridContext.ScrollSelectedItemIntoView();
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        ConsumptionRowCollection = [];
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    private NorrorelGridContext<MultiblendOptimizationParametricsConsumptionRow> CreateConsumptionContext(List<double> stepValues)
    {
        var context = new NorrorelGridContext<MultiblendOptimizationParametricsConsumptionRow>();
        context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        // Runs before the step columns are added, so only the descriptive columns are fixed.
        context.GridFields.ForEach(x => x.IsFixed = true);

        // With a second ingredient set, the headers are step numbers 1..n. Otherwise each header
        // is the step value in N format with price decimals, so 2.5 with 2 decimals gives "2.50"
        // under an invariant-style culture.
        var firstCharged = SharedState.FromTillStep.SecondIngredientId.HasValue;
        var format = "N" + _priceDecimals;
        for (var index = 0; index < stepValues.Count; index++)
        {
            // The copy is needed because a for loop shares one index variable across iterations.
            // Lambdas capturing index directly would all read stepValues.Count once the loop ends.
            var iClosure = index;
            context.AddFieldText(firstCharged ? (index + 1).ToString().AsToken() : stepValues[index].ToString(format).AsToken(),
                    x => x.ConsumptionValues[iClosure].VisualValue, false)
                .WithDecorator<MultiblendOptimizationParametricsConsumptionRow>(arg => ParametricsBaseDecorator(iClosure, arg.CurrentRow.ConsumptionValues[iClosure].IsDifferent))
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithAlignment(NorrorelGridFieldAlignment.Right);
        }

        // Info rows are also supplied as top items, which pins them above the filtered rows.
        context.DynamicTopItems = () => ConsumptionRowCollection!.Where(x => x.IsInfoRow).ToList();
        context.DynamicItems = () => ConsumptionRowCollection!;
        context.ShowAutoFilterRow = true;
        context.ShowFooter = false;

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingKey);
        return context;
    }
}

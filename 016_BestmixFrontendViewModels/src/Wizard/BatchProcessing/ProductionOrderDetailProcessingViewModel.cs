/*
 * Shows production orders in a batch-processing grid where the user can change the production
 * line, ingredient price list and production date of each order. On activation, if the shared
 * state is flagged as changed, the API calculates rows from the shared configuration and the view
 * is then refreshed. The processing grid context is built once and cached in a field until a
 * refresh is requested, and configuration settings decide which editable columns it gets. Each
 * cell edit becomes a set-value argument that carries a single changed value and is passed to the
 * base class's SetValueBatchProcessing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Jaldatia.Launcher.Shared;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ProductionOrderDetailProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingProductionOrderDetailRow>
{
    /// <summary>
    /// These overrides select the production-order-detail API functions. OnActivated calls
    /// CalculateBatchProcessingRows to load the rows.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingProductionOrderDetailRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingProductionOrderDetail;
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetProductionOrderDetailValueBatchProcessing;

    /// <summary>
    /// Cached processing grid context. Null means it has not been built yet or was discarded by a
    /// refresh.
    /// </summary>
    private INorrorelGridContext? _productionOrderProcessingGridContext;

    public ProductionOrderDetailProcessingViewModel(
        ISharedConfiguration sharedState,
        NorrorelUserSettingKey processingUserSettingKey)
        : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;
        // This step has no navigation grid, which matches SetNavigationGridContext returning null.
        HasNavigationGrid = false;
    }

    public override async Task OnActivated()
    {
        // Rows are recalculated only when the shared state is flagged as changed, so reactivating
        // the step otherwise keeps the current rows and their edits.
        if (_sharedState.HasPendingChanges)
        {
            using (new BusyIndicator(this, ProcessingGridContext))
            {
                // The shared configuration is asserted non-null, and the JSON result is
                // deserialized into the row list.
                var baseResult = await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration!);
                BaseProcessingRows = baseResult.Result.Json.FromJson<List<BatchProcessingProductionOrderDetailRow>>()!;
                // The first row's HasChanges decides for the whole list. When it is false, every
                // row takes a snapshot. A null or empty list skips this step.
                if (BaseProcessingRows?.Count > 0 && !BaseProcessingRows[0].HasChanges) //Only copy if there are no previous changes
                {
                    BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
                }
            }
            // The flag is cleared only after the view refresh. If calculation or refresh throws,
            // the flag stays set and the next activation recalculates.
            await ViewChanged(ViewOptionName);
            _sharedState.HasPendingChanges = false;
        }
    }

    protected override INorrorelGridContext? SetNavigationGridContext(bool refreshData)
    {
        return null;
    }

    protected override async Task<INorrorelGridContext?> SetProcessingGridContext(bool refreshData)
    {
        await Task.FromResult<bool>(true);
        // Discarding the cache forces a rebuild, which re-fetches the lookup lists and re-reads
        // the configuration settings.
        if (refreshData)
        {
            _productionOrderProcessingGridContext = null;
        }

        if (_productionOrderProcessingGridContext == null)
        {
            await CreateProductionOrderProcessingGridContext();
        }

        return _productionOrderProcessingGridContext;
    }

    private async Task CreateProductionOrderProcessingGridContext()
    {
        var gridContextBuilder = new NorrorelGridContext<BatchProcessingProductionOrderDetailRow>();

        // The result column shows no text. Its decorator draws each row's status image and status
        // token instead.
        gridContextBuilder.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
            .WithWidthInPixels(60)
            .WithDecorator<BatchProcessingProductionOrderDetailRow>(
                x =>
                {
                    var row = x.CurrentRow;
                    return new NorrorelGridCellDecoration(row.StatusImage, row.StatusToken);
                },
            x => x.NoUpdateRights);


        gridContextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ProductionOrder.Code);
        gridContextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ProductionOrder.DescriptionText);
        gridContextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductionOrder.ExtendedDescriptionText).WithIsVisible(false);
        gridContextBuilder.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.ProductionOrder.Folder.DisplayValue);
        gridContextBuilder.AddFieldLabel(BestmixToken.Field_Template, x => x.ProductionOrder.ProductionOrderTemplate.Code);
        gridContextBuilder.AddFieldLabel(BestmixToken.Field_ProductCode, x => x.ProductionOrder.ProductCode);
        gridContextBuilder.AddFieldLabel(BestmixToken.Field_ProductDescription, x => x.ProductionOrder.ProductDescriptionOrNoDescription);
        gridContextBuilder.AddFieldLabel(BestmixToken.Field_ProductSite, x => x.ProductionOrder.Site.DescriptionOrNoDescription);
        gridContextBuilder.AddFieldLabel(BestmixToken.Field_ProductCustomer, x => x.ProductionOrder.Customer.DescriptionOrNoDescription).WithIsVisible(false);

        // This filter is used only for the ingredient price list request below.
        ApiFilter filterCustomer2 = new()
        {
            { "CustomerId", (-1).ToString() }
        };

        // Each editable column is added only when its configuration setting is on. Its lookup list
        // is fetched each time the grid context is built.
        if (Configuration.Settings.DoChangeProductionLine)
        {
            // Production lines are requested without a filter. The lookup then offers only entries
            // whose HasReadPermission is true.
            var productionLines = await ApiClient.GetListObjects<ListProductionLine>(null);
            gridContextBuilder.AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_ProductionLine,
                x => x.ProductionLineId,
                productionLines,
                new NorrorelFilter<ListProductionLine>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true),
                null,
                ProductionOrderProductionLineChanged);
        }

        if (Configuration.Settings.DoChangeIngredientPriceList)
        {
            var ingredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(filterCustomer2);
            gridContextBuilder.AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_IngredientPricelist,
                x => x.IngredientPricelistId,
                ingredientPricelists,
                new NorrorelFilter<ListIngredientPricelist>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true),
                null,
                ProductionOrderIngredientPricelistChanged);
        }

        // Date edits are handled through OnGridCellUserEdited rather than a lookup-changed
        // callback.
        if (Configuration.Settings.DoChangeProductionDate)
        {
            gridContextBuilder.AddFieldDate(
                    BestmixToken.Field_ProductionDate,
                    x => x.ProductionDateLocal,
                    isEditable: true,
                    showFullDateTime: true)
                .OnGridCellUserEdited = ProductionOrderProductionDateChanged;
        }

        // Items are supplied through a delegate, so the grid reads BaseProcessingRows when it
        // evaluates them. This picks up the list replaced in OnActivated without rebuilding the
        // context.
        gridContextBuilder.DynamicItems = () => BaseProcessingRows;
        gridContextBuilder.ShowEditorButtonsAlways = true;

        _productionOrderProcessingGridContext = gridContextBuilder;
    }

    private async Task ProductionOrderProductionDateChanged(RowCellValue rowObject)
    {
        // The argument takes the date, production line id and price list id in that order. Each
        // handler fills exactly one of them and leaves the others null.
        int productionOrderId = ((BatchProcessingProductionOrderDetailRow)rowObject.CurrentRow).ProductionOrderId;
        // The local date is converted to UTC, so in a UTC+2 zone a value of 10:00 is sent as
        // 08:00. A cleared cell is sent as DateTime.MinValue rather than null.
        var arg = new SetProductionOrderDetailValueBatchProcessingArg(productionOrderId, ((DateTime?)rowObject.CellValue)?.ToUniversalTime() ?? DateTime.MinValue, null, null);
        await SetValueBatchProcessing(arg);
    }

    private Task ProductionOrderIngredientPricelistChanged(BatchProcessingProductionOrderDetailRow row, ListIngredientPricelist ingredientPricelist)
    {
        // Only the price list id is set, leaving date and production line null.
        var arg = new SetProductionOrderDetailValueBatchProcessingArg(row.ProductionOrderId, null, null, ingredientPricelist.Id);
        return SetValueBatchProcessing(arg);
    }

    private Task ProductionOrderProductionLineChanged(BatchProcessingProductionOrderDetailRow row, ListProductionLine productionLine)
    {
        // Only the production line id is set, leaving date and price list null.
        var arg = new SetProductionOrderDetailValueBatchProcessingArg(row.ProductionOrderId, null, productionLine.Id, null);
        return SetValueBatchProcessing(arg);
    }
}

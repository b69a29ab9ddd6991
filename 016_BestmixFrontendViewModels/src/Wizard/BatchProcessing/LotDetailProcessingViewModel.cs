/*
 * Provides the lot-detail step of a batch-processing wizard. It overrides the three API functions
 * the base class uses to calculate rows, set a single value and execute the batch. It builds one
 * processing grid and no navigation grid. The grid pairs read-only lot columns with status and
 * date columns that can be edited, each added only when its configuration setting is on. Every
 * edit builds a SetLotDetailValueBatchProcessingArg that holds the row's current status and dates,
 * with the edited value swapped in, and passes it to SetValueBatchProcessing.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
public class LotDetailProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingLotDetailRow>
{
    public LotDetailProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;
        // Set to false to match SetNavigationGridContext, which builds no grid and returns null.
        HasNavigationGrid = false;
    }

    /// <summary>
    /// These overrides point the base class's calculate, execute and set-value calls at the
    /// lot-detail API functions.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingLotDetailRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingLotDetail;
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetLotDetailValueBatchProcessing;

    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        return null;
    }

    protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
    {
        var gridContext = new NorrorelGridContext<BatchProcessingLotDetailRow>();

        // The Result column has no text of its own, because the calculated value is always an
        // empty string. Its decorator draws the row's StatusImage and StatusToken.
        gridContext.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, o => string.Empty).WithWidthInPixels(60)
                   .WithDecorator<BatchProcessingLotDetailRow>(x =>
                    {
                        var row = x.CurrentRow;
                        return new NorrorelGridCellDecoration(row.StatusImage, row.StatusToken);
                    }
                        , x => x.NoUpdateRights);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Lot.Folder.DisplayValue);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Lot.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Lot.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Lot.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Lot.SiteDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_StorageBin, x => x.Lot.StorageBinEntity.Code);
        gridContext.AddFieldLabel(BestmixToken.Field_StorageLocation, x => x.Lot.StorageLocation);
        gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.Lot.LotTemplate.DescriptionOrNoDescription);
        // The status lookup is fetched from the API each time this grid context is built. It is
        // filtered to statuses whose ForDomainTypeName equals the Lot domain type name, so only
        // lot statuses can be chosen.
        if (Configuration.Settings.DoChangeStatus)
        {
            var allStatusses = (await ApiClient.GetListObjects<ListStatus>(null, false)).Where(status => status.ForDomainTypeName == BestmixDomainType.Lot.Name).ToList();
            gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Status, x => x.StatusId, allStatusses, null, x => null, LotStatusChangedAsync);
        }

        if (Configuration.Settings.DoChangeIntakeDate)
        {
            // The grid shows and edits the local-time date, while the handler sends a UTC value.
            gridContext.AddFieldDate(BestmixToken.Field_IntakeDate, x => x.IntakeDateLocal).OnGridCellUserEdited = LotIntakeDateChanged;
        }

        if (Configuration.Settings.DoChangeAvailableDate)
        {
            gridContext.AddFieldDate(BestmixToken.Field_AvailableDate, x => x.AvailableDateLocal).OnGridCellUserEdited = LotAvailableDateChanged;
        }

        if (Configuration.Settings.DoChangeShelfLifeDate)
        {
            gridContext.AddFieldDate(BestmixToken.Field_ShelflifeDate, x => x.ShelfLifeDateLocal).OnGridCellUserEdited = LotShelfLifeDateChanged;
        }

        // A delegate rather than a list, so the grid reads BaseProcessingRows each time it is
        // evaluated instead of keeping the rows it had when built.
        gridContext.DynamicItems = () => BaseProcessingRows;
        gridContext.ShowEditorButtonsAlways = true;
        return gridContext;
    }

    /// <summary>
    /// Sends the chosen status id and keeps the row's stored IntakeDate, AvailableDate and
    /// ShelfLifeDate unchanged.
    /// </summary>
    private Task LotStatusChangedAsync(BatchProcessingLotDetailRow row, ListStatus statuses)
    {
        return SetValueBatchProcessing(new SetLotDetailValueBatchProcessingArg(row.LotId, statuses.Id, row.IntakeDate, row.AvailableDate, row.ShelfLifeDate));
    }

    private async Task LotIntakeDateChanged(RowCellValue rowObject)
    {
        var row = (BatchProcessingLotDetailRow)rowObject.CurrentRow;

        // A cleared cell (null) is sent as DateTime.MinValue, not null. A filled cell is converted
        // with ToUniversalTime, so the argument carries UTC like the row's other stored dates.
        DateTime? dateTime = DateTime.MinValue;
        if (rowObject.CellValue != null)
        {
            dateTime = ((DateTime)rowObject.CellValue).ToUniversalTime();
        }

        // Only the intake date position takes the edited value; status and the other two dates
        // come from the row.
        await SetValueBatchProcessing(new SetLotDetailValueBatchProcessingArg(row.LotId, row.StatusId, dateTime, row.AvailableDate, row.ShelfLifeDate));
    }

    private async Task LotAvailableDateChanged(RowCellValue rowObject)
    {
        var row = (BatchProcessingLotDetailRow)rowObject.CurrentRow;

        DateTime? dateTime = DateTime.MinValue;
        if (rowObject.CellValue != null)
        {
            dateTime = ((DateTime)rowObject.CellValue).ToUniversalTime();
        }

        // Same pattern as the intake date handler, with the edited value placed in the available
        // date position.
        await SetValueBatchProcessing(new SetLotDetailValueBatchProcessingArg(row.LotId, row.StatusId, row.IntakeDate, dateTime, row.ShelfLifeDate));
    }

    private async Task LotShelfLifeDateChanged(RowCellValue rowObject)
    {
        var row = (BatchProcessingLotDetailRow)rowObject.CurrentRow;

        DateTime? dateTime = DateTime.MinValue;
        if (rowObject.CellValue != null)
        {
            dateTime = ((DateTime)rowObject.CellValue).ToUniversalTime();
        }

        // Same pattern again, with the edited value placed in the shelf-life date position.
        await SetValueBatchProcessing(new SetLotDetailValueBatchProcessingArg(row.LotId, row.StatusId, row.IntakeDate, row.AvailableDate, dateTime));
    }
}

/*
 * Builds the lot-analysis spreadsheet data. CreateDataSheets calls the
 * CalculateLotAnalysisReportRows API function with the shared configuration and deserializes the
 * returned JSON into report rows. It then turns them into a single "Raw data" sheet with one table
 * row per report row. All multilingual text is resolved with the report language id captured in
 * the constructor.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System.Collections.Generic;
using System.Data;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class LotAnalysisPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedLotAnalysis _sharedLotAnalysis;
    private readonly int _selectedDataLanguageId;

    public LotAnalysisPreviewHelper(ViewModelBase viewModelBase, SharedLotAnalysis sharedLotAnalysis)
    {
        _viewModelBase = viewModelBase;
        _sharedLotAnalysis = sharedLotAnalysis;
        // Read once here; .Value throws InvalidOperationException if the configuration has no
        // report language set.
        _selectedDataLanguageId = sharedLotAnalysis.Configuration.Settings.ReportLanguageId.Value;
    }

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // The function's Result.Json is deserialized into ReportLotAnalysisRowsResult, whose
        // LotAnalysisRows feed the sheet.
        var result = (await _viewModelBase.ExecuteFunction(
            ApiFunction.CalculateLotAnalysisReportRows,
            _sharedLotAnalysis.Configuration,
            new FunctionArgument(),
            null)).Result.Json.FromJson<ReportLotAnalysisRowsResult>();

        var rawSheet = CreateRawDataSheet(result.LotAnalysisRows);

        return new List<NorrorelSpreadsheetSheet>() { rawSheet };
    }

    private NorrorelSpreadsheetSheet CreateRawDataSheet(List<ReportLotAnalysisRow> rows)
    {
        // The 15 columns must stay in the same order as the values array below and the captions
        // list, because rows are added by position and captions map to columns by position.
        var rawTable = new DataTable("RawData");
        rawTable.Columns.Add("LotCode", typeof(string));
        rawTable.Columns.Add("SiteCode", typeof(string));
        rawTable.Columns.Add("SiteDescription", typeof(string));
        rawTable.Columns.Add("StorageBinCode", typeof(string));
        rawTable.Columns.Add("StorageBinDescription", typeof(string));
        rawTable.Columns.Add("StorageLocation", typeof(string));
        rawTable.Columns.Add("LotDescription", typeof(string));
        rawTable.Columns.Add("LotAvailableQuantity", typeof(double));
        rawTable.Columns.Add("LotAllocatedQuantity", typeof(double));
        rawTable.Columns.Add("NutrientCode", typeof(string));
        rawTable.Columns.Add("NutrientDescription", typeof(string));
        rawTable.Columns.Add("Unit", typeof(string));
        rawTable.Columns.Add("OnProduct", typeof(double));
        rawTable.Columns.Add("OnDryMatter", typeof(double));
        rawTable.Columns.Add("Sequence", typeof(int));

        foreach (var row in rows)
        {
            var site = row.Site?.Description.GetText(_selectedDataLanguageId);
            // The site description is blanked when there is no Site or SiteId is -1. For example,
            // a row with SiteId -1 but a loaded Site still shows the site code and gets an empty
            // description.
            if (row.Site == null || row.SiteId == -1)
            {
                site = string.Empty;
            }

            // The values follow the column order exactly: 15 entries, with doubles at positions 8,
            // 9, 13 and 14 and the int Sequence last.
            var values = new List<object>
            {
                row.Lot.Code,
                row.Site?.Code ?? string.Empty,
                site,
                row.Lot.StorageBinEntity?.Code,
                row.Lot.StorageBinEntity?.Description.GetText(_selectedDataLanguageId),
                row.Lot.StorageLocation ?? string.Empty,
                row.Lot.Description.GetText(_selectedDataLanguageId),
                double.IsInfinity(row.Lot.VisualAvailableQuantity) ? 9.99999999999999e+307 : row.Lot.VisualAvailableQuantity, // fix infinity issue by using a large finite value instead
                row.Lot.VisualAllocatedQuantity,
                row.Nutrient.Code,
                row.Nutrient.Description.GetText(_selectedDataLanguageId),
                row.Nutrient.WeightBaseUnit?.Description.GetText(_selectedDataLanguageId),
                row.NutrientValueOnProduct,
                row.NutrientValueOnDryMatter,
                row.Sequence
            };
            rawTable.Rows.Add(values.ToArray());
        }

        // These captions give the display header for each column in turn, so "On DM" labels the
        // OnDryMatter column.
        var rawColumnCaptions = new List<string>();
        rawColumnCaptions.Add("Lot code");
        rawColumnCaptions.Add("Site code");
        rawColumnCaptions.Add("Site description");
        rawColumnCaptions.Add("Storage bin code");
        rawColumnCaptions.Add("Storage bin description");
        rawColumnCaptions.Add("Storage location");
        rawColumnCaptions.Add("Lot description");
        rawColumnCaptions.Add("Lot available quantity");
        rawColumnCaptions.Add("Lot allocated quantity");
        rawColumnCaptions.Add("Nutrient code");
        rawColumnCaptions.Add("Nutrient description");
        rawColumnCaptions.Add("Unit");
        rawColumnCaptions.Add("On product");
        rawColumnCaptions.Add("On DM");
        rawColumnCaptions.Add("Sequence");

        var rawSheet = new NorrorelSpreadsheetSheet
        {
            SourceTable = rawTable,
            ColumnCaptions = rawColumnCaptions,
            Title = "Raw data",
        };
        return rawSheet;
    }
}

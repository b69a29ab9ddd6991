/*
 * Produces the single raw-data spreadsheet sheet of the recipe nutrient deviations report.
 * CreateDataSheets sends the shared configuration to the server function that calculates the
 * report rows and keeps the deserialized rows in RawRecipeNutrientDeviationRows. It then copies
 * each row into a DataTable whose seventeen typed columns match the seventeen captions one to one.
 * The rows stay an empty list until CreateDataSheets has run.
 */
using System.Data;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports.RecipeNutrientDeviations;

/// <summary>
/// Builds the raw data sheet of the recipe nutrient deviations list report: one line per recipe and
/// nutrient with its values, limits, deviations and whether a limit is exceeded.
/// </summary>
public class RecipeNutrientDeviationsPreviewHelper
{
    /// <summary>
    /// Used only to execute the server function; the helper reaches the server through nothing
    /// else.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedRecipeNutrientDeviations _sharedRecipeNutrientDeviations;

    public RecipeNutrientDeviationsPreviewHelper(ViewModelBase viewModelBase,
        SharedRecipeNutrientDeviations sharedRecipeNutrientDeviations)
    {
        _viewModelBase = viewModelBase;
        _sharedRecipeNutrientDeviations = sharedRecipeNutrientDeviations;
    }

    /// <summary>
    /// The rows the sheet was built from, filled by CreateDataSheets.
    /// </summary>
    public List<ReportRecipeNutrientDeviationRow> RawRecipeNutrientDeviationRows { get; private set; } = [];

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // The whole configuration object is sent as the function argument, and the result's Json
        // is deserialized into the rows result.
        var functionResult = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateRecipeNutrientDeviationsReportRows,
            _sharedRecipeNutrientDeviations.Configuration);
        // Each call replaces the stored rows, so running it twice does not add to them.
        RawRecipeNutrientDeviationRows = functionResult.Result.Json
            .FromJson<ReportRecipeNutrientDeviationRowsResult>().RawRecipeNutrientDeviationRows;

        // Rows.Add fills cells by position, so this column order, the order of values in the loop
        // and the caption order must stay the same. Adding a column means changing all three at
        // the same index.
        var sourceTable = new DataTable();
        sourceTable.Columns.Add("RecipeCode", typeof(string));
        sourceTable.Columns.Add("RecipeDescription", typeof(string));
        sourceTable.Columns.Add("RecipeVersion", typeof(int));
        sourceTable.Columns.Add("NutrientCode", typeof(string));
        sourceTable.Columns.Add("NutrientDescription", typeof(string));
        sourceTable.Columns.Add("Unit", typeof(string));
        sourceTable.Columns.Add("Type", typeof(string));
        sourceTable.Columns.Add("ProductValue", typeof(double));
        sourceTable.Columns.Add("HistoricalProductValue", typeof(double));
        sourceTable.Columns.Add("RecipeValue", typeof(double));
        sourceTable.Columns.Add("Minimum", typeof(double));
        sourceTable.Columns.Add("Maximum", typeof(double));
        sourceTable.Columns.Add("LowerLimit", typeof(double));
        sourceTable.Columns.Add("UpperLimit", typeof(double));
        sourceTable.Columns.Add("LowerDeviation", typeof(double));
        sourceTable.Columns.Add("UpperDeviation", typeof(double));
        sourceTable.Columns.Add("LimitExceeded", typeof(bool));

        // A null value leaves the cell at the column default (empty).
        foreach (var row in RawRecipeNutrientDeviationRows)
        {
            // Because of the ?. chains, a row with no recipe, nutrient or unit still produces a
            // line, with null passed for those cells.
            sourceTable.Rows.Add(
                row.Recipe?.Code,
                row.Recipe?.DescriptionText,
                row.Recipe?.DisplayVersion,
                row.Nutrient?.Code,
                row.Nutrient?.DescriptionText,
                row.Unit?.Code,
                row.Type,
                row.ProductValue,
                row.HistoricalProductValue,
                row.RecipeValue,
                row.Minimum,
                row.Maximum,
                row.LowerLimit,
                row.UpperLimit,
                row.LowerDeviation,
                row.UpperDeviation,
                row.LimitExceeded);
        }

        // The list always holds exactly one sheet.
        return
        [
            new NorrorelSpreadsheetSheet
            {
                // The caption text and the title "Raw data" are fixed English strings, not
                // translate tokens, so they do not follow the user's language.
                SourceTable = sourceTable,
                ColumnCaptions =
                [
                    "Recipe code",
                    "Recipe description",
                    "Recipe version",
                    "Nutrient code",
                    "Nutrient description",
                    "Unit",
                    "Type",
                    "Product value",
                    "Historical product value",
                    "Recipe value",
                    "Minimum",
                    "Maximum",
                    "Lower limit",
                    "Upper limit",
                    "Lower deviation",
                    "Upper deviation",
                    "Limit exceeded"
                ],
                Title = "Raw data"
            }
        ];
    }
}

/*
 * Builds the "Raw data" sheet for the ingredient prices report preview, with one row per price row
 * returned by the backend. CreateDataSheets reads the application settings once and passes
 * UseArticles and UseFixedCosts to the schema, row and caption methods, so all three add the same
 * optional columns in the same places. The fixed cost and total price columns also depend on
 * _printSitePrices. The constructor derives that flag from whether the third selection collection
 * holds any ids.
 */
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

public class IngredientPricesPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedIngredientPrices _sharedIngredientPrices;
    /// <summary>
    /// Set once in the constructor. It is sent to the backend argument and also used for each
    /// customer description lookup.
    /// </summary>
    private readonly int _selectedDataLanguageId;
    /// <summary>
    /// This becomes true as soon as one id is in ObjectCollection3. With none selected, the fixed
    /// cost and total price columns are never added, even when fixed costs are in use.
    /// </summary>
    private readonly bool _printSitePrices;

    public IngredientPricesPreviewHelper(ViewModelBase viewModelBase, SharedIngredientPrices sharedIngredientPrices)
    {
        _viewModelBase = viewModelBase;
        _sharedIngredientPrices = sharedIngredientPrices;

        _selectedDataLanguageId = sharedIngredientPrices.Configuration.Settings.ReportLanguageId!.Value;
        _printSitePrices = sharedIngredientPrices.Configuration.Selections.ObjectCollection3.EntityIds.Count > 0;
    }

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // Read once here so that the schema, the rows and the captions all see the same flag
        // values.
        var appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        var rawDataSourceTable = GetRawDataSourceTable(appSettings.UseArticles, appSettings.UseFixedCosts);

        await SetRawDataRows(rawDataSourceTable, appSettings.UseArticles, appSettings.UseFixedCosts);

        var rawDataColumnCaptions = GetRawDataColumnCaptions(appSettings.UseArticles, appSettings.UseFixedCosts);

        var rowDataSheet = new NorrorelSpreadsheetSheet
        {
            SourceTable = rawDataSourceTable,
            ColumnCaptions = rawDataColumnCaptions,
            Title = "Raw data"
        };

        return [rowDataSheet];
    }

    /// <summary>
    /// Column names here are literal strings rather than IngredientColumnNames constants, and there
    /// are 14 base columns. For example, UseArticles and UseFixedCosts both true with no site id
    /// selected gives 16 columns. Selecting a site id adds the two cost columns, for 18.
    /// </summary>
    private DataTable GetRawDataSourceTable(bool useArticles, bool useFixedCosts)
    {
        var rawDataSourceTable = new DataTable();
        rawDataSourceTable.Columns.Add("PricelistCode", typeof(string));
        rawDataSourceTable.Columns.Add("PricelistDescription", typeof(string));
        rawDataSourceTable.Columns.Add("PricelistExtendedDescription", typeof(string));
        rawDataSourceTable.Columns.Add("PricelistCustomerDescription", typeof(string));
        rawDataSourceTable.Columns.Add("IngredientCode", typeof(string));
        rawDataSourceTable.Columns.Add("IngredientDescription", typeof(string));
        rawDataSourceTable.Columns.Add("IngredientExtendedDescription", typeof(string));
        rawDataSourceTable.Columns.Add("IngredientCustomerDescription", typeof(string));
        rawDataSourceTable.Columns.Add("SiteCode", typeof(string));
        rawDataSourceTable.Columns.Add("SiteDescription", typeof(string));
        rawDataSourceTable.Columns.Add("SiteExtendedDescription", typeof(string));
        rawDataSourceTable.Columns.Add("Price", typeof(double));
        rawDataSourceTable.Columns.Add("Unit", typeof(string));
        rawDataSourceTable.Columns.Add("Available", typeof(bool));

        if (useArticles)
        {
            rawDataSourceTable.Columns.Add("ArticleCode", typeof(string));
            rawDataSourceTable.Columns.Add("ArticleDescription", typeof(string));
        }

        if (_printSitePrices && useFixedCosts)
        {
            // These names contain spaces, which DataTable accepts. Fixed cost must come before
            // total price here, matching the row values and captions.
            rawDataSourceTable.Columns.Add("Fixed cost", typeof(double));
            rawDataSourceTable.Columns.Add("Total price", typeof(double));
        }

        return rawDataSourceTable;
    }

    private List<string> GetRawDataColumnCaptions(bool useArticles, bool useFixedCosts)
    {
        // The captions follow the schema index for index, including both optional pairs appended
        // in the same order.
        var rawDataColumnCaptions = new List<string>
        {
            "Price list code",
            "Price list description",
            "Price list extended description",
            "Price list customer description",
            "Ingredient code",
            "Ingredient description",
            "Ingredient extended description",
            "Ingredient customer description",
            "Site code",
            "Site description",
            "Site extended description",
            "Price",
            "Unit",
            "Available"
        };

        if (useArticles)
        {
            rawDataColumnCaptions.Add("Article code");
            rawDataColumnCaptions.Add("Article description");
        }

        if (_printSitePrices && useFixedCosts)
        {
            rawDataColumnCaptions.Add("Fixed cost");
            rawDataColumnCaptions.Add("Total price");
        }

        return rawDataColumnCaptions;
    }

    /// <summary>
    /// useFixedPrices receives the UseFixedCosts flag from CreateDataSheets.
    /// </summary>
    private async Task SetRawDataRows(DataTable rawDataSourceTable, bool useArticles, bool useFixedPrices)
    {
        // The ids of the first two selection collections are sent as arrays, together with the
        // report language id.
        var calculateIngredientPricesRowsArg = new CalculateIngredientPricesRowsArg(_sharedIngredientPrices.Configuration.Selections.ObjectCollection1.EntityIds.ToArray(),
             _sharedIngredientPrices.Configuration.Selections.ObjectCollection2.EntityIds.ToArray(), _selectedDataLanguageId);

        var response = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateIngredientPricesReportRows,
            _sharedIngredientPrices.Configuration, calculateIngredientPricesRowsArg);

        // A failed call leaves the table without rows, and the caller still gets a sheet with
        // headers.
        if (!response.Success)
            return;

        var rows = response.Result.Json.FromJson<List<ReportIngredientPricesRow>>();

        foreach (var row in rows)
        {
            var rowValues = new List<object?>
            {
                row.IngredientPricelist.Code,
                row.IngredientPricelist.DescriptionOrNoDescription,
                row.IngredientPricelist.ExtendedDescriptionText.WithoutCustomFormatTags(),
                row.IngredientPricelist.Customer.Description.GetText(_selectedDataLanguageId),
                row.Ingredient.Code,
                row.Ingredient.DescriptionOrNoDescription,
                row.Ingredient.ExtendedDescriptionText.WithoutCustomFormatTags(),
                row.Ingredient.Customer.Description.GetText(_selectedDataLanguageId)
            };
            
            rowValues.Add(row.Site.Code);
            // For a site with Id -1, both description columns repeat the site code instead of
            // descriptive text.
            rowValues.Add(row.Site.Id != -1 ? row.Site.DescriptionOrNoDescription : row.Site.Code);
            rowValues.Add(row.Site.Id != -1 ? row.Site.ExtendedDescriptionText.WithoutCustomFormatTags() : row.Site.Code);
            // Price takes the Value of VisualValue, while the fixed cost branch below reads
            // FixedCostValue from the same object.
            rowValues.Add(row.VisualValue.Value);
            rowValues.Add(row.DisplayUnit);
            rowValues.Add(row.IsAvailable);

            if (useArticles)
            {
                rowValues.Add(row.Ingredient.ArticleCode);
                rowValues.Add(row.Ingredient.Article.DescriptionOrNoDescription);
            }

            // This condition must match the one in GetRawDataSourceTable exactly. Two extra values
            // for a table without the cost columns would make Rows.Add throw.
            if (_printSitePrices && useFixedPrices)
            {
                rowValues.Add(row.VisualValue.FixedCostValue);
                rowValues.Add(row.VisualTotalValue);
            }

            rawDataSourceTable.Rows.Add(rowValues.ToArray());
        }
    }
}

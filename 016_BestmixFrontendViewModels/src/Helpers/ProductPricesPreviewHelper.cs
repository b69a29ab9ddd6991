/*
 * Builds the one "Raw data" sheet of a product price report preview. It asks the backend to
 * calculate the report rows for the shared configuration and flattens each row into a DataTable.
 * The sheet pairs that table with a parallel list of column captions. Text values are resolved in
 * the report language read once at construction. Article columns appear only when the application
 * settings enable articles. The column definitions, the per-row value order and the caption list
 * must stay in the same order, because rows and captions are matched to columns purely by
 * position.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System.Data;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class ProductPricesPreviewHelper
{
    /// <summary>
    /// Gives access to backend function calls and to the user's permissions.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;
    /// <summary>
    /// Holds the report configuration that is sent to the backend and that supplies the report
    /// language.
    /// </summary>
    private readonly SharedProductPrices _sharedProductPrices;

    private readonly bool _hasFoodFeature;
    private readonly int _selectedDataLanguageId;

    public ProductPricesPreviewHelper(ViewModelBase viewModelBase, SharedProductPrices sharedProductPrices)
    {
        this._viewModelBase = viewModelBase;
        this._sharedProductPrices = sharedProductPrices;
        // The null-forgiving Value throws InvalidOperationException when no report language is
        // configured, so the helper cannot be built without one.
        this._selectedDataLanguageId = sharedProductPrices.Configuration.Settings.ReportLanguageId!.Value;
        // Read once here; it decides whether the animal type column is captioned as a product
        // group.
        this._hasFoodFeature = this._viewModelBase.Permissions.HasFeature(BestmixFeature.Food);
    }

    #region Data sheets

    /// <summary>
    /// The settings are read once and the same UseArticles value goes to the table, the rows and
    /// the captions, so all three get the same column count, either 17 or 19.
    /// </summary>
    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        ApplicationSettings appSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        DataTable sourceTable = this.GetRawDataSourceTable(appSettings.UseArticles);
        await this.SetRawDataRows(sourceTable, appSettings.UseArticles);

        return [new NorrorelSpreadsheetSheet { SourceTable = sourceTable, ColumnCaptions = this.GetRawDataColumnCaptions(appSettings.UseArticles), Title = "Raw data" }];
    }

    /// <summary>
    /// Defines columns only, with no rows. SetRawDataRows fills it by position, so any column
    /// added, removed or moved here must be matched there and in GetRawDataColumnCaptions.
    /// </summary>
    private DataTable GetRawDataSourceTable(bool useArticles)
    {
        DataTable result = new DataTable();

        result.Columns.Add("PricelistCode", typeof(string));
        result.Columns.Add("PricelistDescription", typeof(string));
        result.Columns.Add("PricelistExtendedDescription", typeof(string));
        result.Columns.Add("PricelistCustomerDescription", typeof(string));
        result.Columns.Add("ProductCode", typeof(string));
        result.Columns.Add("ProductDescription", typeof(string));
        result.Columns.Add("ProductExtendedDescription", typeof(string));
        result.Columns.Add("ProductCustomerDescription", typeof(string));
        result.Columns.Add("ProductSiteDescription", typeof(string));
        result.Columns.Add("ProductVersion", typeof(int));
        result.Columns.Add("ProductPrice", typeof(double));
        result.Columns.Add("HistoricalProductPrice", typeof(double));
        // Inserted between HistoricalProductPrice and ProductAnimalType, which shifts every later
        // column by two when articles are used.
        if (useArticles)
        {
            result.Columns.Add("ArticleCode", typeof(string));
            result.Columns.Add("ArticleDescription", typeof(string));
        }
        result.Columns.Add("ProductAnimalType", typeof(string));
        result.Columns.Add("InclusionRate", typeof(double));
        result.Columns.Add("VersionInformation", typeof(string));
        result.Columns.Add("ValidFrom", typeof(string));
        result.Columns.Add("ValidTill", typeof(string));

        return result;
    }

    private List<string> GetRawDataColumnCaptions(bool useArticles)
    {
        List<string> columnCaptions =
        [
            "Price list code",
            "Price list description",
            "Price list extended description",
            "Price list customer description",
            "Product code",
            "Product description",
            "Product extended description",
            "Product customer description",
            "Product site description",
            "Product version",
            "Product price", 
            "Historical product price"
        ];
        if (useArticles)
        {
            columnCaptions.Add("Article code");
            columnCaptions.Add("Article description");
        }
        // Same column as ProductAnimalType; only the caption changes when the food feature is
        // present, while the data is still the product's AnimalType description.
        columnCaptions.Add(this._hasFoodFeature ? "Product product group" : "Product animal type");
        columnCaptions.Add("Inclusion rate");
        columnCaptions.Add("Product version information");
        columnCaptions.Add("Product valid from");
        columnCaptions.Add("Product valid till");

        return columnCaptions;
    }

    private async Task SetRawDataRows(DataTable sourceTable, bool useArticles)
    {
        // One backend call returns every report row for the configuration as JSON, which is
        // deserialized into the rows just below.
        FunctionResponse response = await this._viewModelBase.ExecuteFunction(ApiFunction.CalculateProductPricesReportRows, this._sharedProductPrices.Configuration);
        List<ReportProductPricesRow> rawDataRows = response.Result.Json.FromJson<List<ReportProductPricesRow>>()!;
        foreach (ReportProductPricesRow rawDataRow in rawDataRows)
        {
            // Values are collected in exact column order, because DataRowCollection.Add(object[])
            // assigns them by index.
            List<object?> objectGroup = new List<object?>();

            objectGroup.Add(rawDataRow.IngredientPricelist.Code);
            objectGroup.Add(rawDataRow.IngredientPricelist.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.IngredientPricelist.ExtendedDescription.GetText(this._selectedDataLanguageId));
            // Customer, Site, Article and AnimalType are optional, so the null-conditional calls
            // put a null into those cells instead of throwing.
            objectGroup.Add(rawDataRow.IngredientPricelist.Customer?.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.Product.Code);
            objectGroup.Add(rawDataRow.Product.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.Product.ExtendedDescription.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.Product.Customer?.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.Product.Site?.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.Product.Version);
            objectGroup.Add(rawDataRow.ProductPrice);
            objectGroup.Add(rawDataRow.HistoricalPrice);
            // Must use the same flag as GetRawDataSourceTable, or every later value would land in
            // the wrong column.
            if (useArticles)
            {
                objectGroup.Add(rawDataRow.Product.ArticleCode);
                objectGroup.Add(rawDataRow.Product.Article?.Description.GetText(this._selectedDataLanguageId));
            }
            objectGroup.Add(rawDataRow.Product.AnimalType?.Description.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.InclusionRate);
            objectGroup.Add(rawDataRow.VersionInformation.GetText(this._selectedDataLanguageId));
            objectGroup.Add(rawDataRow.ValidFrom);
            objectGroup.Add(rawDataRow.ValidTill);

            sourceTable.Rows.Add(objectGroup.ToArray());
        }
    }
    #endregion
}

/*
 * Builds the single "Raw data" spreadsheet sheet for the ingredient analysis report preview.
 * CreateDataSheets asks the backend to calculate the report rows from the shared wizard
 * configuration, deserializes the result, and passes the raw rows to CreateRawDataSheet.
 * CreateRawDataSheet lays those rows out as a DataTable with a caption list whose entries line up
 * with the columns. The report language chosen in the configuration is captured once, at
 * construction, and selects the text of every localized description.
 */
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

public class IngredientAnalysisPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedIngredientAnalysis _sharedIngredientAnalysis;
    private readonly int _selectedDataLanguageId;

    public IngredientAnalysisPreviewHelper(ViewModelBase viewModelBase,
        SharedIngredientAnalysis sharedIngredientAnalysis)
    {
        _viewModelBase = viewModelBase;
        _sharedIngredientAnalysis = sharedIngredientAnalysis;

        // ReportLanguageId must already be set on the configuration when the helper is created,
        // because the non-null assertion and .Value assume it has a value. It is read once here
        // and reused for every description lookup in the sheet.
        _selectedDataLanguageId = sharedIngredientAnalysis.Configuration.Settings.ReportLanguageId!.Value;
    }

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // Only an empty FunctionArgument goes with the configuration, so anything that should
        // shape the rows must be carried by the configuration object itself.
        var response = await _viewModelBase.ExecuteFunction
            (ApiFunction.CalculateIngredientAnalysisReportRows, _sharedIngredientAnalysis.Configuration, new FunctionArgument());

        // Of the deserialized result, only RawIngredientAnalysisRows feeds the sheet.
        var data = response.Result.Json.FromJson<ReportIngredientAnalysisRowsResult>()!;

        var rawDataSheet = CreateRawDataSheet(data.RawIngredientAnalysisRows);

        return [rawDataSheet];
    }

    private NorrorelSpreadsheetSheet CreateRawDataSheet(List<ReportIngredientAnalysisRow> rows)
    {
        // The settings are read once per sheet, so the UseArticles checks for the columns, for
        // each row and for the captions all see the same value.
        var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        // Columns are positional: Rows.Add fills them in the order they are added here, and the
        // caption list must follow the same order. Without articles the table has 12 columns. With
        // UseArticles, the two article columns sit between OnDryMatter and Sequence, giving 14.
        var rawDataSourceTable = new DataTable("RawData");
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientCode, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientCustomer, typeof(string));
        rawDataSourceTable.Columns.Add("NutrientCode", typeof(string));
        rawDataSourceTable.Columns.Add("NutrientDescription", typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.Unit, typeof(string));
        rawDataSourceTable.Columns.Add("SiteCode", typeof(string));
        rawDataSourceTable.Columns.Add("SiteDescription", typeof(string));
        rawDataSourceTable.Columns.Add("OnProduct", typeof(double));
        rawDataSourceTable.Columns.Add("OnDryMatter", typeof(double));

        // The same condition appears again in the row loop and in the caption list, and all three
        // must change together. If the row values outnumber the columns, Rows.Add throws. A
        // mismatch in the captions instead mislabels the columns.
        if (applicationSettings.UseArticles)
        {
            rawDataSourceTable.Columns.Add(IngredientColumnNames.ArticleCode, typeof(string));
            rawDataSourceTable.Columns.Add(IngredientColumnNames.ArticleDescription, typeof(string));
        }

        rawDataSourceTable.Columns.Add("Sequence", typeof(int));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientFolder, typeof(string));

        foreach (var row in rows)
        {
            var rowValues = new List<object>();
            rowValues.Add(row.Ingredient.Code);
            rowValues.Add(row.Ingredient.Description.GetText(_selectedDataLanguageId));
            rowValues.Add(row.Ingredient.Customer.Description.GetText(_selectedDataLanguageId));
            rowValues.Add(row.Nutrient.Code);
            rowValues.Add(row.Nutrient.Description.GetText(_selectedDataLanguageId));
            
            // WeightBaseUnit can be null, in which case the Unit cell receives null instead of a
            // text.
            rowValues.Add(row.Nutrient.WeightBaseUnit?.Description.GetText(_selectedDataLanguageId));
            rowValues.Add(row.Site.Code);
            // A site whose Id is -1 shows its code in the description column instead of a
            // localized text.
            rowValues.Add(row.Site.Id != -1 ? row.Site.Description.GetText(_selectedDataLanguageId) : row.Site.Code);
            rowValues.Add(row.NutrientValueOnProduct);
            rowValues.Add(row.NutrientValueOnDryMatter);

            if (applicationSettings.UseArticles)
            {
                rowValues.Add(row.Ingredient.ArticleCode);
                rowValues.Add(row.Ingredient.Article?.Description.GetText(_selectedDataLanguageId));
            }

            rowValues.Add(row.Sequence);
            var ingredientFolderDescription = row.Ingredient.Folder.Description.GetText(_selectedDataLanguageId);
            // When the folder has no description in the report language (null, empty or
            // whitespace), the folder code is shown instead.
            rowValues.Add(ingredientFolderDescription.IsNullOrWhiteSpace() ? row.Ingredient.Folder.Code : ingredientFolderDescription);

            rawDataSourceTable.Rows.Add(rowValues.ToArray());
        }

        // Captions are matched to columns by index, not by name, so this list mirrors the column
        // order above one for one.
        var rawDataColumnCaptions = new List<string>
        {
            IngredientColumnCaptions.IngredientCode,
            IngredientColumnCaptions.IngredientDescription,
            IngredientColumnCaptions.IngredientCustomer,
            "Nutrient code",
            "Nutrient description",
            IngredientColumnCaptions.Unit,
            "Site code",
            "Site description",
            "On product",
            "On DM",
        };

        if (applicationSettings.UseArticles)
        {
            rawDataColumnCaptions.Add(IngredientColumnCaptions.ArticleCode);
            rawDataColumnCaptions.Add(IngredientColumnCaptions.ArticleDescription);
        }

        rawDataColumnCaptions.Add("Sequence");
        rawDataColumnCaptions.Add(IngredientColumnCaptions.IngredientFolder);

        var rawDataSheet = new NorrorelSpreadsheetSheet
        {
            SourceTable = rawDataSourceTable,
            ColumnCaptions = rawDataColumnCaptions,
            Title = "Raw data"
        };

        return rawDataSheet;
    }
}

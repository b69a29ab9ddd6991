/*
 * Produces the "Raw data" sheet for the ingredient declaration report preview. CreateDataSheets
 * runs three steps in order: it builds an empty 14-column schema, fills it with rows the backend
 * calculates from the wizard's selections, and then builds the captions that label those columns.
 * The schema method, the row loop and the caption list must keep the same column order, because
 * DataTable rows and captions are matched by index, not by name.
 */
using System.Collections.ObjectModel;
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientReports;

public class IngredientDeclarationPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedIngredientDeclaration _sharedState;

    public IngredientDeclarationPreviewHelper(ViewModelBase viewModelBase,
        SharedIngredientDeclaration sharedState)
    {
        _viewModelBase = viewModelBase;
        _sharedState = sharedState;
    }

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        // The schema is created first so SetRawDataRows can append rows to it. When the backend
        // call fails, the sheet still comes back with its headers but no rows.
        var rawDataSourceTable = GetRawDataSourceTable();

        await SetRawDataRows(rawDataSourceTable);

        var rawDataColumnCaptions = GetRawDataColumnCaptions();

        var rawDataSheet = new NorrorelSpreadsheetSheet
        {
            SourceTable = rawDataSourceTable,
            ColumnCaptions = rawDataColumnCaptions,
            Title = "Raw data"
        };

        return [rawDataSheet];
    }

    private DataTable GetRawDataSourceTable()
    {
        // Column types matter when rows are added: the percentage column holds a double and
        // ProcessingAid a bool. The matching row values in SetRawDataRows must therefore be
        // convertible to those types.
        var rawDataSourceTable = new DataTable();
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientCode, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.IngredientExtendedDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.ArticleCode, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.ArticleDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.DeclarationIngredientCode, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.DeclarationIngredientDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.DeclarationCategoryCode, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.DeclarationCategoryDescription, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.PercentageSign, typeof(double));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.ProcessingAid, typeof(bool));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.Allergens, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.Addenda, typeof(string));
        rawDataSourceTable.Columns.Add(IngredientColumnNames.DeclarationSet, typeof(string));
        
        return rawDataSourceTable;
    }

    /// <summary>
    /// Each caption labels the column at the same index in GetRawDataSourceTable, so a new column
    /// needs its caption inserted at the same position.
    /// </summary>
    private List<string> GetRawDataColumnCaptions()
    {
        var rawDataColumnCaptions = new List<string>
        {
            IngredientColumnCaptions.IngredientCode,
            IngredientColumnCaptions.IngredientDescription,
            IngredientColumnCaptions.IngredientExtendedDescription,
            IngredientColumnCaptions.ArticleCode,
            IngredientColumnCaptions.ArticleDescription,
            IngredientColumnCaptions.DeclarationIngredientCode,
            IngredientColumnCaptions.DeclarationIngredientDescription,
            IngredientColumnCaptions.DeclarationCategoryCode,
            IngredientColumnCaptions.DeclarationCategoryDescription,
            IngredientColumnCaptions.PercentageSign,
            IngredientColumnCaptions.ProcessingAid,
            IngredientColumnCaptions.Allergens,
            IngredientColumnCaptions.Addenda,
            IngredientColumnCaptions.DeclarationSet
        };

        return rawDataColumnCaptions;
    }

    private async Task SetRawDataRows(DataTable rawDataSourceTable)
    {
        // The first selection collection supplies the folder ids and the second the declaration
        // set ids. Both are wrapped as read-only collections for the argument.
        ReadOnlyCollection<int> listIngredientFolderIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToReadOnlyCollection();
        ReadOnlyCollection<int> listDeclarationSetIds = _sharedState.Configuration.Selections.ObjectCollection2.EntityIds.ToReadOnlyCollection();

        // ShowUnassignedIngredients is sent with the ids, so the backend decides which ingredients
        // appear; no filtering happens on this side.
        var calculateIngredientDeclarationReportRowsArg = new CalculateIngredientDeclarationReportRowsArg(
            listIngredientFolderIds, listDeclarationSetIds, _sharedState.Configuration.Settings.ShowUnassignedIngredients);

        var response = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateIngredientDeclarationReportRows, _sharedState.Configuration, calculateIngredientDeclarationReportRowsArg);

        // On failure the method returns quietly and leaves the table empty instead of throwing.
        if (!response.Success)
            return;

        var rows = response.Result.Json.FromJson<List<ReportIngredientDeclarationRow>>();

        foreach (var row in rows)
        {
            // The first five values come from the ingredient itself and fill the ingredient and
            // article columns in schema order.
            var rowValues = new List<object>
            {
                row.Ingredient.Code,
                row.Ingredient.DescriptionOrNoDescription,
                row.Ingredient.ExtendedDescriptionText,
                row.Ingredient.ArticleCode,
                row.Ingredient.ArticleDescription
            };

            // The declaration ingredient, category and set are optional on a row. When one is
            // absent, the null-conditional access yields null for the value taken from it.
            rowValues.Add(row.DeclarationIngredient?.Code);
            // Descriptions pass through WithoutCustomFormatTags so the spreadsheet cell holds the
            // text without custom format tags.
            rowValues.Add((row.DeclarationIngredient?.DescriptionOrNoDescription).WithoutCustomFormatTags());
            rowValues.Add(row.DeclarationCategory?.Code);
            rowValues.Add((row.DeclarationCategory?.DescriptionOrNoDescription).WithoutCustomFormatTags());
            rowValues.Add(row.Percentage);
            
            rowValues.Add(row.ProcessingAid);
            rowValues.Add(row.AllergensDisplayValue);
            rowValues.Add(row.AddendaDisplayValue);
            rowValues.Add(row.DeclarationSet?.DescriptionOrNoDescription);

            // The array carries exactly 14 values in schema order. An extra value would make
            // Rows.Add throw.
            rawDataSourceTable.Rows.Add(rowValues.ToArray());
        }
    }
}

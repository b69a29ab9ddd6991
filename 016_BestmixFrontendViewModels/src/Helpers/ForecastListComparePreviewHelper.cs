/*
 * Builds the single "Raw data" spreadsheet sheet for the forecast list compare preview.
 * CreateDataSheets first creates an empty DataTable, then sets Unit, then asks the backend
 * function CalculateForecastListCompareReportRows for the rows and adds them to the table by
 * position. The seven middle columns describe either recipes or rations, chosen by the configured
 * forecast-for type. The table columns, the caption list and each row array must keep the same
 * order and count, 13 in both layouts, because cells and captions are matched by index.
 */
using System.Data;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class ForecastListComparePreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedForecastListCompare _sharedState;
    private readonly bool _hasFoodFeature;
    /// <summary>
    /// Number of decimals applied to the Forecast column through _columnDecimalFormatting.
    /// </summary>
    private readonly int _consumptionDecimals;
    public ListUnit Unit { get; set; }
    /// <summary>
    /// Maps a zero-based column index to its display decimals. It is filled while rows are added,
    /// so it stays empty when no rows come back.
    /// </summary>
    private Dictionary<int, int> _columnDecimalFormatting = new Dictionary<int, int>();

    public ForecastListComparePreviewHelper(ViewModelBase viewModelBase, SharedForecastListCompare sharedState)
    {
        _viewModelBase = viewModelBase;
        _sharedState = sharedState;
        _hasFoodFeature = _viewModelBase.Permissions.HasFeature(BestmixFeature.Food);
        // The user setting is stored as JSON. When the key has no value, the null-conditional
        // chain yields null and 4 decimals are used.
        _consumptionDecimals = ViewModelBase.ApplicationServices.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
    }

    /// <summary>
    /// Order matters here. Unit must be set before SetRawDataRows, because every row copies Unit's
    /// description into the Unit column.
    /// </summary>
    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        var sourceTable = GetRawDataSourceTable();
        CreateAndSetSharedBusinessServices(_viewModelBase.SharedBusinessServices);
        await SetRawDataRows(sourceTable);

        return new List<NorrorelSpreadsheetSheet>
        {
            new NorrorelSpreadsheetSheet
            {
                SourceTable = sourceTable,
                ColumnCaptions = GetRawDataColumnCaptions(),
                Title = "Raw data",
                ColumnDecimals = _columnDecimalFormatting
            }
        };
    }

    /// <summary>
    /// Reads the consumption weight unit from a new WorkingDataSet for the current client context
    /// and stores it in Unit. The argument passed in is not read.
    /// </summary>
    private void CreateAndSetSharedBusinessServices(ISharedBusinessServices sharedServices) =>
        Unit = new WorkingDataSet(_viewModelBase.ClientContext).ConsumptionWeightUnit;

    /// <summary>
    /// Columns added without a type default to string in a DataTable. Only Forecast and
    /// InclusionRate are typed as double.
    /// </summary>
    private DataTable GetRawDataSourceTable()
    {
        var table = new DataTable();
        table.Columns.Add("ForecastListCode", typeof(string));
        table.Columns.Add("ForecastListDescription", typeof(string));
        table.Columns.Add("ForecastListCustomer", typeof(string));
        if (_sharedState.Configuration.Settings.ForecastForTypeName == BestmixForecastForType.Recipes.Name)
        {
            table.Columns.Add("RecipeCode");
            table.Columns.Add("RecipeDescription");
            table.Columns.Add("RecipeFolder");
            table.Columns.Add("RecipeSite");
            table.Columns.Add("RecipeCustomer");
            table.Columns.Add("RecipeVersion");
            table.Columns.Add("RecipeAnimalType");
        }
        else
        {
            table.Columns.Add("RationCode");
            table.Columns.Add("RationDescription");
            table.Columns.Add("RationFolder");
            table.Columns.Add("RationSite");
            table.Columns.Add("RationCustomer");
            table.Columns.Add("RationVersion");
            table.Columns.Add("RationAnimalType");
        }
        table.Columns.Add("Forecast", typeof(double));
        table.Columns.Add("Unit", typeof(string));
        table.Columns.Add("InclusionRate", typeof(double));
        return table;
    }

    /// <summary>
    /// Must mirror GetRawDataSourceTable entry for entry, since captions are applied by position.
    /// </summary>
    private List<string> GetRawDataColumnCaptions()
    {
        var columnCaptions = new List<string>();
        columnCaptions.Add("Forecast list code");
        columnCaptions.Add("Forecast list description");
        columnCaptions.Add("Forecast list customer");
        if (_sharedState.Configuration.Settings.ForecastForTypeName == BestmixForecastForType.Recipes.Name)
        {
            columnCaptions.Add("Recipe code");
            columnCaptions.Add("Recipe description");
            columnCaptions.Add("Recipe folder");
            columnCaptions.Add("Recipe site");
            columnCaptions.Add("Recipe customer");
            columnCaptions.Add("Recipe version");
            // Only the caption changes with the Food feature. The underlying column is still named
            // RecipeAnimalType and holds the animal type description.
            columnCaptions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
        }
        else
        {
            columnCaptions.Add("Ration code");
            columnCaptions.Add("Ration description");
            columnCaptions.Add("Ration folder");
            columnCaptions.Add("Ration site");
            columnCaptions.Add("Ration customer");
            columnCaptions.Add("Ration version");
            columnCaptions.Add(_hasFoodFeature ? "Ration product group" : "Ration animal type");
        }
        columnCaptions.Add("Forecast");
        columnCaptions.Add("Unit");
        columnCaptions.Add("Inclusion rate");
        return columnCaptions;
    }

    /// <summary>
    /// Sends the selected forecast list ids and the recipe or ration ids to the backend, then turns
    /// each returned row into an object array in column order.
    /// </summary>
    private async Task SetRawDataRows(DataTable sourceTable)
    {
        var bestmixForecastForType = BestmixForecastForType.GetByName(_sharedState.Configuration.Settings.ForecastForTypeName);
        // Recipes are read from ObjectCollection2 and rations from ObjectCollection3.
        // ObjectCollection1 supplies the forecast list ids in the argument below.
        var comparableRecipeOrRationIds =
            bestmixForecastForType == BestmixForecastForType.Recipes
            ? _sharedState.Configuration.Selections.ObjectCollection2.EntityIds.ToReadOnlyCollection()
            : _sharedState.Configuration.Selections.ObjectCollection3.EntityIds.ToReadOnlyCollection();
        var functionArg = new CalculateForecastListCompareReportRowsArg
        (
            _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToReadOnlyCollection(),
            comparableRecipeOrRationIds,
            bestmixForecastForType.Name,
            _sharedState.Configuration.Settings.DoShowEmptyValues
        );
        var response = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateForecastListCompareReportRows, _sharedState.Configuration, functionArg);
        // On failure nothing is added, so the sheet keeps its headers and has no rows.
        if (response.Success)
        {
            var listCompareRows = response.Result.Json.FromJson<List<ReportForecastListCompareRow>>();
            foreach (var listCompareRow in listCompareRows)
            {
                // Forecast list fields use null-conditional access, so a row without a forecast
                // list gets null in its first three cells.
                var row = new List<object>
                {
                    listCompareRow.ForecastList?.Code,
                    listCompareRow.ForecastList?.DescriptionOrNoDescription,
                    listCompareRow.ForecastList?.Customer?.DescriptionOrNoDescription
                };
                if (bestmixForecastForType == BestmixForecastForType.Recipes)
                {
                    row.Add(listCompareRow.Recipe.Code);
                    row.Add(listCompareRow.Recipe.DescriptionOrNoDescription);
                    row.Add(listCompareRow.Recipe.Folder.DescriptionOrNoDescription);
                    row.Add(listCompareRow.Recipe.SiteDescription);
                    row.Add(listCompareRow.Recipe.CustomerDescription);
                    row.Add(listCompareRow.Recipe.DisplayVersion);
                    row.Add(listCompareRow.Recipe.AnimalType.DescriptionOrNoDescription);
                }
                else
                {
                    row.Add(listCompareRow.Ration.Code);
                    row.Add(listCompareRow.Ration.DescriptionOrNoDescription);
                    row.Add(listCompareRow.Ration.Folder.DescriptionOrNoDescription);
                    row.Add(listCompareRow.Ration.SiteDescription);
                    row.Add(listCompareRow.Ration.Customer?.DescriptionOrNoDescription);
                    row.Add(listCompareRow.Ration.DisplayVersion);
                    row.Add(listCompareRow.Ration.AnimalType.DescriptionOrNoDescription);
                }
                row.Add(listCompareRow.Forecast);
                // After Forecast is added, the row holds 3 + 7 + 1 = 11 items, so the Forecast
                // column index is 10. TryAdd keeps only the first entry and ignores the same key
                // on later rows.
                _columnDecimalFormatting.TryAdd(row.Count - 1, _consumptionDecimals);
                // The same Unit description is written to every row. It is null when Unit is not
                // set.
                row.Add(Unit?.DescriptionOrNoDescription);
                // The inclusion rate is read from Recipe in the recipe layout. The ration list object
                // carries no inclusion rate, so the cell stays empty in the ration layout.
                row.Add(bestmixForecastForType == BestmixForecastForType.Recipes ? listCompareRow.Recipe.VisualInclusionRate : null);
                // DataRowCollection.Add maps array items to columns by position, so the array
                // length and order must match the table built in GetRawDataSourceTable.
                sourceTable.Rows.Add(row.ToArray());
            }
        }
    }
}

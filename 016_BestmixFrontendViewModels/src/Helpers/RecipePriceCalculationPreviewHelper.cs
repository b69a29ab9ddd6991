/*
 * Builds the spreadsheet preview for a batch recipe price calculation and collects the changed
 * prices for saving. CreateDataSheets calls the server calculation again and again with the
 * selected recipe ids still left. It gathers the result rows until every id has been reported as
 * either processed or lacking an active product, then builds one sheet from them. The rows stay in
 * a field, so PrepareRecipePricesDataForSave must run after CreateDataSheets. CreateSheet lays out
 * fixed recipe and price list columns, then one column per selected parameter, then optional
 * article columns, and writes row values and captions in that same order.
 */
using System.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices;
using Parameter = Bestmix.Domain.DomainObjects.Parameter;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class RecipePriceCalculationPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedRecipePriceCalculation _sharedConfiguration;
    /// <summary>
    /// Language used for multilingual texts in the sheet; it keeps the int default when the
    /// configuration sets no report language.
    /// </summary>
    private readonly int _selectedDataLanguageId;

    /// <summary>
    /// Written by CreateDataSheets and read by PrepareRecipePricesDataForSave; it is unassigned
    /// until CreateDataSheets has run.
    /// </summary>
    private List<BatchProcessingCalculatePricesRow> _recipeCalculatePricesRows;

    public RecipePriceCalculationPreviewHelper(ViewModelBase viewModelBase, SharedRecipePriceCalculation sharedConfiguration)
    {
        _viewModelBase        = viewModelBase;
        _sharedConfiguration  = sharedConfiguration;
        
        if (_sharedConfiguration.Configuration.Settings.ReportLanguageId.HasValue)
        {
            _selectedDataLanguageId = _sharedConfiguration.Configuration.Settings.ReportLanguageId.Value;
        }
    }
    
    public async Task<List<NorrorelSpreadsheetSheet>?> CreateDataSheets(List<int> recipeIdsWithoutActiveProduct)
    {
        // Cleared first so that a repeated preview does not keep rows from the previous run.
        _recipeCalculatePricesRows = [];

        // Get original recipe ids selected
        var recipeIds = _sharedConfiguration.Configuration.Selections.ObjectCollection1.EntityIds.ToList();

        // A single call may settle only part of the ids. Example: with [1,2,3] selected, a
        // response that processed [1] and found [2] without an active product leaves [3] for the
        // next round.
        while(recipeIds.Any())
        {
            var updatedRecipePrices = await _viewModelBase.ExecuteFunction(ApiFunction.CalculateBatchProcessingRecipePriceCalculationRows, _sharedConfiguration.Configuration, new FunctionArgument().WithBool(true)
                                                                                                                                                                                            .WithIntList(recipeIds));
            if (!updatedRecipePrices.Success)
            {
                // Rows from earlier rounds are dropped, and null tells the caller that no sheet
                // was produced.
                _recipeCalculatePricesRows = [];
                return null;
            }

            var updatedRecipePricesResult = updatedRecipePrices.Result.Json.FromJson<CalculateBatchProcessingRecipePriceCalculationRowsResult>();

            _recipeCalculatePricesRows.AddRange(updatedRecipePricesResult.ResultRows);

            var newPricelists = updatedRecipePricesResult.ProcessedRecipeIds.Concat(updatedRecipePricesResult.RecipeIdsWithoutActiveProduct);
            recipeIds                  = recipeIds.Except(newPricelists).ToList();
            // When the caller passes a list, it gathers the ids without an active product from
            // every round.
            recipeIdsWithoutActiveProduct?.AddRange(updatedRecipePricesResult.RecipeIdsWithoutActiveProduct);
        }

        var sheet = CreateSheet(_recipeCalculatePricesRows);
        // Marks the shared configuration as matching the preview that was just built.
        _sharedConfiguration.HasPendingChanges = false;

        return [sheet];
    }
    
    /// <summary>
    /// Only rows whose price list value changed are returned; the row's ProductMasterPrice is sent
    /// as VisualRecipePrice.
    /// </summary>
    public List<BatchProcessingRecipePricesSaveDataArg> PrepareRecipePricesDataForSave()
    {
         var recipePricesSaveData = new List<BatchProcessingRecipePricesSaveDataArg>();
          
          _recipeCalculatePricesRows.Where(x => x.HasValueChangedForRecipePricelist).ForEach(y =>
          {
              recipePricesSaveData.Add(new BatchProcessingRecipePricesSaveDataArg
              {  
                  ProductMasterId = y.ProductMasterId,
                  RecipePricelistId = y.RecipePricelistId,
                  VisualRecipePrice = y.ProductMasterPrice,
                  HasValueChangedForRecipePricelist = y.HasValueChangedForRecipePricelist
              });
          });

          return recipePricesSaveData;
    }
    
    private NorrorelSpreadsheetSheet CreateSheet(List<BatchProcessingCalculatePricesRow> rows)
    {
        var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        var priceValueDecimalsSetting = _viewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        // Uses 2 decimals when the user has no setting; otherwise the stored JSON value is read as
        // an int.
        var priceValueDecimals = priceValueDecimalsSetting == null ? 2 : priceValueDecimalsSetting.FromJson<int>();

        var rawData = new DataTable("RawData");
        rawData.Columns.Add("PricelistCode", typeof(string));
        rawData.Columns.Add("PricelistDescription", typeof(string));
        rawData.Columns.Add("PricelistExtendedDescription", typeof(string));
        rawData.Columns.Add("RecipeCode", typeof(string));
        rawData.Columns.Add("RecipeDescription", typeof(string));
        rawData.Columns.Add("RecipeExtendedDescription", typeof(string));
        rawData.Columns.Add("RecipeCustomer", typeof(string));
        rawData.Columns.Add("RecipeSite", typeof(string));
        rawData.Columns.Add("RecipePrice", typeof(double));

        // One column per selected parameter, in selection order. Price, price field list, numeric
        // and numeric field list types become double, NumericInt becomes int, and every other type
        // becomes string.
        foreach (var parameter in _sharedConfiguration.Configuration.Selections.ObjectCollection3.ListObjects.Cast<ListParameter>())
        {
            if (parameter.DataType == NorrorelDataType.Price || parameter.DataType == NorrorelDataType.PriceFieldList ||
                parameter.DataType == NorrorelDataType.Numeric || parameter.DataType == NorrorelDataType.NumericFieldList)
            {
                rawData.Columns.Add(parameter.Code, typeof(double));
            }
            else if (parameter.DataType == NorrorelDataType.NumericInt)
            {
                rawData.Columns.Add(parameter.Code, typeof(int));
            }
            else
            {
                rawData.Columns.Add(parameter.Code, typeof(string));
            }
        }

        // Article columns come after the parameter columns here, in each row and in the captions.
        if (applicationSettings.UseArticles)
        {
            rawData.Columns.Add("ArticleCode", typeof(string));
            rawData.Columns.Add("ArticleDescription", typeof(string));
        }

        foreach (var row in rows)
        {
            var rowData = new List<object?>();
            rowData.Add(row.RecipePricelist.Code);
            rowData.Add(row.RecipePricelist.Description.GetText(_selectedDataLanguageId));
            rowData.Add(row.RecipePricelist.ExtendedDescription.GetText(_selectedDataLanguageId));
            rowData.Add(row.ProductMaster.Code);
            rowData.Add(row.ProductMaster.Description.GetText(_selectedDataLanguageId));
            rowData.Add(row.ProductMaster.ExtendedDescription.GetText(_selectedDataLanguageId));
            rowData.Add(row.ProductMaster.Customer.Description.GetText(_selectedDataLanguageId));
            rowData.Add(row.ProductMaster.Site.Description.GetText(_selectedDataLanguageId));
            // The price is formatted to the user's number of price decimals before it goes into
            // the RecipePrice column.
            rowData.Add(row.ProductMasterPrice.FormatWithNumberOfDecimals(priceValueDecimals));
            // Parameter values are added by position, so ParameterValues must match the selected
            // parameters in order and count.
            rowData.AddRange(row.ParameterValues.Select(parameter => parameter.Value.FormatForReport(_selectedDataLanguageId, false)));

            if (applicationSettings.UseArticles)
            {
                rowData.Add(row.ProductMaster.ArticleCode);
                rowData.Add(row.ProductMaster.Article?.Description.GetText(_selectedDataLanguageId));
            }

            // Rows.Add with an array fills the columns by position, so this order must match the
            // order in which the columns were added above.
            rawData.Rows.Add(rowData.ToArray());
        }

        var columnCaptions = new List<string>();
        columnCaptions.Add("Price list code");
        columnCaptions.Add("Price list description");
        columnCaptions.Add("Price list extended description");
        columnCaptions.Add("Recipe code");
        columnCaptions.Add("Recipe description");
        columnCaptions.Add("Recipe extended description");
        columnCaptions.Add("Recipe customer description");
        columnCaptions.Add("Recipe site description");
        columnCaptions.Add("Recipe price");
        // Parameter columns are captioned with the parameter code, in the same order as the
        // columns.
        columnCaptions.AddRange(_sharedConfiguration.Configuration.Selections.ObjectCollection3.ListObjects.Cast<ListParameter>().Select(parameter => parameter.Code));

        if (applicationSettings.UseArticles)
        {
            columnCaptions.Add("Article code");
            columnCaptions.Add("Article description");
        }

        // The preview is always this one sheet built from the raw table.
        return new NorrorelSpreadsheetSheet
        {
            SourceTable    = rawData,
            ColumnCaptions = columnCaptions,
            Title          = "Raw data"
        };
    }
}

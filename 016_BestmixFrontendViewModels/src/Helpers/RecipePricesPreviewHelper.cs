/*
 * Builds a one-sheet spreadsheet preview of recipe prices, with one table row per report row
 * returned by an API function. CreateDataSheets reads the application settings once and passes the
 * same article and recipe-version flags to three separate builders: table columns, row values and
 * column captions. All three add entries in the same order under the same flags.
 * DataTable.Rows.Add places values by position, so a change to one list needs the matching change
 * in the other two.
 */
using System.Data;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Newtonsoft.Json;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using ApiFunctions = Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class RecipePricesPreviewHelper
{
    private readonly ViewModelBase _viewModelBase;
    private readonly SharedRecipePrices _sharedRecipePrices;
    /// <summary>
    /// Read once at construction. It only switches the caption of the animal type column; the
    /// column and its values stay the same.
    /// </summary>
    private readonly bool _hasFoodFeature;
    
    public RecipePricesPreviewHelper(ViewModelBase viewModelBase, 
        SharedRecipePrices sharedRecipePrices)
    {
        _viewModelBase = viewModelBase;
        _sharedRecipePrices = sharedRecipePrices;

        // The Bestmix feature value is cast to the framework enum type because HasFeature takes
        // that type.
        _hasFoodFeature = _viewModelBase.Permissions.HasFeature((NorrorelEnums.NorrorelFeature)Bestmix.Domain.NorrorelEnums.BestmixFeature.Food);
    }

    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        var appSettings =
            new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        // The table must exist before rows are added. Both calls get the flags from the same
        // settings instance, so the column set and the values per row agree.
        var sourceTable = GetRawDataSourceTable(appSettings.UseArticles, appSettings.UseRecipeVersions);
        await SetRawDataRows(sourceTable, appSettings.UseArticles, appSettings.UseRecipeVersions);
        
        return
        [
            new NorrorelSpreadsheetSheet
            {
                SourceTable = sourceTable,
                ColumnCaptions = GetRawDataColumnCaptions(appSettings.UseArticles, appSettings.UseRecipeVersions),
                Title = "Raw data"
            }
        ];
    }
    
    /// <summary>
    /// Columns come in this order: price list, recipe, optional article, forecast, dimension,
    /// animal type, inclusion rate and optional version information. With both flags off there are
    /// 4 + 8 + 1 + 2 + 1 + 1 = 17 columns; with both on there are 20.
    /// </summary>
    private DataTable GetRawDataSourceTable(bool useArticles, bool useRecipeVersions)
    {
        var sourceTable = new DataTable();
        
        //Pricelist columns
        sourceTable.Columns.Add("PricelistCode", typeof(string));
        sourceTable.Columns.Add("PricelistDescription", typeof(string));
        sourceTable.Columns.Add("PricelistExtendedDescription", typeof(string));
        sourceTable.Columns.Add("PricelistCustomerDescription", typeof(string));
        
        //Recipe columns
        sourceTable.Columns.Add("RecipeCode", typeof(string));
        sourceTable.Columns.Add("RecipeDescription", typeof(string));
        sourceTable.Columns.Add("RecipeExtendedDescription", typeof(string));
        sourceTable.Columns.Add("RecipeCustomerDescription", typeof(string));
        sourceTable.Columns.Add("RecipeSiteDescription", typeof(string));
        sourceTable.Columns.Add("RecipeVersion", typeof(int));
        sourceTable.Columns.Add("RecipePrice", typeof(double));
        sourceTable.Columns.Add("ActiveProductPrice", typeof(double));
        
        if (useArticles)
        {
            sourceTable.Columns.Add("ArticleCode", typeof(string));
            sourceTable.Columns.Add("ArticleDescription", typeof(string));
        }
        
        //Forecast
        sourceTable.Columns.Add("Forecast", typeof(double));
        
        //Dimension
        sourceTable.Columns.Add("DimensionCode", typeof(string));
        sourceTable.Columns.Add("DimensionDescription", typeof(string));
        
        //Animal types
        sourceTable.Columns.Add("RecipeAnimalType", typeof(string));
        
        //Inclusion rate
        sourceTable.Columns.Add("InclusionRate", typeof(double));
        
        //Version inormation
        if (useRecipeVersions)
        {
            sourceTable.Columns.Add("RecipeVersionInformation", typeof(string));
        }
 
        return sourceTable;
    }

    /// <summary>
    /// Returns one caption per column from GetRawDataSourceTable, under the same flags and in the
    /// same order. For example, with both flags off the list also has 17 entries.
    /// </summary>
    private List<string> GetRawDataColumnCaptions(bool useArticles, bool useRecipeVersions)
    {
        List<string> captions =
        [
            "Price list code",
            "Price list description",
            "Price list extended description",
            "Price list customer description",
            
            "Recipe code",
            "Recipe description",
            "Recipe extended description",
            "Recipe customer description",
            "Recipe site description",
            "Recipe version",
            "Recipe price",
            "Active product price"
        ];

        if (useArticles)
        {
            captions.Add("Article code");
            captions.Add("Article description");
        }

        captions.Add("Forecast");
        
        captions.Add("Dimension code");
        captions.Add("Dimension description");
        
        // With the Food feature the animal type column is labelled as a product group, though it
        // still holds the recipe's animal type description.
        captions.Add(_hasFoodFeature ? "Recipe product group" : "Recipe animal type");
        
        captions.Add("Inclusion rate");

        if (useRecipeVersions)
        {
            captions.Add("Recipe version information");
        }

        return captions;
    }

    private async Task SetRawDataRows(DataTable sourceTable, bool useArticles, bool useRecipeVersions)
    {
        // The prices are calculated by the API from the shared configuration, and the result comes
        // back as JSON that is deserialized into report rows.
        var functionResult = await _viewModelBase.ExecuteFunction(ApiFunctions.ApiFunction.CalculateRecipePricesReportRows,
            _sharedRecipePrices.Configuration);

        var rows = functionResult.Result.Json.FromJson<List<ReportRecipePricesRow>>();
        // The last looked-up recipe and price list are kept across iterations. A cache lookup
        // happens only when the id changes from the previous row, so recipe ids 5, 5, 7 cause two
        // lookups. Both start as null, so the first row always triggers a lookup.
        ListRecipe? recipe = null;
        ListIngredientPricelist? ingredientPricelist = null;
        
        foreach (var row in rows)
        {
            if (recipe?.Id != row.RecipeId)
            {
                recipe = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(row.RecipeId);
            }

            if (ingredientPricelist?.Id != row.PricelistId)
            {
                ingredientPricelist = _viewModelBase.ApiClient.ListObjectCache.Get<ListIngredientPricelist>(row.PricelistId);
            }

            // ReportLanguageId must be set in the configuration settings, because calling Value on
            // an empty nullable throws. Customer and site descriptions are null when the price
            // list or recipe has none.
            var values = new List<object>
            {
                ingredientPricelist.Code,
                ingredientPricelist.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                ingredientPricelist.ExtendedDescription.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                ingredientPricelist.Customer?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                
                recipe.Code,
                recipe.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                recipe.ExtendedDescription.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                recipe.Customer?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                recipe.Site?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value),
                recipe.DisplayVersion,
                row.RecipePrice,
                row.ActiveProductPrice
            };

            // Added only under the same flag that created the two article columns, which keeps the
            // later values in their positions.
            if (useArticles)
            {
                values.Add(recipe.ArticleCode);
                values.Add(recipe.Article?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value));
            }
            
            values.Add(row.ForecastListVisualValue);
            
            // Rows without a DimensionId get null in both dimension cells instead of a cache
            // lookup.
            var dimension = row.DimensionId.HasValue
                ? _viewModelBase.ApiClient.ListObjectCache.Get<ListDimension>(row.DimensionId.Value)
                : null;

            values.Add(dimension?.Code);
            values.Add(dimension?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value));

            values.Add(recipe.AnimalType?.Description.GetText(_sharedRecipePrices.Configuration.Settings.ReportLanguageId!.Value));

            values.Add(recipe.VisualInclusionRate);

            // The version information value is last, matching the optional final column.
            if (useRecipeVersions)
            {
                values.Add(recipe.VersionInformationText);
            }
            
            // The array length must equal the column count. Otherwise Rows.Add throws and the
            // remaining rows are not added.
            sourceTable.Rows.Add(values.ToArray());
        }
    }
}

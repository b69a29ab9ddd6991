/*
 * Builds a single "Raw data" spreadsheet sheet that shows where items are used in recipes, based
 * on the used-in-recipe query held in the shared state. CreateDataSheets first creates an empty
 * typed DataTable and builds the composition and nutrient unit converters and the unit system. It
 * then runs the query through the view model's API function. Each readable recipe's material,
 * consolidated ingredient and nutrient values are flattened into ReportUsedInRecipeRow objects.
 * Those rows are written into the table by position, so the column list, the caption list and the
 * value order in SetRawDataRows must stay aligned at 21 entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// The primary constructor parameters are captured into the fields below. The view model supplies
/// API calls, the list object cache, permissions and user settings, and the shared state supplies
/// the query definition.
/// </summary>
public class UsedInRecipePreviewHelper(
    ViewModelBase viewModelBase,
    UsedInRecipeSharedState sharedState)
{
    private readonly ViewModelBase _viewModelBase = viewModelBase;
    private readonly UsedInRecipeSharedState _sharedState = sharedState;
    /// <summary>
    /// Evaluated once at construction, so a later feature change does not change the caption chosen
    /// in GetRawDataColumnCaptions.
    /// </summary>
    private readonly bool _hasFoodFeature = viewModelBase.Permissions.HasFeature((NorrorelFeature)BestmixFeature.Food);
    
    /// <summary>
    /// One flattened report line: the recipe fields are repeated for each material or nutrient
    /// value of that recipe. Fields that a row kind does not fill stay null; for example,
    /// ItemValueTypeName is only set for nutrient rows.
    /// </summary>
    public class ReportUsedInRecipeRow
    {
        public string RecipeCode { get; set; }
        public string RecipeDescriptionText { get; set; }
        public string RecipeSite { get; set; }
        public string RecipeCustomerDescription { get; set; }
        public string Item { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescriptionText { get; set; }
        public string ItemCustomerDescription { get; set; }
        public string ItemSite { get; set; }
        public string ItemValueTypeName { get; set; }
        public string ItemUnit { get; set; }
        /// <summary>
        /// Already converted to display units but not rounded; SetRawDataRows rounds it to
        /// NumberOfDecimals only when writing the cell.
        /// </summary>
        public double? ItemValue { get; set; }
        public int NumberOfDecimals { get; set; }
        public string Requirement { get; set; }
        public string ArticleCode { get; set; }
        public string ArticleDescription { get; set; }
        public string MaterialArticleCode { get; set; }
        public string MaterialArticleDescription { get; set; }
        public int? RecipeVersion { get; set; }
        public string RecipeAnimalType { get; set; }
        public double? InclusionRate { get; set; }
        public ListProduct ParentProduct { get; set; }
        public string FolderDescription { get; set; }
    }

    /// <summary>
    /// Assigned by CreateAndSetSharedBusinessServices. The row builders dereference these
    /// converters and UnitSystem, so they must be set before any rows are built.
    /// </summary>
    public UnitConverterNutrient UnitNutrientConverter { get; set; }
    public UnitConverterComposition UnitConverterComposition { get; set; }
    
    public ListUnitSystem UnitSystem { get; set; }
    
    /// <summary>
    /// The converters must be awaited before SetRawDataRows because the row projections use them.
    /// If the query fails, the sheet is still returned with its captions but no rows.
    /// </summary>
    public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
    {
        var sourceTable = GetRawDataSourceTable();
        await CreateAndSetSharedBusinessServices(_viewModelBase.SharedBusinessServices);

        await SetRawDataRows(sourceTable);

        return
        [
            new NorrorelSpreadsheetSheet
            {
                SourceTable = sourceTable,
                ColumnCaptions = GetRawDataColumnCaptions(),
                Title = "Raw data"
            }
        ];
    }

    /// <summary>
    /// Each converter gets its own BestmixSharedBusinessServices wrapper around the same shared
    /// services. UnitSystem is taken from a new WorkingDataSet for the current client context.
    /// </summary>
    private async Task CreateAndSetSharedBusinessServices(Norrorel.Framework.SharedFunctions.ISharedBusinessServices sharedServices)
    {
        UnitNutrientConverter =
            await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(sharedServices));
        UnitConverterComposition = 
            await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(sharedServices));
        UnitSystem = new WorkingDataSet(_viewModelBase.ClientContext).UnitSystem;
    }
    
    private DataTable GetRawDataSourceTable()
    {
        // Column order and types define the row layout. SetRawDataRows adds values by position, so
        // each value added there must fit the column at the same position; for example, the 16th
        // value is the rounded double ItemValue.
        var table = new DataTable
        {
            Columns =
            {
                { "RecipelistCode", typeof(string) },
                { "Recipedescription", typeof(string) },
                { "Article code", typeof(string) },
                { "Article description", typeof(string) },
                { "Recipesite", typeof(string) },
                { "Recipecustomer", typeof(string) },
                { "Item", typeof(string) },
                { "Code", typeof(string) },
                { "Description", typeof(string) },
                { "Material article code", typeof(string) },
                { "Material article description", typeof(string) },
                { "Site", typeof(string) },
                { "Customer", typeof(string) },
                { "Type", typeof(string) },
                { "Unit", typeof(string) },
                { "Value", typeof(double) },
                { "Recipe version", typeof(int) },
                { "Product", typeof(string) },
                { "RecipeAnimalType", typeof(string) },
                { "InclusionRate", typeof(double) },
                { "RecipeFolderDescription", typeof(string) },
            }
        };

        return table;
    }
    
    private List<string> GetRawDataColumnCaptions()
    {
        // Captions map one-to-one by position to the columns of GetRawDataSourceTable. Only the
        // animal type caption varies: it reads "Recipe product group" when the Food feature is
        // enabled, while the data stays the recipe's animal type description.
        var captions = new List<string>
        {
            "Recipe Code",
            "Recipe description",
            "Article code",
            "Article description",
            "Recipe site",
            "Recipe customer",
            "Item",
            "Code",
            "Description",
            "Material article code",
            "Material article description",
            "Site",
            "Customer",
            "Type",
            "Unit",
            "Value",
            "Recipe version",
            "Product",
            _hasFoodFeature ? "Recipe product group" : "Recipe animal type",
            "Inclusion rate",
            "Recipe folder description"
        };

        return captions;
    }
    
    private async Task SetRawDataRows(DataTable sourceTable)
    {
        await Task.CompletedTask;
        
        var queryDefinition = _sharedState.QueryDefinition;
        // The cast assumes the shared query definition carries a UsedInRecipeFilter; any other
        // filter type throws InvalidCastException here.
        var filter = (UsedInRecipeFilter)queryDefinition.Filter;

        var functionResponse = await _viewModelBase.ExecuteFunction(ApiFunction.ExecuteUsedInRecipeQuery, queryDefinition,
            new ExecuteUsedInRecipeQueryArgs(filter));
        
        // On failure the method returns without adding rows, and CreateDataSheets still produces
        // the sheet with an empty table.
        if (!functionResponse.Success) return;

        // The typed result arrives as JSON inside the function result and is deserialized here.
        var queryResult = functionResponse.Result.Json.FromJson<ExecuteUsedInRecipeQueryResult>();

        var reportUsedInRecipeRows = UpdateRecipesReportItems(queryResult.UsedInRecipeResults);

        foreach (var row in reportUsedInRecipeRows)
        {
            // Values are appended in exactly the column order of GetRawDataSourceTable. Inserting
            // or moving one shifts every later cell into the wrong column, or can fail the
            // DataTable's type conversion for the typed columns.
            var reportRowBase = new List<object>
            {
                row.RecipeCode,
                row.RecipeDescriptionText,
                row.ArticleCode
            };
            
            
            reportRowBase.Add(row.ArticleDescription);
            
            reportRowBase.Add(row.RecipeSite);
            reportRowBase.Add(row.RecipeCustomerDescription);
            reportRowBase.Add(row.Item);
            reportRowBase.Add( row.ItemCode);
            reportRowBase.Add(row.ItemDescriptionText);
            
            reportRowBase.Add(row.MaterialArticleCode);
            reportRowBase.Add(row.MaterialArticleDescription);
            
            reportRowBase.Add(row.ItemSite);
            reportRowBase.Add(row.ItemCustomerDescription);
            
            reportRowBase.Add(row.ItemValueTypeName);
            reportRowBase.Add(row.ItemUnit);
            // Rounding happens only here, at output time, using the row's NumberOfDecimals. That
            // is the user's composition setting for material rows and the nutrient formatter's
            // setting for nutrient rows.
            reportRowBase.Add(row.ItemValue.Round(row.NumberOfDecimals));
            
            reportRowBase.Add(row.RecipeVersion);
            // ParentProduct is set only for material values that carry a ParentProductId; nutrient
            // rows leave it null.
            reportRowBase.Add(row.ParentProduct?.DisplayValue);
            reportRowBase.Add(row.RecipeAnimalType);
            reportRowBase.Add(row.InclusionRate);

            reportRowBase.Add(row.FolderDescription);

            sourceTable.Rows.Add(reportRowBase.ToArray());
        }
    }
    
    private IEnumerable<ReportUsedInRecipeRow> UpdateRecipesReportItems(IList<UsedInRecipeResult> usedInResult)
    {
        // All recipes are fetched in one cache call. Recipes without read permission drop out,
        // together with all of their material and nutrient rows.
        var recipeIds = usedInResult.Select(x => x.RecipeId);
        var recipes = _viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(recipeIds).Where(x => x.HasReadPermission);

        var items = new List<ReportUsedInRecipeRow>();

        foreach (var recipe in recipes)
        {
            // First returns the first result with this recipe id, so if several results share an
            // id, only the first one's values are reported.
            var result = usedInResult.First(x => x.RecipeId == recipe.Id);
            // For each recipe, material rows come first, then consolidated ingredient rows, then
            // nutrient rows; both material lists use the same flattening.
            items.AddRange(GetRecipeFlatFromMaterialValues(recipe, result.MaterialValues));
            items.AddRange(GetRecipeFlatFromMaterialValues(recipe, result.ConsolidatedIngredientValues));
            items.AddRange(GetRecipeFlatFromNutrientValues(recipe, result.NutrientValues));
        }

        return items;
    }

    private List<ReportUsedInRecipeRow> GetRecipeFlatFromMaterialValues(ListRecipe recipe,
        List<MaterialValue> materialValues)
    {
        // Maps typed ids to resolved materials so each value can be matched by its material type
        // name and id. Values with no entry here produce no row.
        var materials = new Dictionary<NorrorelTypedId, IMaterial>();

        var ingredientIds = materialValues
            .Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name)
            .Select(x => x.MaterialId)
            .Distinct();
        
        // Only distinct ingredient ids are requested, and ingredients without read permission are
        // not added, so their values are dropped.
        materials.AddRange(_viewModelBase.ApiClient.ListObjectCache.Get<ListIngredient>(ingredientIds)
            .Where(x => x.HasReadPermission)
            .Select(x => new KeyValuePair<NorrorelTypedId, IMaterial>(x.GetTypedId(), x)));
        
        var recipeIds = materialValues
            .Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name)
            .Select(x => x.MaterialId)
            .Distinct();
       
        materials.AddRange(_viewModelBase.ApiClient.ListObjectCache.Get<ListRecipe>(recipeIds)
            .Where(x => x.HasReadPermission)
            .Select(x => new KeyValuePair<NorrorelTypedId, IMaterial>(x.GetTypedId(), x)));
        
        var productMasterIds = materialValues
            .Where(x => x.MaterialTypeName == BestmixDomainType.ProductMaster.Name)
            .Select(x => x.MaterialId)
            .Distinct();
        
        // Products are matched by product master id rather than product id. Every cached product
        // is scanned, and only active, readable versions are kept. Each one is keyed under a typed
        // id built from "ProductMaster" and its ProductMasterId, so that it can be looked up like
        // the other materials.
        materials.AddRange(_viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>()
            .Where(x => productMasterIds.Contains(x.ProductMasterId) && x.ActiveVersion && x.HasReadPermission).Select(x => new KeyValuePair<NorrorelTypedId, IMaterial>(
                NorrorelTypedId.Create("ProductMaster", x.ProductMasterId), x)));

        var productIds = materialValues
            .Where(x => x.ParentProductId != null)
            .Select(x => x.ParentProductId.Value);
        
        _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(productIds);

        // The filter and the indexer below build the same typed id, so the lookup only runs for
        // keys already confirmed present.
        return materialValues.Where(x => materials.ContainsKey(NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId))).Select(x =>
        {
            var material = materials[NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId)];

            // Percentage values are multiplied by 100; for example, 0.125 is reported as 12.5. All
            // other value types go through the composition converter, from base units to the
            // user's unit system.
            double? value = x.ValueTypeName == FormulaCompositionValueType.Percentage.Name
                ? x.Value * 100
                : UnitConverterComposition.ConvertValueFromBaseToUnitSystem(x.Value);

            // The casts to IHasMaterialTypeName and IHasCustomer are direct, so every resolved
            // material must implement both. The article and site lookups use "as" and leave fields
            // null when the material lacks them. Decimals come from the user's
            // composition-decimals setting and default to 4 when unset. The unit is the percentage
            // token for percentage values and the unit system's composition unit otherwise.
            var reportUsedInRecipeRow = new ReportUsedInRecipeRow
            {
                RecipeCode = recipe.Code,
                RecipeDescriptionText = recipe.DescriptionText,
                RecipeSite = recipe.SiteDescription,
                RecipeCustomerDescription = recipe.CustomerDescription,
                ParentProduct = x.ParentProductId != null
                    ? _viewModelBase.ApiClient.ListObjectCache.Get<ListProduct>(x.ParentProductId.Value)
                    : null,
                ArticleCode = recipe.ArticleCode,
                ArticleDescription = recipe.Article?.DescriptionOrNoDescription,
                MaterialArticleCode = (material as IHasArticle)?.Article?.Code,
                MaterialArticleDescription = (material as IHasArticle)?.Article?.DescriptionOrNoDescription,
                Item = ((IHasMaterialTypeName)material).MaterialTypeName,
                ItemCode = material.Code,
                ItemDescriptionText = material.DescriptionText,
                ItemValue = value,
                NumberOfDecimals = _viewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4,
                ItemCustomerDescription = ((IHasCustomer)material).Customer.DescriptionOrNoDescription,
                ItemSite = (material as IListFormula)?.Site.DescriptionOrNoDescription,
                ItemUnit = x.ValueTypeName != FormulaCompositionValueType.Percentage.Name
                    ? UnitSystem.CompositionUnit.DescriptionOrNoDescription ?? string.Empty
                    : BestmixToken.Field_Percentage,
                RecipeVersion = recipe.DisplayVersion,
                RecipeAnimalType = recipe.AnimalType.DescriptionOrNoDescription,
                InclusionRate = recipe.VisualInclusionRate,
                FolderDescription = recipe.Folder.DisplayValue
            };
            return reportUsedInRecipeRow;
        }).ToList();
    }

    private List<ReportUsedInRecipeRow> GetRecipeFlatFromNutrientValues(ListRecipe recipe,
        List<NutrientValue> nutrientValues)
    {
        // Distinct ids are requested once, and the readable nutrients are indexed by Id. Values
        // whose nutrient is missing or unreadable produce no row.
        var nutrientIds = nutrientValues.Select(x => x.NutrientId).Distinct();
        var nutrients = _viewModelBase.ApiClient.ListObjectCache.Get<ListNutrient>(nutrientIds)
            .Where(x => x.HasReadPermission)
            .ToDictionary(x => x.Id);

        return nutrientValues.Where(x => nutrients.ContainsKey(x.NutrientId)).Select(x =>
        {
            var nutrient = nutrients[x.NutrientId];
            // One formatter per nutrient supplies both the display decimals and the weight-base
            // unit, so the shown unit matches the weight-base conversion below.
            var nutrientFormatter = UnitSystem.GetFormatter(x.NutrientId);
       
            // Nutrient rows leave the article, material article, site, customer and parent product
            // fields null. Item is the nutrient domain type's translate token rather than a
            // material type name.
            return new ReportUsedInRecipeRow
            {
                RecipeCode = recipe.Code,
                RecipeDescriptionText = recipe.DescriptionText,
                RecipeSite = recipe.SiteDescription,
                RecipeCustomerDescription = recipe.CustomerDescription,
                Item = BestmixDomainType.Nutrient.TranslateToken,
                ItemCode = nutrient.Code,
                ItemDescriptionText = nutrient.DescriptionText,
                ItemValueTypeName = BestmixFormulaNutrientValueType.GetByName(x.ValueTypeName).DisplayValue,
                ItemValue =  UnitNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(x.Value, x.NutrientId, false),
                NumberOfDecimals = nutrientFormatter.WeightBaseNumberOfDecimals,
                ItemUnit = nutrientFormatter.WeightBaseUnit.DescriptionOrNoDescription,
                Requirement = NutrientRequirement.GetByName(x.RequirementName).DisplayValue,
                RecipeVersion = recipe.DisplayVersion,
                RecipeAnimalType = recipe.AnimalType.DescriptionOrNoDescription,
                InclusionRate = recipe.VisualInclusionRate,
                FolderDescription = recipe.Folder.DescriptionText
            };
        }).ToList();
    }
}

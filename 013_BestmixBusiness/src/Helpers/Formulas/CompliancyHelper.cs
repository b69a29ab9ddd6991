/*
 * Checks formulas (products or recipes) against compliance frameworks and turns the failures into
 * records and readable text. Each framework's conditions filter decides whether it applies to a
 * formula. Its settings filter and its flag settings then test the formula, and a record is built
 * only when at least one of them fails. Failing filter clauses are stored as JSON with a type
 * name. ToFormattedValue and BuildWorkflowComplianceLogMessage later turn those clauses and the
 * failed settings back into translated lines, reading display names from the shared list-object
 * cache and from API calls.
 */
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.QueryDefinitions;
using Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.Helpers.Formulas;

public static partial class CompliancyHelper
{
    /// <summary>
    /// Returns one record per applicable framework that the product fails; frameworks that don't
    /// apply, or that the product fully meets, add nothing, so an empty list means no failures were
    /// found.
    /// </summary>
    public static List<ProductComplianceRecord> ExecuteComplianceCheck(Product product, List<ComplianceFramework> complianceFrameworks,
        bool queryAsEmpty, int? languageId = null)
    {
        List<ProductComplianceRecord> returnList = [];

        foreach (ComplianceFramework complianceFramework in complianceFrameworks)
        {
            // The conditions filter is evaluated first, so a framework whose conditions don't
            // match the product is never checked against its settings.
            if (IsComplianceFrameworkApplicable(product, complianceFramework, queryAsEmpty))
            {
                ProductComplianceRecord? productComplianceRecord = CheckRecipeBaseCompliancy<ProductComplianceRecord>(product, complianceFramework, queryAsEmpty, languageId);
                if (productComplianceRecord != null)
                {
                    // The record only carries framework data when built, so the product's list
                    // form is attached here to say which product failed.
                    productComplianceRecord.Product = (ListProduct)product.ConvertToListObject();
                    returnList.Add(productComplianceRecord);
                }
            }
        }

        return returnList;
    }

    /// <summary>
    /// Single-framework variant for recipes: returns null both when the framework doesn't apply and
    /// when the recipe complies, so callers can't tell those two cases apart from the return value.
    /// </summary>
    public static RecipeComplianceRecord? ExecuteComplianceCheck(Recipe recipe, ComplianceFramework complianceFramework, bool queryAsEmpty,
        int? languageId = null)
    {
        if (!IsComplianceFrameworkApplicable(recipe, complianceFramework, queryAsEmpty))
            return null;

        var result = CheckRecipeBaseCompliancy<RecipeComplianceRecord>(recipe, complianceFramework, queryAsEmpty, languageId);
        // Both variables point to the same record object, so setting Recipe here also changes the
        // returned result.
        var recipeComplianceRecord = result;
        if (recipeComplianceRecord != null)
        {
            recipeComplianceRecord.Recipe = (ListRecipe)recipe.ConvertToListObject();
        }
        return result;
    }

    /// <summary>
    /// Filters the given frameworks down to those whose conditions filter matches the formula,
    /// keeping their input order; nothing is checked for compliance.
    /// </summary>
    public static List<ComplianceFramework> GetApplicableComplianceFrameworks(RecipeBase recipeBase,
        List<ComplianceFramework> complianceFrameworks,
        bool queryAsEmpty)
    {
        List<ComplianceFramework> returnList = new();

        foreach (ComplianceFramework complianceFramework in complianceFrameworks)
        {
            if (IsComplianceFrameworkApplicable(recipeBase, complianceFramework, queryAsEmpty))
            {
                returnList.Add(complianceFramework);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Unlike ExecuteComplianceCheck, this skips the applicability test and checks the product
    /// against every framework passed in.
    /// </summary>
    public static List<ProductComplianceRecord> CheckProductCompliancy(Product product, List<ComplianceFramework> complianceFrameworks,
        bool queryAsEmpty, int? languageId = null)
    {
        List<ProductComplianceRecord> returnList = new();

        foreach (ComplianceFramework complianceFramework in complianceFrameworks)
        {
            ProductComplianceRecord? productComplianceRecord = CheckRecipeBaseCompliancy<ProductComplianceRecord>(product, complianceFramework, queryAsEmpty, languageId);
            if (productComplianceRecord != null)
            {
                productComplianceRecord.Product = (ListProduct)product.ConvertToListObject();
                returnList.Add(productComplianceRecord);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Builds a record of type TRecord only when the formula fails the framework's settings filter
    /// or its flag settings; otherwise it returns null.
    /// </summary>
    private static TRecord? CheckRecipeBaseCompliancy<TRecord>(RecipeBase recipebase,
        ComplianceFramework complianceFramework,
        bool queryAsEmpty, int? languageId = null)
        where TRecord : FormulaComplianceRecord, new()
    {
        // Both the query and the flag settings are evaluated before deciding, so a record lists
        // every failure of both kinds.
        QueryDefinitionPredicateResult queryDefinitionPredicateResult = CheckQuery(recipebase, complianceFramework, queryAsEmpty);
        List<ComplianceSettingMessageData> notCompliantSettings = CheckSettings(recipebase, complianceFramework);

        // A null clause list is what marks a passing query; an empty but non-null list still
        // produces a record.
        if (queryDefinitionPredicateResult.NotCompliantClauses == null && !notCompliantSettings.Any())
        {
            return null;
        }
        else
        {
            // When the translated value equals the literal "NO PROVIDER SET", the token's default
            // value is used instead; the framework description below gets the same fallback.
            var rawNoDescriptionToken = NorrorelTranslateToken.NoDescription.TokenTranslatedValue;
            var noDescriptionToken = rawNoDescriptionToken == "NO PROVIDER SET"
                ? NorrorelTranslateToken.NoDescription.TokenDefaultValue
                : rawNoDescriptionToken;

            var rawComplianceFrameworkDescription = complianceFramework.DescriptionOrNoDescription;
            var complianceFrameworkDescription = rawComplianceFrameworkDescription == "NO PROVIDER SET"
                ? NorrorelTranslateToken.NoDescription.TokenDefaultValue
                : rawComplianceFrameworkDescription;


            // With a languageId the description is read in that language and falls back to the
            // no-description token; without one, the framework's own description or its fallback
            // is used. Each failing clause is converted to JSON message data through
            // CreateMessagedata.
            return new TRecord
            {
                ComplianceFrameworkId = complianceFramework.Id,
                ComplianceLevelName = complianceFramework.ComplianceLevel.Name,
                ComplianceFrameworkDescription = languageId == null
                    ? complianceFrameworkDescription
                    : complianceFramework.Description.GetText((int)languageId) ?? noDescriptionToken,

                ComplianceFrameworkIsBlocked = complianceFramework.BlockedBySecurity,
                NonCompliantSettings = notCompliantSettings,
                NonCompliantClauses = queryDefinitionPredicateResult.NotCompliantClauses?.Select((CreateMessagedata)).ToList() ?? new()
            };
        }
    }

    /// <summary>
    /// Returns the name of each violated framework setting, such as "FloaterDefined"; an empty list
    /// means every setting is met or the settings are empty.
    /// </summary>
    private static List<ComplianceSettingMessageData> CheckSettings(RecipeBase recipeBase, ComplianceFramework complianceFramework)
    {
        List<ComplianceSettingMessageData> result = new();


        // When the settings are empty, none of the three checks runs and the result stays empty.
        if (complianceFramework.Settings.IsNotEmpty)
        {
            // A framework that requires a floater fails any formula whose FormulaFloaterId is
            // null.
            if (complianceFramework.Settings.FloaterDefined)
            {
                if (!recipeBase.FormulaFloaterId.HasValue)
                {
                    result.Add(new ComplianceSettingMessageData(nameof(complianceFramework.Settings.FloaterDefined)));
                }
            }

            // One negative absolute amount is enough: a composition with amounts 0.6, 0.5 and -0.1
            // adds "OnlyPositiveCompositionValues" once.
            if (complianceFramework.Settings.OnlyPositiveCompositionValues)
            {
                if (recipeBase.Composition.Any(c => c.AmountAbsolute < 0))
                {
                    result.Add(new ComplianceSettingMessageData(nameof(complianceFramework.Settings.OnlyPositiveCompositionValues)));
                }
            }

            // The optimization status check runs only when the formula is a Recipe, since
            // OptimizationStatus is read from the Recipe type.
            if (recipeBase is Recipe recipe)
            {
                if (!BestmixMinimalOptimizationStatus.CheckStatusForCompliancy(complianceFramework.Settings.MinimalOptimizationStatus,
                        recipe.OptimizationStatus))
                {
                    result.Add(new ComplianceSettingMessageData(nameof(complianceFramework.Settings.MinimalOptimizationStatus)));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A framework applies to a formula that meets its conditions filter.
    /// </summary>
    private static bool IsComplianceFrameworkApplicable(RecipeBase recipeBase, ComplianceFramework complianceFramework, bool queryAsEmpty)
    {
        // The mapper builds a predicate from the filter that is applied at once to the formula;
        // only its boolean Value is used here, and any clause details are dropped.
        return ProductFilterToPredicateMapper.ToPredicate(complianceFramework.ConditionsFilter, queryAsEmpty)(recipeBase).Value;
    }

    /// <summary>
    /// Checks the formula against the framework's settings filter; a failing result carries the
    /// clauses the formula does not comply with.
    /// </summary>
    private static QueryDefinitionPredicateResult CheckQuery(RecipeBase recipeBase, ComplianceFramework complianceFramework, bool queryAsEmpty)
    {
        // The whole predicate result is returned, because CheckRecipeBaseCompliancy reads its
        // NotCompliantClauses to decide pass or fail.
        return ProductFilterToPredicateMapper.ToPredicate(complianceFramework.SettingsFilter, queryAsEmpty)(recipeBase);
    }

    /// <summary>
    /// Maps a nutrient condition's requirement name to its display text by matching it against the
    /// names of the NutrientRequirement values. Any other name throws NotImplementedException,
    /// which stops the formatting of the whole analysis clause.
    /// </summary>
    private static string GetTranslatedTokenForRequirementName(string requirementName)
    {
        return requirementName switch
        {
            nameof(NutrientRequirement.Value) => NutrientRequirement.Value.DisplayValue,
            nameof(NutrientRequirement.ValueOnEndProduct) => NutrientRequirement.ValueOnEndProduct.DisplayValue,
            nameof(NutrientRequirement.Minimum) => NutrientRequirement.Minimum.DisplayValue,
            nameof(NutrientRequirement.Maximum) => NutrientRequirement.Maximum.DisplayValue,
            nameof(NutrientRequirement.LowerLimit) => NutrientRequirement.LowerLimit.DisplayValue,
            nameof(NutrientRequirement.UpperLimit) => NutrientRequirement.UpperLimit.DisplayValue,
            nameof(NutrientRequirement.Target) => NutrientRequirement.Target.DisplayValue,
            _ => throw new NotImplementedException("Not yet Implemented " + requirementName),
        };
    }



    /// <summary>
    /// Fills in missing display values for each failing nutrient condition by converting the base
    /// Minimum and Maximum into the unit system's weight base for that nutrient. Visual values that
    /// are already set are left as they are.
    /// </summary>
    private static void UpdateVisualValuesForFormulaAnalysisFilter(FormulaAnalysisFilter formulaAnalysisFilter, UnitConverterNutrient unitNutrientConverter)
    {
        foreach (NutrientCondition nutrientCondition in formulaAnalysisFilter.Value.FailingNutrientConditions)
        {
            if (nutrientCondition.VisualMinimum == null)
            {
                nutrientCondition.VisualMinimum = unitNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(nutrientCondition.Minimum,
                    nutrientCondition.NutrientId);
            }

            if (nutrientCondition.VisualMaximum == null)
            {
                nutrientCondition.VisualMaximum = unitNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(nutrientCondition.Maximum,
                    nutrientCondition.NutrientId);
            }
        }
    }

    /// <summary>
    /// Turns one filter clause into a translated line of the form "property: operator value", using
    /// the cache or an API call to find display names. Each supported clause type has its own
    /// layout, and any other type throws ArgumentOutOfRangeException.
    /// </summary>
    public static async Task<string> ToFormattedValue(this IFilterClause clause, ISharedBusinessServices sharedBusinessService,
        UnitConverterNutrient unitNutrientConverter)
    {
        StringBuilder sb = new StringBuilder();
        switch (clause)
        {
            case StringFilter stringFilter:
            {
                // The stored property and operator names are resolved back to their enum values;
                // the output label comes from the property's translation and the operator text is
                // lower-cased.
                ProductProperty productProperty = NorrorelEnum.GetByName<ProductProperty>(stringFilter.PropertyName);
                StringFilterOperator stringFilterOperator = NorrorelEnum.GetByName<StringFilterOperator>(stringFilter.OperatorName);

                sb.Append($"{productProperty.TranslateToken.TokenTranslatedValue}: ");
                sb.Append($"{stringFilterOperator.TranslateToken.TokenTranslatedValue.ToLower()} {stringFilter.Value}");

                break;
            }
            case ForeignKeyFilter foreignKeyFilter:
            {
                ProductProperty productProperty = NorrorelEnum.GetByName<ProductProperty>(foreignKeyFilter.PropertyName);
                ForeignKeyFilterOperator foreignKeyFilterOperator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(foreignKeyFilter.OperatorName);

                sb.Append($"{productProperty.TranslateToken.TokenTranslatedValue}: ");
                sb.Append(foreignKeyFilterOperator.TranslateToken.TokenTranslatedValue.ToLower());

                // Each id is written as " name," and the trailing comma is removed after the loop.
                // With two ids the line reads "label: operator A, B".
                foreach (int id in foreignKeyFilter.Value)
                {
                    IListObject listObject = null;
                    // Only Folder and Site get their own list type; every other property is looked
                    // up as an animal type.
                    if (productProperty == ProductProperty.Folder)
                    {
                        listObject = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Folder.ListObjectType, id);
                    }
                    else if (productProperty == ProductProperty.Site)
                    {
                        listObject = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Site.ListObjectType, id);
                    }
                    else
                    {
                        listObject = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.AnimalType.ListObjectType, id);
                    }

                    // The cached object must implement IHasDisplayToken, or the cast throws.
                    sb.Append($" {((IHasDisplayToken)listObject).DisplayToken.TokenTranslatedValue},");
                }

                // Removes the last character, which is the comma after the final name when at
                // least one id was written.
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                break;
            }
            case ProductCompositionValueFilter productCompositionValueFilter:
            {
                ProductProperty compositionDomainType = ProductProperty.Composition;
                sb.Append($"{compositionDomainType.DisplayToken.TokenTranslatedValue}: ");
                IHasDisplayValue displayValue;

                // An ingredient is read from the cache. Any other material type is treated as a
                // product master and looked up through an API function.
                if (productCompositionValueFilter.MaterialTypeName ==
                    ProductCompositionMaterialType.Ingredient.Name)
                {
                    displayValue = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Ingredient.ListObjectType,
                        productCompositionValueFilter.MaterialId!.Value);
                }
                else
                {
                    // With a version, the exact product version is fetched. Without one, all
                    // products of the master are fetched and the active version is used.
                    if (productCompositionValueFilter.Version.HasValue)
                    {
                        displayValue = ((await sharedBusinessService.ExecuteFunction(ApiFunction.GetListProductByProductMasterIdAndVersion,
                            new Product(),
                            new FunctionArgument().WithJsonObject(new ProductMasterIdAndVersionArg(productCompositionValueFilter.MaterialId!.Value,
                                productCompositionValueFilter.Version.Value)))).Result.Json).FromJson<ListProduct>();
                    }
                    else
                    {
                        List<ListProduct> products = ((await sharedBusinessService.ExecuteFunction(ApiFunction.GetListProductsByProductMasterIds,
                                new Product(),
                                new FunctionArgument().WithIntList([productCompositionValueFilter.MaterialId!.Value]))).Result.Json)
                            .FromJson<List<ListProduct>>()!;
                        // Single requires exactly one product with ActiveVersion set; none or
                        // several throws InvalidOperationException.
                        displayValue = products.Single(x => x.ActiveVersion);
                    }
                }

                sb.Append($"{displayValue.DisplayValue}");

                break;
            }
            case ProductConsolidatedCompositionValueFilter consolidatedCompositionValueFilter:
            {
                ProductProperty consolidatedCompositionDomainType = ProductProperty.ConsolidatedComposition;
                sb.Append($"{consolidatedCompositionDomainType.DisplayToken.TokenTranslatedValue}: ");

                IListObject ingredient = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Ingredient.ListObjectType,
                    consolidatedCompositionValueFilter.MaterialId!.Value);
                sb.Append($"{ingredient.DisplayValue}");

                break;
            }
            case FormulaAnalysisFilter analysisFilter:
            {
                // Runs first so that every condition has visual values to print; the conditions
                // are changed in place on the filter.
                UpdateVisualValuesForFormulaAnalysisFilter(analysisFilter, unitNutrientConverter);
                List<NutrientCondition> nutrientConditions = analysisFilter.Value.FailingNutrientConditions;

                ProductProperty analysisDomainType = ProductProperty.Analysis;
                ListUnitSystem listUnitSystem =
                    (ListUnitSystem)sharedBusinessService.ListObjectCache.Get(BestmixDomainType.UnitSystem.ListObjectType,
                        unitNutrientConverter.UnitSystem.Id);

                sb.Append($"{analysisDomainType.DisplayToken.TokenTranslatedValue}:");
                foreach (NutrientCondition nutrientCondition in nutrientConditions)
                {
                    IListObject nutrient =
                        sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Nutrient.ListObjectType, nutrientCondition.NutrientId);

                    NutrientDisplayFormatter formatter = listUnitSystem.GetFormatter(nutrient.Id);
                    // Absolute conditions show the formatter's absolute unit, and all other value
                    // types show its weight-base unit.
                    ListUnit unit = nutrientCondition.NutrientValueTypeName == BestmixFormulaNutrientValueType.Absolute.Name
                        ? formatter.AbsoluteUnit
                        : formatter.WeightBaseUnit;

                    // Each condition is written as " requirement minimum: v unit - maximum: v unit
                    // - nutrient,", and a range part is left out when its bound is null. For
                    // example, a minimum of 2 with no maximum gives " requirement minimum: 2 unit
                    // - nutrient,".
                    sb.Append($" {GetTranslatedTokenForRequirementName(nutrientCondition.RequirementName).ToLower()} ");

                    // Whether a bound is printed depends on the base Minimum, but the printed
                    // number is the converted VisualMinimum; the same holds for the maximum.
                    if (nutrientCondition.Minimum.HasValue)
                    {
                        sb.Append($"{NutrientRequirement.Minimum.DisplayValue.ToLower()}: {nutrientCondition.VisualMinimum} {unit.DescriptionOrNoDescription} ");
                    }

                    // The dash goes between the two bounds only when both exist.
                    if (nutrientCondition.Minimum.HasValue && nutrientCondition.Maximum.HasValue)
                    {
                        sb.Append("- ");
                    }

                    if (nutrientCondition.Maximum.HasValue)
                    {
                        sb.Append($"{NutrientRequirement.Maximum.DisplayValue.ToLower()}: {nutrientCondition.VisualMaximum} {unit.DescriptionOrNoDescription} ");
                    }


                    sb.Append($"- {nutrient.DisplayValue},");
                }

                // Drops the comma after the last nutrient; this removal runs even when no
                // condition was written.
                sb.Remove(sb.Length - 1, 1);

                break;
            }
            case ParameterFilterClause parameterFilter:
            {
                NorrorelDomainType parameterDomainType = BestmixDomainType.Parameter;
                sb.Append($"{parameterDomainType.DisplayToken.TokenTranslatedValue}: ");

                IListObject parameter = sharedBusinessService.ListObjectCache.Get(BestmixDomainType.Parameter.ListObjectType,
                    parameterFilter.ParameterId!.Value);

                sb.Append($" {parameter.DisplayValue}");

                break;
            }
            case InclusionRateFilter inclusionRateFilter:
            {
                ProductProperty inclusionRateDomainType = ProductProperty.InclusionRate;
                sb.Append($"{inclusionRateDomainType.DisplayToken.TokenTranslatedValue}: ");

                NumericFilterOperator numericFilterOperator = NorrorelEnum.GetByName<NumericFilterOperator>(inclusionRateFilter.OperatorName);
                // The stored rate is a fraction shown as a percentage: a Value of 0.25 prints as
                // "25%".
                sb.Append($"{numericFilterOperator.TranslateToken.TokenTranslatedValue.ToLower()} {inclusionRateFilter.Value * 100}%");

                break;
            }
            // Clause types without a case above can't be formatted and throw here.
            default:
                throw new ArgumentOutOfRangeException();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Stores the clause as JSON next to its concrete type name, so the clause can be rebuilt later
    /// by type. Types not listed throw ArgumentOutOfRangeException, which also stops the
    /// CheckRecipeBaseCompliancy call that triggered it.
    /// </summary>
    private static ComplianceMessageData CreateMessagedata(IFilterClause filterClause)
    {
        // The JSON is produced before the type is checked, so an unsupported clause is serialized
        // and then rejected by the switch.
        ComplianceMessageData complianceMessageData = new ComplianceMessageData { FilterClauseJson = filterClause.ToJson() };
        switch (filterClause)
        {
            case StringFilter:
                complianceMessageData.FilterTypeName = nameof(StringFilter);
                break;
            case ForeignKeyFilter:
                complianceMessageData.FilterTypeName = nameof(ForeignKeyFilter);
                break;
            case ProductCompositionValueFilter:
                complianceMessageData.FilterTypeName = nameof(ProductCompositionValueFilter);
                break;
            case ProductConsolidatedCompositionValueFilter:
                complianceMessageData.FilterTypeName = nameof(ProductConsolidatedCompositionValueFilter);
                break;
            case InclusionRateFilter:
                complianceMessageData.FilterTypeName = nameof(InclusionRateFilter);
                break;
            case FormulaAnalysisFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaAnalysisFilter);
                break;
            case FormulaParametersBooleanFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaParametersBooleanFilter);
                break;
            case ParametersFieldListFilter:
                complianceMessageData.FilterTypeName = nameof(ParametersFieldListFilter);
                break;
            case FormulaParametersMultiLanguageTextFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaParametersMultiLanguageTextFilter);
                break;
            case FormulaParametersNumericFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaParametersNumericFilter);
                break;
            case FormulaParametersPriceFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaParametersPriceFilter);
                break;
            case FormulaParametersTextFilter:
                complianceMessageData.FilterTypeName = nameof(FormulaParametersTextFilter);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return complianceMessageData;
    }

    /// <summary>
    /// Builds one text line per failure, with all clause lines first and then all setting lines,
    /// each starting with "- " unless useBulletPrefix is false.
    /// </summary>
    public static async Task<string> BuildWorkflowComplianceLogMessage(RecipeComplianceRecord complianceRecord,
        ISharedBusinessServices sharedBusinessService,
        UnitConverterNutrient unitNutrientConverter,
        bool useBulletPrefix = true)
    {
        string prefix = useBulletPrefix ? "- " : string.Empty;

        List<string> messages = new();

        // Each stored clause is deserialized and formatted in turn, and each call is awaited
        // before the next starts, because formatting can call the API.
        foreach (ComplianceMessageData clause in complianceRecord.NonCompliantClauses)
        {
            string result = await (clause.DeserializeClause()).ToFormattedValue(sharedBusinessService, unitNutrientConverter);
            messages.Add($"{prefix}{result}");
        }

        // A failed setting needs no lookup; its error token's translated text is used directly.
        foreach (ComplianceSettingMessageData setting in complianceRecord.NonCompliantSettings)
        {
            string result = setting.GetTokenError().TokenTranslatedValue;
            messages.Add($"{prefix}{result}");
        }

        // Lines are joined with "\n", so one failed clause and one failed setting give "- clause
        // text\n- setting text"; a record with no failures gives an empty string.
        return string.Join("\n", messages);
    }
}

/*
 * Turns a product-side query filter into a predicate over formulas. The filter's group goes to
 * FilterGroupToPredicateMapper together with a callback that dispatches each clause on its runtime
 * type to the matching evaluator and returns that evaluator's Boolean. The queryAsEmpty flag
 * reaches only the composition, analysis, inclusion-rate and numeric or price parameter
 * evaluators, where it decides how a formula lacking the value is treated. The string, key, type,
 * field-list, text, GHS, claim and allergen evaluators do not receive it.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;

using Domain.Dtos.QueryDefinitions;
using Domain.Dtos.QueryDefinitions.Shared;
using Domain.Dtos.QueryDefinitions.Shared.Enums;
using Evaluators;
using Domain.Dtos.QueryDefinitions.Formula;
using Domain.Dtos.QueryDefinitions.Formula.Enums;
using Domain.Dtos.QueryDefinitions.Product;
using Domain.Dtos.QueryDefinitions.Product.Composition;
using Domain.DomainObjects.Formulas;

public static class ProductFilterToPredicateMapper
{
  /// <summary>
  /// queryAsEmpty defaults to true; the callback captures it, so every clause of one predicate is
  /// judged with the same setting.
  /// </summary>
  public static QueryDefinitionPredicate<Formula> ToPredicate(this IFilter filter, Boolean queryAsEmpty = true)
  {
    // The switch takes the first type pattern that matches, so a clause type deriving from an
    // earlier listed one would go to the earlier evaluator. Both parameter text filter types share
    // ParametersTextFilterEvaluator, and the numeric and price filters share
    // ParametersNumericFilterEvaluator. A clause of any other type makes the callback throw
    // ArgumentOutOfRangeException.
    var predicate = FilterGroupToPredicateMapper.ToPredicate<Formula>(
      filter.FilterGroup,
      (formula, filterClause) => filterClause switch
      {
        StringFilter stringFilter
          => StringFilterEvaluator.Evaluate(formula, stringFilter),
        ForeignKeyFilter foreignKeyFilter
          => ForeignKeyFilterEvaluator.Evaluate(formula, foreignKeyFilter),
        FormulaTypeFilter formulaTypeFilter
          => FormulaTypeFilterEvaluator.Evaluate(formula, formulaTypeFilter),
        ProductCompositionValueFilter productCompositionValueFilter
          => ProductCompositionFilterEvaluator.Evaluate(formula, productCompositionValueFilter, queryAsEmpty),
        ProductConsolidatedCompositionValueFilter productConsolidatedCompositionFilter
          => ProductConsolidatedCompositionFilterEvaluator.Evaluate(formula, productConsolidatedCompositionFilter, queryAsEmpty),
        ProductConsolidatedCompositionConstraintFilter productConsolidatedCompositionConstraintFilter
          => ProductConsolidatedCompositionConstraintFilterEvaluator.Evaluate(formula, productConsolidatedCompositionConstraintFilter, queryAsEmpty),
        FormulaAnalysisFilter analysisFilter
          => FormulaAnalysisFilterEvaluator.Evaluate(formula, analysisFilter, queryAsEmpty),
        InclusionRateFilter inclusionRateFilter
          => FormulaInclusionRateFilterEvaluator.Evaluate(formula, inclusionRateFilter, queryAsEmpty),
        FormulaParametersBooleanFilter formulaBooleanFilter
          => ParametersBooleanFilterEvaluator.Evaluate(formula, formulaBooleanFilter),
        ParametersFieldListFilter formulaFieldListFilter
          => ParametersFieldListFilterEvaluator.Evaluate(formula, formulaFieldListFilter),
        FormulaParametersMultiLanguageTextFilter formulaTextFilter
          => ParametersTextFilterEvaluator.Evaluate(formula, formulaTextFilter),
        FormulaParametersNumericFilter motherMixNumericFilter
          => ParametersNumericFilterEvaluator.Evaluate(formula, motherMixNumericFilter, queryAsEmpty),
        FormulaParametersPriceFilter priceNumericFilter
          => ParametersNumericFilterEvaluator.Evaluate(formula, priceNumericFilter, queryAsEmpty),
        FormulaParametersTextFilter formulaTextFilter
          => ParametersTextFilterEvaluator.Evaluate(formula, formulaTextFilter),
        FormulaLibraryFieldListFilter formulaLibraryFieldListFilter
          => FormulaLibraryFieldListFilterEvaluator.Evaluate(formula, formulaLibraryFieldListFilter),
        FormulaGhsLibraryFilter formulaGhsLibraryFilter
          => FormulaGhsLibraryFilterEvaluator.Evaluate(formula, formulaGhsLibraryFilter),
        ClaimValueFilter enumFilter
          => ClaimsEvaluator.Evaluate(formula, enumFilter),
        FormulaAllergenValueFilter formulaAllergenValueFilter
          => RecipeBaseAllergensEvaluator.Evaluate(formula, formulaAllergenValueFilter),
        _ => throw new ArgumentOutOfRangeException()
      });
    return predicate;
  }
}

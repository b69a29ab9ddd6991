/*
 * Builds a predicate over recipes for workflow filters, in the same way as the product mapper but
 * accepting only string, foreign-key and parameter clause types. Any other clause type, such as a
 * composition, claim or formula-type filter, makes the callback throw ArgumentOutOfRangeException.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;

using Domain.Dtos.QueryDefinitions.Workflow;
using Domain.Dtos.QueryDefinitions.Shared;
using Domain.DomainObjects.Formulas;
using QueryDefinitions.Evaluators;
using Domain.Dtos.QueryDefinitions.Formula;
using Domain.Dtos.QueryDefinitions;

public static class RecipeWorkflowFilterToPredicateMapper
{
  public static QueryDefinitionPredicate<Recipe> ToPredicate(this RecipeWorkflowFilter filter, Boolean queryAsEmpty = true)
  {
    // queryAsEmpty reaches only the numeric and price parameter evaluators.
    // ForeignKeyFilterEvaluator receives a Recipe here, so a CompendiumRule clause cannot meet its
    // Product guard and throws.
    var predicate = FilterGroupToPredicateMapper.ToPredicate<Recipe>(
      filter.FilterGroup,
      (formula, filterClause) => filterClause switch
      {
        StringFilter stringFilter
          => StringFilterEvaluator.Evaluate(formula, stringFilter),
        ForeignKeyFilter foreignKeyFilter
          => ForeignKeyFilterEvaluator.Evaluate(formula, foreignKeyFilter),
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
        _ => throw new ArgumentOutOfRangeException()
      });
    return predicate;
  }
}

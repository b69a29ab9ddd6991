/*
 * Builds a formula predicate from a push-pull framework filter by handing its filter group to the
 * generic group mapper, together with a clause evaluator for formulas. Each clause type is routed
 * to its own evaluator. Numeric and price filters share one evaluator and both receive
 * queryAsEmpty, while plain text and multi-language text filters share another. Only the
 * equal-to-framework clause uses frameworkRecipe.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Evaluators;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;

public static class FormulaPushPullFrameworkFilterToPredicateMapper
{
    /// <summary>
    /// An unsupported clause type throws ArgumentOutOfRangeException only when the predicate is
    /// invoked, not when it is built, because the switch runs inside the clause evaluator.
    /// queryAsEmpty defaults to true.
    /// </summary>
    public static QueryDefinitionPredicate<Formula> ToPredicate(
        this FormulaPushPullFrameworkFilter filter,
        ListRecipe frameworkRecipe,
        bool queryAsEmpty = true) =>
        filter.FilterGroup.ToPredicate<Formula>((formula, filterClause) =>
            filterClause switch
            {
                StringFilter stringFilter => StringFilterEvaluator.Evaluate(formula, stringFilter),
                ForeignKeyFilter foreignKeyFilter => ForeignKeyFilterEvaluator.Evaluate(formula, foreignKeyFilter),
                EqualToFrameworkFormulaFilter equalToFrameworkFilter => IsEqualToFrameworkEvaluator.Evaluate(formula,
                    equalToFrameworkFilter, frameworkRecipe),
                FormulaParametersBooleanFilter booleanFilter => ParametersBooleanFilterEvaluator.Evaluate(formula,
                    booleanFilter),
                ParametersFieldListFilter fieldListFilter => ParametersFieldListFilterEvaluator.Evaluate(formula,
                    fieldListFilter),
                FormulaParametersMultiLanguageTextFilter parametersMultiLanguageTextFilter =>
                    ParametersTextFilterEvaluator.Evaluate(formula, parametersMultiLanguageTextFilter),
                FormulaParametersNumericFilter parametersNumericFilter =>
                    ParametersNumericFilterEvaluator.Evaluate(formula, parametersNumericFilter, queryAsEmpty),
                FormulaParametersPriceFilter parametersPriceFilter =>
                    ParametersNumericFilterEvaluator.Evaluate(formula, parametersPriceFilter, queryAsEmpty),
                FormulaParametersTextFilter parametersTextFilter => ParametersTextFilterEvaluator.Evaluate(formula,
                    parametersTextFilter),
                _ => throw new ArgumentOutOfRangeException()
            });
}

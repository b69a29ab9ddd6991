/*
 * Decides whether a query definition's filter tree is filled in enough to be used. The top-level
 * group and the groups returned by its GetDescendantFilterGroups are checked in turn. Each group
 * must pass structural checks, and then its clauses go through every entry of the Validators list.
 * Each validator picks out clauses of one concrete type with OfType and requires certain fields to
 * be set. Clauses of any other type pass that validator untouched, so an empty clause list passes
 * everywhere.
 */
using System; using System.Collections; using System.Collections.Generic; using Bestmix.Domain.Dtos.QueryDefinitions; using System.Linq; using Norrorel.Framework.Extensions; using Bestmix.Domain.Dtos.QueryDefinitions.Formula; using Bestmix.Domain.Dtos.QueryDefinitions.Recipe; using Bestmix.Domain.Dtos.QueryDefinitions.Shared; using Bestmix.Domain.Helpers; using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis; using Norrorel.Framework.NorrorelEnums; using Bestmix.Domain.NorrorelEnums; using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums; using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums; using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums; using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient; using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;

namespace Bestmix.Business.Validators.QueryDefinitions.Helpers;

public static class QueryDefinitionCompleteHelper
{
    /// <summary>
    /// The order of entries matters only for which checks run before the first failure, not for the
    /// result. A clause type that no entry selects is never inspected, so it always counts as
    /// complete.
    /// </summary>
    private static readonly List<Func<List<IFilterClause>, bool>> Validators =
    [
        ValidateStringFiltersAreComplete,
        ValidateForeignKeyFiltersAreComplete,
        ValidateAnalysisFiltersAreComplete,
        ValidateRecipeIngredientFormulaFiltersAreComplete,
        ValidateRationIngredientFormulaFiltersAreComplete,
        ValidateIngredientAvailabilityFiltersAreComplete,
        ValidateFormulaAnalysisFiltersAreComplete,
        ValidateRecipeCompositionFiltersAreComplete,
        ValidateRecipeConsolidatedCompositionConstraintFilterAreComplete,
        ValidateRecipeConsolidatedCompositionValueFilterAreComplete,
        ValidateRecipeCompositionUsageFilterAreComplete,
        ValidateForecastFiltersAreComplete,
        ValidateSelectionFiltersAreComplete,
        ValidateParameterFiltersAreComplete,
        ValidateFormulaTypeFiltersAreComplete,
        ValidateInclusionRateFiltersAreComplete,
        ValidateProductCompositionFiltersAreComplete,
        ValidateLibraryFiltersAreComplete,
        ValidateGhsLibraryFiltersAreComplete,
        ValidateIngredientDeclarationFiltersAreComplete,
        ValidateIngredientDeclarationOriginOrAllergenFiltersAreComplete,
        ValidateIngredientAllergenValueFiltersAreComplete,
        ValidateClaimValueFiltersAreComplete,
        ValidateFormulaAllergenValueFiltersAreComplete
    ];

    private static bool ValidateFilterClausesAreComplete(List<IFilterClause> filterClauses)
    {
        // All stops at the first validator that returns false, so the later validators are not run
        // for that group.
        return Validators.All(validator => validator(filterClauses));
    }

	 /// <summary>
	 /// Returns true only when the group and each descendant group pass the structural checks and
	 /// every clause validator. A null top-level group returns false before any descendant is
	 /// requested.
	 /// </summary>
	 public static bool ValidateFilterGroupIsComplete(IFilterGroup topLevelFilterGroup)
	 {
		 if (topLevelFilterGroup == null)
		 {
			 return false;
		 }

		 // Aggregate is seeded with true and carries a single flag across the groups. Once a group
		 // fails, each later group returns false at once without running validators. For example,
		 // with three groups where the second fails, the third is not validated and the result is
		 // false.
		 return new[] { topLevelFilterGroup }.Concat(topLevelFilterGroup.GetDescendantFilterGroups())
			 .Aggregate(true,
				 (previousGroupsAreComplete, filterGroup) =>
				 {
					 if (!previousGroupsAreComplete)
					 {
						 return false;
					 }

					 // A group is rejected when it is null, when it holds a null filter, or when
					 // it has filters but its own logical operator name is null or
					 // empty. A group with no filters needs no operator.
					 if (filterGroup == null || filterGroup.FiltersToUse.Any() &&
						 string.IsNullOrEmpty(filterGroup.FilterLogicalOperatorName) ||
						 filterGroup.FiltersToUse.Any(x => x == null))
					 {
						 return false;
					 }

					 // Only items that implement IFilterClause are passed to the validators; other
					 // items in FiltersToUse are skipped at this step.
					 return ValidateFilterClausesAreComplete(filterGroup
						 .FiltersToUse.OfType<IFilterClause>().ToList());
				 });
	 }

	 /// <summary>
	 /// Value must be non-null and non-empty according to the IsNotNullOrEmpty extension, alongside
	 /// a property name and an operator.
	 /// </summary>
	 private static bool ValidateForeignKeyFiltersAreComplete(List<IFilterClause> filterClauses) 
		 => filterClauses.OfType<ForeignKeyFilter>().All(x => x.PropertyName != null && x.OperatorName != null && x.Value.IsNotNullOrEmpty());

    /// <summary>
    /// An empty string value counts as missing, just as null does.
    /// </summary>
    private static bool ValidateStringFiltersAreComplete(List<IFilterClause> filterClauses) 
	    => filterClauses.OfType<StringFilter>().All(x => x.PropertyName != null && x.OperatorName != null && !string.IsNullOrEmpty(x.Value));
    
    private static bool ValidateFormulaTypeFiltersAreComplete(List<IFilterClause> filterClauses) 
	    => filterClauses.OfType<FormulaTypeFilter>().All(x => x.OperatorName != null);

    private static bool ValidateInclusionRateFiltersAreComplete(List<IFilterClause> filterClauses) 
	    => filterClauses.OfType<InclusionRateFilter>().All(x => x.InclusionRateBaseName != null && x.OperatorName != null);

    /// <summary>
    /// Besides the four names, the material scope must be resolvable. Either the query type is All,
    /// or explicit material ids are given, or another query definition is referenced. With a type
    /// other than All, an empty MaterialIds and a null QueryDefinitionId, the filter fails.
    /// </summary>
    private static bool ValidateRecipeCompositionFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<RecipeCompositionValueFilter>().All(x => x.MaterialTypeName != null && x.OperatorName != null && x.ValueTypeName != null && x.UsageOperatorName != null &&
	                                                                     (x.RecipeCompositionQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.MaterialIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Declaration filters are split by operator, because Assigned and NotAssigned filters carry no
    /// Value while every other operator needs one.
    /// </summary>
    private static bool ValidateIngredientDeclarationFiltersAreComplete(List<IFilterClause> filterClauses)
    {
	    var assignementFilters = filterClauses.OfType<IngredientDeclarationFilter>()
		    .Where(x => x.OperatorName == nameof(AssignementFilterOperator.Assigned) || x.OperatorName == nameof(AssignementFilterOperator.NotAssigned));

	    // Except leaves the filters whose operator is not Assigned or NotAssigned. Both sequences
	    // are deferred and are evaluated when All enumerates them below.
	    var valuedFilters = filterClauses.OfType<IngredientDeclarationFilter>()
		    .Except(assignementFilters);
	    
	    // Assignment filters need a declaration set, an option name, an option id and an operator.
	    if (!assignementFilters.All(x => x.DeclarationSetId.HasValue && x.DeclarationOptionName.IsNotNullOrEmpty() && x.DeclarationOptionId.HasValue && x.OperatorName.IsNotNullOrEmpty()))
		    return false;
	    
	    // Filters with any other operator need the same fields plus a Value.
	    return valuedFilters.All(x => x.DeclarationSetId.HasValue && x.DeclarationOptionName.IsNotNullOrEmpty() && x.DeclarationOptionId.HasValue && x.OperatorName.IsNotNullOrEmpty() && x.Value.HasValue);
    }

    /// <summary>
    /// Completeness is decided by the filter's own IsComplete property, not by rules in this class.
    /// </summary>
    private static bool ValidateIngredientAllergenValueFiltersAreComplete(List<IFilterClause> filterClauses) 
	    => filterClauses.OfType<IngredientAllergenValueFilter>().All(fc => fc.IsComplete);

    /// <summary>
    /// Needs constraint name, type and operator, plus the same material scope rule: All, material
    /// ids, or a referenced query definition.
    /// </summary>
    private static bool ValidateRecipeConsolidatedCompositionConstraintFilterAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<RecipeConsolidatedCompositionConstraintFilter>().All(x => x.ConstraintName != null && x.ConstraintTypeName != null && x.ConstraintOperatorName != null &&
	                                                                (x.RecipeCompositionQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.MaterialIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Same material scope rule as the composition value filter, but no material type name is
    /// required.
    /// </summary>
    private static bool ValidateRecipeConsolidatedCompositionValueFilterAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<RecipeConsolidatedCompositionValueFilter>().All(x => x.ValueTypeName != null && x.OperatorName != null && x.UsageOperatorName != null &&
	                                                                      (x.RecipeCompositionQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.MaterialIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Usage filters need material type, usage and usage operator together with a resolvable
    /// material scope.
    /// </summary>
    private static bool ValidateRecipeCompositionUsageFilterAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<RecipeCompositionUsageFilter>().All(x => x.MaterialTypeName != null && x.UsageName != null && x.UsageOperatorName != null &&
	                                                                     (x.RecipeCompositionQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.MaterialIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Forecast filters need only an operator.
    /// </summary>
    private static bool ValidateForecastFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<RecipeForecastValueFilter>().All(x => x.OperatorName != null);

    /// <summary>
    /// A selection filter needs its own logical operator name as well as an operator and at least
    /// one selection id.
    /// </summary>
    private static bool ValidateSelectionFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<SelectionFilter>().All(x => x.OperatorName != null && x.FilterLogicalOperatorName != null && x.SelectionIds.IsNotNullOrEmpty());
    
    /// <summary>
    /// Product composition needs a specific material id; there is no All or query-definition
    /// alternative here.
    /// </summary>
    private static bool ValidateProductCompositionFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<ProductCompositionValueFilter>().All(x => x.MaterialId.HasValue && x.MaterialTypeName != null && x.OperatorName != null && x.ValueTypeName != null);

    /// <summary>
    /// Every analysis filter needs at least one nutrient condition, and site or customer analyses
    /// also need the matching id.
    /// </summary>
    private static bool ValidateAnalysisFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<IngredientAnalysisFilter>().All(x =>
		    {
			    if (x.Value.NutrientConditions.IsNullOrEmpty())
				    return false;

			    // A site analysis without a SiteId cannot be resolved, so the filter is rejected.
			    if (x.PropertyName == nameof(QueryProperty.SiteAnalysis) && x.SiteId == null)
				    return false;

			    // A customer analysis likewise needs CustomerId; other property names need only
			    // the conditions.
			    if (x.PropertyName == nameof(QueryProperty.CustomerAnalysis) && x.CustomerId == null)
				    return false;

			    return true;
		    }
	    );
    
    /// <summary>
    /// Only ingredient formula filters whose domain is Recipe are checked here. They must also name
    /// Composition or ConsolidatedComposition as the composition type and have a resolvable formula
    /// scope.
    /// </summary>
    private static bool ValidateRecipeIngredientFormulaFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<IngredientFormulaFilter>().Where(x => x.FormulaDomainTypeName == nameof(QueryProperty.Recipe)).All(x => x.FormulaDomainTypeName != null && x.OperatorName != null &&
	                                                                                    (x.CompositionTypeName == nameof(QueryProperty.Composition) || x.CompositionTypeName == nameof(QueryProperty.ConsolidatedComposition)) && (x.IngredientFormulaQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.FormulaIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Ration-domain filters need an operator and a formula scope (All, formula ids or a query
    /// definition) but no composition type. Filters with any other domain name are checked by
    /// neither method.
    /// </summary>
    private static bool ValidateRationIngredientFormulaFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<IngredientFormulaFilter>().Where(x => x.FormulaDomainTypeName == nameof(QueryProperty.Ration)).All(x => x.FormulaDomainTypeName != null && x.OperatorName != null &&
	                                                                                    (x.IngredientFormulaQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.FormulaIds.IsNotNullOrEmpty() || x.QueryDefinitionId.HasValue));

    /// <summary>
    /// Unless the query type is All, the filter's value must list at least one site id.
    /// </summary>
    private static bool ValidateIngredientAvailabilityFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<IngredientAvailabilityFilter>().All(x => x.OperatorName != null &&
                                                                         (x.IngredientAvailabilityQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.Value.SiteIds.IsNotNullOrEmpty()));

    private static bool ValidateFormulaAnalysisFiltersAreComplete(List<IFilterClause> filterClauses)
    {
        // The allowed names are read from the enumerations on every call. A name passes only if it
        // equals the Name of one of their members.
        var filterLogicalOperatorOptions = NorrorelEnum.GetAll<FilterLogicalOperator>().Select(filterLogicalOperator => filterLogicalOperator.Name).ToArray();
        var nutrientValueTypeNameOptions = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>().Select(bestmixFormulaNutrientValueType => bestmixFormulaNutrientValueType.Name).ToArray();
        var nutrientRequirementNameOptions = NorrorelEnum.GetAll<NutrientRequirement>().Select(nutrientRequirement => nutrientRequirement.Name).ToArray();

        // Each condition needs a positive nutrient id, valid value type and requirement names, and
        // at least one bound. For example, Minimum 5 with a null Maximum passes, while both bounds
        // null fails.
        return filterClauses.OfType<FormulaAnalysisFilter>().All(formulaAnalysisFilter => 
            formulaAnalysisFilter.Value.FilterLogicalOperatorName.IsIn(filterLogicalOperatorOptions) &&
            formulaAnalysisFilter.Value.NutrientConditions.IsNotNullOrEmpty() &&
            formulaAnalysisFilter.Value.NutrientConditions.All(nutrientCondition => 
                nutrientCondition.NutrientId > 0 &&
                nutrientCondition.NutrientValueTypeName.IsIn(nutrientValueTypeNameOptions) &&
                nutrientCondition.RequirementName.IsIn(nutrientRequirementNameOptions) && 
                  (nutrientCondition.Minimum != null || nutrientCondition.Maximum != null)));
    }

    /// <summary>
    /// Every parameter filter kind must name a parameter. The kinds differ only in whether an
    /// operator, a text value or codes are also required.
    /// </summary>
    private static bool ValidateParameterFiltersAreComplete(List<IFilterClause> filterClauses)
    {
        // All results are computed before they are combined, so each kind is evaluated even when
        // an earlier one has already failed.
        bool f1 = filterClauses.OfType<FormulaParametersMultiLanguageTextFilter>().All(pf => pf.ParameterId.HasValue && pf.OperatorName != null && !string.IsNullOrEmpty(pf.Value));
        bool f2 = filterClauses.OfType<FormulaParametersMultiLanguageTextFilter>().All(pf => pf.ParameterId.HasValue && pf.OperatorName != null && !string.IsNullOrEmpty(pf.Value));
        bool f3 = filterClauses.OfType<FormulaParametersNumericFilter>().All(pf => pf.ParameterId.HasValue && pf.OperatorName != null);
        bool f4 = filterClauses.OfType<FormulaParametersPriceFilter>().All(pf => pf.ParameterId.HasValue && pf.OperatorName != null);
        // Boolean parameter filters need no operator, only the parameter id.
        bool f5 = filterClauses.OfType<FormulaParametersBooleanFilter>().All(pf => pf.ParameterId.HasValue);
        // Field list filters need at least one code chosen.
        bool f6 = filterClauses.OfType<ParametersFieldListFilter>().All(pf => pf.ParameterId.HasValue && pf.OperatorName != null && pf.Codes.IsNotNullOrEmpty());

        return f1 && f2 && f3 && f4 && f5 && f6;
    }

    /// <summary>
    /// Library filters need an operator and a non-empty code.
    /// </summary>
    private static bool ValidateLibraryFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<FormulaLibraryFieldListFilter>().All(f => f.OperatorName != null && !string.IsNullOrEmpty(f.Code));

    /// <summary>
    /// GHS library filters need a library type and at least one library id.
    /// </summary>
    private static bool ValidateGhsLibraryFiltersAreComplete(List<IFilterClause> filterClauses)
	    => filterClauses.OfType<FormulaGhsLibraryFilter>().All(f => f.OperatorName != null && f.LibraryTypeName != null && f.LibraryIds.IsNotNullOrEmpty());

    /// <summary>
    /// Requires set and option name, plus option ids unless the ingredient query type is All.
    /// </summary>
    private static bool ValidateIngredientDeclarationOriginOrAllergenFiltersAreComplete(List<IFilterClause> filterClauses)
        => filterClauses
            .OfType<IngredientDeclarationOriginOrAllergenFilter>()
            .All(x => x.DeclarationSetId.HasValue && x.DeclarationOptionName != null && (x.IngredientQueryTypeName == nameof(EntitiesSelectedQueryType.All) || x.DeclarationOptionIds.IsNotNullOrEmpty()));

    /// <summary>
    /// Delegates to the filter's own IsComplete, as the allergen value filters above do.
    /// </summary>
    private static bool ValidateFormulaAllergenValueFiltersAreComplete(List<IFilterClause> list)
        => list.OfType<FormulaAllergenValueFilter>()
            .All(fc => fc.IsComplete);

    /// <summary>
    /// Claim value filters are also judged by their own IsComplete property.
    /// </summary>
    private static bool ValidateClaimValueFiltersAreComplete(List<IFilterClause> list)
        => list.OfType<ClaimValueFilter>().All(fc => fc.IsComplete);
}

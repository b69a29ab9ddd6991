/*
 * Turns one filter clause view model into a filter DTO and wraps it in a domain-specific switch
 * object built by a factory the caller supplies. Each per-domain mapper calls it from its clause
 * branch, so all domains share one type dispatch over the clause's operator-and-value view model.
 * The dispatch uses the runtime type of OperatorAndValue. For string and foreign-key values, the
 * operator's name also chooses between framework-formula, framework-ingredient and plain mapping.
 * ViewModelToFilterDtoMapper does the conversion itself; this class only picks the method and the
 * clause data each method needs.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public static class FilterSwitchMapper
{
  /// <summary>
  /// TFilterSwitch is constrained to class, so default is null. An incomplete clause returns null
  /// without calling the factory. Otherwise the factory is called once, with the mapped filter.
  /// </summary>
  public static TFilterSwitch? MapFilterClauseViewModel<TFilterSwitch>(
    FilterClauseViewModel clause,
    Func<IFilterClause, TFilterSwitch> filterSwitchFactory)
    where TFilterSwitch : class
  {
    // The cast to object forces a reference comparison and skips any overloaded == on the property
    // type. Both checks guard the later clause.Property.Name reads and the type switch.
    if ((object) clause.Property == null || clause.OperatorAndValue == null)
      return default (TFilterSwitch);
    // Every case that does not throw assigns filter before break, so it is definitely assigned at
    // the return.
    IFilterClause filter;
    // The first case whose type matches the runtime type of OperatorAndValue wins.
    switch (clause.OperatorAndValue)
    {
      case StringOperatorAndValueViewModel withOperatorAndValue:
        // Operators are matched by Name, not by reference. The two framework checks run first, so
        // a string value with either framework operator never reaches MapToStringFilter.
        if (withOperatorAndValue.Operator?.Name == EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe.Name)
        {
          // The framework mappers receive the whole clause, while the generic string mapper below
          // also gets the clause but the foreign-key one gets only the property name.
          filter = ViewModelToFilterDtoMapper.MapToEqualToFrameworkFormulaFilter(withOperatorAndValue, clause);
          break;
        }
        if (withOperatorAndValue.Operator?.Name == EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient.Name)
        {
          filter = ViewModelToFilterDtoMapper.MapToEqualToFrameworkIngredientFilter(withOperatorAndValue, clause);
          break;
        }
        filter = ViewModelToFilterDtoMapper.MapToStringFilter(withOperatorAndValue, clause);
        break;
      // The same two framework checks as the string case, in the same order; only the fallback
      // differs.
      case ForeignKeyOperatorAndValueViewModel withOperatorAndValue:
        if (withOperatorAndValue.Operator?.Name == EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe.Name)
        {
          filter = ViewModelToFilterDtoMapper.MapToEqualToFrameworkFormulaFilter(withOperatorAndValue, clause);
          break;
        }
        if (withOperatorAndValue.Operator?.Name == EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient.Name)
        {
          filter = ViewModelToFilterDtoMapper.MapToEqualToFrameworkIngredientFilter(withOperatorAndValue, clause);
          break;
        }
        // The foreign-key fallback receives just the property name, not the clause.
        filter = ViewModelToFilterDtoMapper.MapToForeignKeyFilter(withOperatorAndValue, clause.Property.Name);
        break;
      case AnalysisOperatorAndValueViewModel withOperatorAndValue:
        // Analysis values need the property name as well as the view model.
        filter = ViewModelToFilterDtoMapper.MapToIngredientAnalysisFilter(withOperatorAndValue, clause.Property.Name);
        break;
      case IngredientFormulaOperatorAndValueViewModel withOperatorAndValue:
        // Value is read without a null check to pass its EntitiesSelectedQueryType alongside the
        // property name.
        filter = ViewModelToFilterDtoMapper.MapToIngredientFormulaFilter(withOperatorAndValue, clause.Property.Name, withOperatorAndValue.Value.EntitiesSelectedQueryType);
        break;
      case IngredientAvailabilityOperatorAndValueViewModel withOperatorAndValue:
        // The AllSelected flag is read from Value and passed as a separate argument.
        filter = ViewModelToFilterDtoMapper.MapToIngredientAvailabilityFilter(withOperatorAndValue, clause.Property.Name, withOperatorAndValue.Value.AllSelected);
        break;
      case IngredientDeclarationOperatorAndValueViewModel withOperatorAndValue:
        // From this case on, each mapper takes only the view model; the clause's property is not
        // passed.
        filter = ViewModelToFilterDtoMapper.MapToIngredientDeclarationFilter(withOperatorAndValue);
        break;
      case IngredientAllergenValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToIngredientAllergenValueFilter(withOperatorAndValue);
        break;
      case ProductCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToProductCompositionFilter(withOperatorAndValue);
        break;
      case FormulaParametersOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaParametersFilter(withOperatorAndValue);
        break;
      case FormulaTypeOperatorViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaTypeFilter(withOperatorAndValue);
        break;
      case InclusionRateOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToInclusionRateFilter(withOperatorAndValue);
        break;
      case FormulaAnalysisOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaAnalysisFilter(withOperatorAndValue);
        break;
      case ProductConsolidatedCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToProductConsolidatedCompositionFilter(withOperatorAndValue);
        break;
      case FormulaLibraryOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaLibraryFieldListFilter(withOperatorAndValue);
        break;
      case RecipeCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRecipeCompositionFilter(withOperatorAndValue);
        break;
      case RecipeConsolidatedCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRecipeConsolidatedCompositionFilter(withOperatorAndValue);
        break;
      case RecipeForecastOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaForecastFilter(withOperatorAndValue);
        break;
      case SelectionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToSelectionFilter(withOperatorAndValue);
        break;
      case FormulaGhsLibraryOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToFormulaGhsLibraryFilter(withOperatorAndValue);
        break;
      case RationCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRationCompositionFilter(withOperatorAndValue);
        break;
      case RationConsolidatedCompositionOperatorAndValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRationConsolidatedCompositionFilter(withOperatorAndValue);
        break;
      case RecipeUsedAsViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRecipeUsedAsFilter(withOperatorAndValue);
        break;
      case RecipeToApproveByViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToRecipeToApproveByFilter(withOperatorAndValue);
        break;
      case ClaimValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToClaimValueFilter(withOperatorAndValue);
        break;
      case FormulaAllergenValueViewModel withOperatorAndValue:
        filter = ViewModelToFilterDtoMapper.MapToAllergenValueFilter(withOperatorAndValue);
        break;
      default:
        // An OperatorAndValue type with no case here throws, so a new operator-and-value view
        // model needs its own case to be mappable.
        throw new ArgumentOutOfRangeException();
    }
    // The factory chooses the concrete switch type, so this method stays the same for all domains.
    return filterSwitchFactory(filter);
  }
}

/*
 * Converts the operator-and-value view models of the query definition editor into filter DTOs, one
 * public static method per filter kind. Each method reads the chosen operator, option and value
 * objects through null-conditional access, so an unselected field becomes null in the DTO instead
 * of throwing, while numeric values fall back to 0 through "?? 0". Mappers whose view model holds
 * a sub view model switch on its runtime type to pick the concrete filter class, and the
 * switch-based ones throw ArgumentOutOfRangeException for a type they do not handle. The two
 * analysis mappers share the private MapToAnalysisFilterValue helper. The class has no fields, so
 * calls do not depend on one another and can come in any order.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

/// <summary>
/// Turns the edited operator-and-value view models back into filter DTOs; the reverse of what
/// QueryViewModelFactory.CreateClause builds from a stored filter.
/// </summary>
public static class ViewModelToFilterDtoMapper
{
    /// <summary>
    /// operatorAndValue is not read at all; only clause.Property.Name is used, so a null clause or
    /// a null Property throws NullReferenceException instead of yielding an empty filter.
    /// </summary>
    public static EqualToFrameworkFormulaFilter MapToEqualToFrameworkFormulaFilter(IOperatorAndValueViewModel operatorAndValue, FilterClauseViewModel clause)
    {
        // Framework filters keep only the property; the operator is fixed and there is no value.
        return new EqualToFrameworkFormulaFilter { PropertyName = clause.Property.Name };
    }

    /// <summary>
    /// Same shape as the formula variant: operatorAndValue is ignored, and the clause and its
    /// Property must both be non-null.
    /// </summary>
    public static EqualToFrameworkIngredientFilter MapToEqualToFrameworkIngredientFilter(IOperatorAndValueViewModel operatorAndValue, FilterClauseViewModel clause)
    {
        return new EqualToFrameworkIngredientFilter { PropertyName = clause.Property.Name };
    }

    /// <summary>
    /// Operator and value are copied unchanged: with no operator chosen, OperatorName is null, and
    /// an empty string value stays an empty string rather than becoming null.
    /// </summary>
    public static StringFilter MapToStringFilter(StringOperatorAndValueViewModel operatorAndValue, FilterClauseViewModel clause)
    {
        return new StringFilter
        {
            PropertyName = clause.Property.Name,
            OperatorName = operatorAndValue.Operator?.Name,
            Value = operatorAndValue.Value
        };
    }

    /// <summary>
    /// Takes the property name as a plain string rather than the clause, so the caller decides
    /// which name ends up in the DTO.
    /// </summary>
    public static ForeignKeyFilter MapToForeignKeyFilter(ForeignKeyOperatorAndValueViewModel operatorAndValue, string propertyName)
    {
        // ToList builds a new list from the selected ids when the mapping runs; with no Value, or
        // no SelectedIds, the filter's Value is null rather than an empty list.
        return new ForeignKeyFilter
        {
            PropertyName = propertyName,
            OperatorName = operatorAndValue.Operator?.Name,
            Value = operatorAndValue.Value?.SelectedIds?.ToList()
        };
    }

    /// <summary>
    /// There is no operator on this filter: the site and customer selections are stored by id, and
    /// the nutrient part goes through MapToAnalysisFilterValue, which still returns an object when
    /// Value is null.
    /// </summary>
    public static IngredientAnalysisFilter MapToIngredientAnalysisFilter(AnalysisOperatorAndValueViewModel operatorAndValue, string propertyName)
    {
        return new IngredientAnalysisFilter
        {
            PropertyName = propertyName,
            SiteId = operatorAndValue.SiteOperator?.Id,
            CustomerId = operatorAndValue.CustomerOperator?.Id,
            Value = MapToAnalysisFilterValue(operatorAndValue.Value)
        };
    }

    /// <summary>
    /// propertyName is written to FormulaDomainTypeName, since this DTO has no PropertyName; a null
    /// queryType gives a null IngredientFormulaQueryTypeName, and the formula ids and query
    /// definition id are both carried, whichever one the chosen query type relies on.
    /// </summary>
    public static IngredientFormulaFilter MapToIngredientFormulaFilter(IngredientFormulaOperatorAndValueViewModel operatorAndValue, string propertyName, EntitiesSelectedQueryType queryType)
    {
        return new IngredientFormulaFilter
        {
            FormulaDomainTypeName = propertyName,
            OperatorName = operatorAndValue.Operator?.Name,
            IngredientFormulaQueryTypeName = queryType?.Name,
            FormulaIds = operatorAndValue.FormulaIds,
            QueryDefinitionId = operatorAndValue.QueryDefinitionId,
            CompositionTypeName = operatorAndValue.CompositionFilterOption?.Name
        };
    }

    /// <summary>
    /// allSelected alone decides the query type: true stores EntitiesSelectedQueryType.All and
    /// false stores EntityIds, while SiteIds is written in both cases.
    /// </summary>
    public static IngredientAvailabilityFilter MapToIngredientAvailabilityFilter(IngredientAvailabilityOperatorAndValueViewModel operatorAndValue, string propertyName, bool allSelected)
    {
        // The nested value object is created even when operatorAndValue.Value is null; only its
        // FilterLogicalOperatorName is then null.
        return new IngredientAvailabilityFilter
        {
            PropertyName = propertyName,
            OperatorName = operatorAndValue.Operator?.Name,
            IngredientAvailabilityQueryTypeName = allSelected ? EntitiesSelectedQueryType.All.Name : EntitiesSelectedQueryType.EntityIds.Name,
            Value = new IngredientAvailabilityFilterValue
            {
                FilterLogicalOperatorName = operatorAndValue.Value?.SelectedOperatorName,
                SiteIds = operatorAndValue.SiteIds
            }
        };
    }

    /// <summary>
    /// Returns IFilterClause because the concrete DTO depends on the kind of sub view model; the
    /// declaration set, method and option are stored the same way in both results.
    /// </summary>
    public static IFilterClause MapToIngredientDeclarationFilter(IngredientDeclarationOperatorAndValueViewModel operatorAndValue)
    {
        // Origins and allergens are edited as a multiple selection and stored with their own filter
        // type; ingredient and category options store a single option id.
        if (operatorAndValue.SubViewModel is DeclarationMultipleSubViewModel multipleSubViewModel)
        {
            // AllSelected is compared with true, so a null ValueModel (the expression is then
            // null) falls to EntityIds; the chosen ids are stored even when everything is
            // selected.
            return new IngredientDeclarationOriginOrAllergenFilter
            {
                DeclarationSetId = operatorAndValue.DeclarationSet?.Id,
                DeclarationMethodId = operatorAndValue.DeclarationMethod?.Id,
                DeclarationOptionName = operatorAndValue.DeclarationOption?.Name,
                DeclarationOptionIds = multipleSubViewModel.ValueModel?.Ids,
                IngredientQueryTypeName = multipleSubViewModel.ValueModel?.AllSelected == true ? EntitiesSelectedQueryType.All.Name : EntitiesSelectedQueryType.EntityIds.Name
            };
        }

        // Any other sub view model reaches this branch, including a null one, because a type
        // pattern never matches null.
        var subViewModel = operatorAndValue.SubViewModel;
        // DeclarationOptionId keeps only the first id, cast to int? so that FirstOrDefault gives
        // null and not 0 on an empty list: ids [7, 9] store 7, ids [] store null, and a missing
        // sub view model also gives null.
        return new IngredientDeclarationFilter
        {
            DeclarationSetId = operatorAndValue.DeclarationSet?.Id,
            DeclarationMethodId = operatorAndValue.DeclarationMethod?.Id,
            DeclarationOptionName = operatorAndValue.DeclarationOption?.Name,
            DeclarationOptionId = subViewModel?.DeclarationSubModelIds?.Select(id => (int?) id).FirstOrDefault(),
            OperatorName = subViewModel?.Operator?.Name,
            Value = subViewModel?.Value
        };
    }

    /// <summary>
    /// Stores the chosen allergen together with one property condition taken from the nested
    /// property sub view model.
    /// </summary>
    public static IngredientAllergenValueFilter MapToIngredientAllergenValueFilter(IngredientAllergenValueViewModel operatorAndValue)
    {
        var propertySubViewModel = operatorAndValue.AllergenPropertySubViewModel;
        // Both value fields come from the same OperatorValue through as-casts, so at most one is
        // set: a boxed double 2.5 gives NumericValue 2.5 and EnumValue null, a string gives the
        // reverse, and any other type leaves both null.
        var operatorValue = propertySubViewModel?.OperatorAndValueViewModel?.OperatorValue;
        // The numeric editor gives the base-unit number, the enum editor the enum name.
        return new IngredientAllergenValueFilter
        {
            AllergenId = operatorAndValue.SelectedAllergen?.Allergen?.Id,
            PropertyName = propertySubViewModel?.Property?.Name,
            OperatorName = propertySubViewModel?.OperatorAndValueViewModel?.OperatorName,
            NumericValue = operatorValue as double?,
            EnumValue = operatorValue as string
        };
    }

    public static ProductCompositionValueFilter MapToProductCompositionFilter(ProductCompositionOperatorAndValueViewModel operatorAndValue)
    {
        // The sub view model is read with as, not a switch, so any other type gives a null
        // OperatorName and Value 0 instead of an exception.
        var valueTypeViewModel = operatorAndValue.SubViewModel as FormulaCompositionValueTypeViewModel;
        // Version is kept only when the material type is Product and the version display is on; a
        // product with ShowSelectedProductVersion false, or any other material type, stores null.
        // An empty value is stored as 0.
        return new ProductCompositionValueFilter
        {
            MaterialTypeName = operatorAndValue.MaterialType?.Name,
            MaterialId = operatorAndValue.Material?.MaterialId,
            // A null version means any version of the product.
            Version = operatorAndValue.MaterialType == ProductCompositionMaterialType.Product && operatorAndValue.ShowSelectedProductVersion ? operatorAndValue.SelectedProductVersion : null,
            ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
            OperatorName = valueTypeViewModel?.Operator?.Name,
            Value = valueTypeViewModel?.Value ?? 0
        };
    }

    /// <summary>
    /// The concrete filter depends on both the editor type and, for text and numeric editors, the
    /// parameter's DomainSubTypeName; ParameterId is the same in every branch.
    /// </summary>
    public static IFilterClause MapToFormulaParametersFilter(FormulaParametersOperatorAndValueViewModel operatorAndValue)
    {
        // With no parameter chosen, parameter is null, ParameterId is null and neither when-guard
        // matches, so a text editor maps to the plain text filter and a numeric editor to the
        // numeric filter.
        var parameter = operatorAndValue.Parameter?.Parameter;
        var parameterId = parameter?.Id;
        // Each guarded case must stay above its unguarded twin: placed first, the unguarded case
        // would subsume the guarded one, which C# rejects as an already handled case.
        switch (operatorAndValue.SubViewModel)
        {
            // Text and multi-language text share one editor; the parameter type picks the filter.
            case FormulaParametersTextViewModel textViewModel when parameter?.DomainSubTypeName == "MultiLanguageTextParameter":
                return new FormulaParametersMultiLanguageTextFilter { ParameterId = parameterId, OperatorName = textViewModel.Operator?.Name, Value = textViewModel.Value };
            case FormulaParametersTextViewModel textViewModel:
                return new FormulaParametersTextFilter { ParameterId = parameterId, OperatorName = textViewModel.Operator?.Name, Value = textViewModel.Value };
            case FormulaParametersBooleanViewModel booleanViewModel:
                // The boolean filter carries no operator name: Value is true only when the
                // operator is Checked, so any other operator, or none, stores false.
                return new FormulaParametersBooleanFilter { ParameterId = parameterId, Value = booleanViewModel.Operator == BooleanOperator.Checked };
            case FormulaParametersFieldListViewModel fieldListViewModel:
                // Only each selected entry's Code is stored; a null Values list gives null Codes,
                // not an empty list.
                return new ParametersFieldListFilter
                {
                    ParameterId = parameterId,
                    OperatorName = fieldListViewModel.Operator?.Name,
                    Codes = fieldListViewModel.Values?.Select(x => x.Code).ToList()
                };
            // Numeric and price share one editor as well.
            case FormulaParametersNumericOrPriceViewModel numericViewModel when parameter?.DomainSubTypeName == "PriceParameter":
                // An empty price field is stored as 0.
                return new FormulaParametersPriceFilter { ParameterId = parameterId, OperatorName = numericViewModel.Operator?.Name, Value = numericViewModel.Value ?? 0 };
            case FormulaParametersNumericOrPriceViewModel numericViewModel:
                return new FormulaParametersNumericFilter { ParameterId = parameterId, OperatorName = numericViewModel.Operator?.Name, Value = numericViewModel.Value ?? 0 };
            default:
                // Reached for a null sub view model as well as for an unknown editor type.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Only the operator is stored; this filter has no value field.
    /// </summary>
    public static FormulaTypeFilter MapToFormulaTypeFilter(FormulaTypeOperatorViewModel operatorAndValue)
    {
        return new FormulaTypeFilter { OperatorName = operatorAndValue.Operator?.Name };
    }

    /// <summary>
    /// The inclusion rate base travels with the operator; an empty rate value becomes 0.
    /// </summary>
    public static InclusionRateFilter MapToInclusionRateFilter(InclusionRateOperatorAndValueViewModel operatorAndValue)
    {
        return new InclusionRateFilter
        {
            InclusionRateBaseName = operatorAndValue.InclusionRateBase?.Name,
            OperatorName = operatorAndValue.Operator?.Name,
            Value = operatorAndValue.Value ?? 0
        };
    }

    /// <summary>
    /// The analysis value is handed to the constructor; with a null Value the helper still builds
    /// an AnalysisFilterValue whose fields are null.
    /// </summary>
    public static FormulaAnalysisFilter MapToFormulaAnalysisFilter(FormulaAnalysisOperatorAndValueViewModel operatorAndValue)
    {
        return new FormulaAnalysisFilter(MapToAnalysisFilterValue(operatorAndValue.Value));
    }

    public static IFilterClause MapToProductConsolidatedCompositionFilter(ProductConsolidatedCompositionOperatorAndValueViewModel operatorAndValue)
    {
        // Both branches store the material id and the chosen option name, but the name goes into
        // ConstraintName for a constraint and into ValueTypeName for a value type.
        switch (operatorAndValue.SubViewModel)
        {
            case ProductConsolidatedCompositionConstraintViewModel constraintViewModel:
                return new ProductConsolidatedCompositionConstraintFilter
                {
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ConstraintName = operatorAndValue.MaterialFilterOption?.Name,
                    ConstraintTypeName = constraintViewModel.Type?.Name,
                    ConstraintOperatorName = constraintViewModel.Operator?.Name,
                    Value = constraintViewModel.Value ?? 0
                };
            case FormulaCompositionValueTypeViewModel valueTypeViewModel:
                return new ProductConsolidatedCompositionValueFilter
                {
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
                    OperatorName = valueTypeViewModel.Operator?.Name,
                    Value = valueTypeViewModel.Value ?? 0
                };
            // A null sub view model also ends here, because it matches neither type pattern.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Stores the library id next to the Code of the chosen field-list entry; with no entry chosen,
    /// Code is null.
    /// </summary>
    public static FormulaLibraryFieldListFilter MapToFormulaLibraryFieldListFilter(FormulaLibraryOperatorAndValueViewModel operatorAndValue)
    {
        return new FormulaLibraryFieldListFilter
        {
            LibraryId = operatorAndValue.Library?.Id,
            OperatorName = operatorAndValue.Operator?.Name,
            Code = operatorAndValue.Value?.Code
        };
    }

    /// <summary>
    /// Unlike the ration mappers, a recipe can target a material selection or a subquery, so every
    /// branch carries the same set of selection fields.
    /// </summary>
    public static IFilterClause MapToRecipeCompositionFilter(RecipeCompositionOperatorAndValueViewModel operatorAndValue)
    {
        var valueViewModel = operatorAndValue.ValueVM;
        // A single material (no query type) is stored in MaterialId, a selection in MaterialIds and
        // a subquery by its query definition id.
        var queryTypeName = valueViewModel?.EntitiesSelectedQueryType?.Name;
        // materialId is set only when no query type is chosen and exactly one id is selected: ids
        // [12] with no query type give 12, while [12, 15], or [12] with a query type, give null.
        // MaterialIds is written in every branch as well, so a single id appears in both fields.
        var materialId = queryTypeName == null && valueViewModel?.MaterialIds?.Count == 1 ? valueViewModel.MaterialIds[0] : (int?) null;
        // The branches differ in where MaterialFilterOption's name goes (ValueTypeName,
        // ConstraintName or UsageName) and in which operators and values they carry.
        switch (operatorAndValue.SubViewModel)
        {
            case FormulaCompositionValueTypeViewModel valueTypeViewModel:
                return new RecipeCompositionValueFilter
                {
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = materialId,
                    MaterialIds = valueViewModel?.MaterialIds,
                    FilterLogicalOperatorName = valueViewModel?.SelectedOperatorName,
                    RecipeCompositionQueryTypeName = queryTypeName,
                    QueryDefinitionId = valueViewModel?.QueryDefinitionId,
                    ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = valueTypeViewModel.UsageOperator?.Name,
                    OperatorName = valueTypeViewModel.Operator?.Name,
                    Value = valueTypeViewModel.Value ?? 0
                };
            case RecipeCompositionConstraintViewModel constraintViewModel:
                return new RecipeCompositionConstraintFilter
                {
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = materialId,
                    MaterialIds = valueViewModel?.MaterialIds,
                    FilterLogicalOperatorName = valueViewModel?.SelectedOperatorName,
                    RecipeCompositionQueryTypeName = queryTypeName,
                    QueryDefinitionId = valueViewModel?.QueryDefinitionId,
                    ConstraintName = operatorAndValue.MaterialFilterOption?.Name,
                    ConstraintTypeName = constraintViewModel.Type?.Name,
                    ConstraintOperatorName = constraintViewModel.Operator?.Name,
                    Value = constraintViewModel.Value ?? 0
                };
            // The usage filter stores only the usage operator and no numeric value.
            case RecipeCompositionUsageViewModel usageViewModel:
                return new RecipeCompositionUsageFilter
                {
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = materialId,
                    MaterialIds = valueViewModel?.MaterialIds,
                    FilterLogicalOperatorName = valueViewModel?.SelectedOperatorName,
                    RecipeCompositionQueryTypeName = queryTypeName,
                    QueryDefinitionId = valueViewModel?.QueryDefinitionId,
                    UsageName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = usageViewModel.UsageOperator?.Name
                };
            // Thrown for a null sub view model and for any type not matched above.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Uses the same material-selection rules as MapToRecipeCompositionFilter, but stores no
    /// material type and handles only the value-type and constraint editors.
    /// </summary>
    public static IFilterClause MapToRecipeConsolidatedCompositionFilter(RecipeConsolidatedCompositionOperatorAndValueViewModel operatorAndValue)
    {
        var valueViewModel = operatorAndValue.ValueVM;
        var queryTypeName = valueViewModel?.EntitiesSelectedQueryType?.Name;
        // For example, selected ids [4] with a null query type give MaterialId 4; [4, 5] give
        // null.
        var materialId = queryTypeName == null && valueViewModel?.MaterialIds?.Count == 1 ? valueViewModel.MaterialIds[0] : (int?) null;
        switch (operatorAndValue.SubViewModel)
        {
            case FormulaCompositionValueTypeViewModel valueTypeViewModel:
                return new RecipeConsolidatedCompositionValueFilter
                {
                    MaterialId = materialId,
                    MaterialIds = valueViewModel?.MaterialIds,
                    FilterLogicalOperatorName = valueViewModel?.SelectedOperatorName,
                    RecipeCompositionQueryTypeName = queryTypeName,
                    QueryDefinitionId = valueViewModel?.QueryDefinitionId,
                    ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = valueTypeViewModel.UsageOperator?.Name,
                    OperatorName = valueTypeViewModel.Operator?.Name,
                    Value = valueTypeViewModel.Value ?? 0
                };
            case RecipeConsolidatedCompositionConstraintViewModel constraintViewModel:
                return new RecipeConsolidatedCompositionConstraintFilter
                {
                    MaterialId = materialId,
                    MaterialIds = valueViewModel?.MaterialIds,
                    FilterLogicalOperatorName = valueViewModel?.SelectedOperatorName,
                    RecipeCompositionQueryTypeName = queryTypeName,
                    QueryDefinitionId = valueViewModel?.QueryDefinitionId,
                    ConstraintName = operatorAndValue.MaterialFilterOption?.Name,
                    ConstraintTypeName = constraintViewModel.Type?.Name,
                    ConstraintOperatorName = constraintViewModel.Operator?.Name,
                    Value = constraintViewModel.Value ?? 0
                };
            // Any other sub view model type, or null, throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Without a chosen forecast list, ForecastListId becomes 0 and not null; an empty value also
    /// becomes 0.
    /// </summary>
    public static RecipeForecastValueFilter MapToFormulaForecastFilter(RecipeForecastOperatorAndValueViewModel operatorAndValue)
    {
        return new RecipeForecastValueFilter
        {
            ForecastListId = operatorAndValue.RecipeForecastValue?.ForecastListId ?? 0,
            OperatorName = operatorAndValue.Operator?.Name,
            Value = operatorAndValue.Value ?? 0
        };
    }

    /// <summary>
    /// The logical operator and the ids both come from Value, so with no Value both are null while
    /// OperatorName can still be set.
    /// </summary>
    public static SelectionFilter MapToSelectionFilter(SelectionOperatorAndValueViewModel operatorAndValue)
    {
        return new SelectionFilter
        {
            OperatorName = operatorAndValue.Operator?.Name,
            FilterLogicalOperatorName = operatorAndValue.Value?.LogicalOperator?.Name,
            SelectionIds = operatorAndValue.Value?.SelectedIds?.ToList()
        };
    }

    /// <summary>
    /// The library type comes from the chosen GHS filter type; the logical operator name and
    /// library ids are taken as they are.
    /// </summary>
    public static FormulaGhsLibraryFilter MapToFormulaGhsLibraryFilter(FormulaGhsLibraryOperatorAndValueViewModel operatorAndValue)
    {
        return new FormulaGhsLibraryFilter
        {
            OperatorName = operatorAndValue.Operator?.Name,
            LibraryTypeName = operatorAndValue.GhsFilterType?.Name,
            FilterLogicalOperatorName = operatorAndValue.FilterLogicalOperatorName,
            LibraryIds = operatorAndValue.LibraryIds
        };
    }

    /// <summary>
    /// A ration stores a single Material id and no query type or material selection, and
    /// RationCompositionTypeName is copied into every branch.
    /// </summary>
    public static IFilterClause MapToRationCompositionFilter(RationCompositionOperatorAndValueViewModel operatorAndValue)
    {
        switch (operatorAndValue.SubViewModel)
        {
            case FormulaCompositionValueTypeViewModel valueTypeViewModel:
                return new RationCompositionValueFilter
                {
                    RationCompositionTypeName = operatorAndValue.RationCompositionTypeName,
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = valueTypeViewModel.UsageOperator?.Name,
                    OperatorName = valueTypeViewModel.Operator?.Name,
                    Value = valueTypeViewModel.Value ?? 0
                };
            case RationCompositionConstraintViewModel constraintViewModel:
                return new RationCompositionConstraintFilter
                {
                    RationCompositionTypeName = operatorAndValue.RationCompositionTypeName,
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ConstraintName = operatorAndValue.MaterialFilterOption?.Name,
                    ConstraintTypeName = constraintViewModel.Type?.Name,
                    ConstraintOperatorName = constraintViewModel.Operator?.Name,
                    Value = constraintViewModel.Value ?? 0
                };
            // The usage filter carries the usage operator only, with no value.
            case RationCompositionUsageViewModel usageViewModel:
                return new RationCompositionUsageFilter
                {
                    RationCompositionTypeName = operatorAndValue.RationCompositionTypeName,
                    MaterialTypeName = operatorAndValue.MaterialType?.Name,
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    UsageName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = usageViewModel.UsageOperator?.Name
                };
            // Thrown for a null sub view model as well as for an unmatched type.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The consolidated variant leaves out MaterialTypeName and has no usage branch.
    /// </summary>
    public static IFilterClause MapToRationConsolidatedCompositionFilter(RationConsolidatedCompositionOperatorAndValueViewModel operatorAndValue)
    {
        switch (operatorAndValue.SubViewModel)
        {
            case FormulaCompositionValueTypeViewModel valueTypeViewModel:
                return new RationConsolidatedCompositionValueFilter
                {
                    RationCompositionTypeName = operatorAndValue.RationCompositionTypeName,
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ValueTypeName = operatorAndValue.MaterialFilterOption?.Name,
                    UsageOperatorName = valueTypeViewModel.UsageOperator?.Name,
                    OperatorName = valueTypeViewModel.Operator?.Name,
                    Value = valueTypeViewModel.Value ?? 0
                };
            case RationConsolidatedCompositionConstraintViewModel constraintViewModel:
                return new RationConsolidatedCompositionConstraintFilter
                {
                    RationCompositionTypeName = operatorAndValue.RationCompositionTypeName,
                    MaterialId = operatorAndValue.Material?.MaterialId,
                    ConstraintName = operatorAndValue.MaterialFilterOption?.Name,
                    ConstraintTypeName = constraintViewModel.Type?.Name,
                    ConstraintOperatorName = constraintViewModel.Operator?.Name,
                    Value = constraintViewModel.Value ?? 0
                };
            // Any other sub view model, null included, throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Only the chosen option's name is stored; no option gives a null name.
    /// </summary>
    public static RecipeUsedAsFilter MapToRecipeUsedAsFilter(RecipeUsedAsViewModel operatorAndValue)
    {
        return new RecipeUsedAsFilter { RecipeUsedAsName = operatorAndValue.RecipeUsedAsOption?.Name };
    }

    /// <summary>
    /// UserIds is built with ToList from the selected ids; a missing entities view model gives
    /// null.
    /// </summary>
    public static RecipeToApproveByFilter MapToRecipeToApproveByFilter(RecipeToApproveByViewModel operatorAndValue)
    {
        return new RecipeToApproveByFilter
        {
            OperatorName = operatorAndValue.Operator?.Name,
            UserApprovalTypeName = operatorAndValue.UserApprovalType?.Name,
            UserIds = operatorAndValue.EntitiesViewModel?.SelectedIds?.ToList()
        };
    }

    public static ClaimValueFilter MapToClaimValueFilter(ClaimValueViewModel operatorAndValue)
    {
        // Only the string form of OperatorValue is kept: a non-string value, such as a number,
        // becomes null through the as-cast, because this filter has no numeric field.
        var propertySubViewModel = operatorAndValue.ClaimPropertySubViewModel;
        return new ClaimValueFilter
        {
            ClaimIds = operatorAndValue.Value?.SelectedIds?.ToList(),
            PropertyName = propertySubViewModel?.Property?.Name,
            OperatorName = propertySubViewModel?.OperatorAndValueViewModel?.OperatorName,
            EnumValue = propertySubViewModel?.OperatorAndValueViewModel?.OperatorValue as string
        };
    }

    /// <summary>
    /// Same shape as MapToClaimValueFilter, with allergen ids in place of claim ids and the
    /// allergen property sub view model as the source.
    /// </summary>
    public static FormulaAllergenValueFilter MapToAllergenValueFilter(FormulaAllergenValueViewModel operatorAndValue)
    {
        var propertySubViewModel = operatorAndValue.AllergenPropertySubViewModel;
        return new FormulaAllergenValueFilter
        {
            AllergenIds = operatorAndValue.Value?.SelectedIds?.ToList(),
            PropertyName = propertySubViewModel?.Property?.Name,
            OperatorName = propertySubViewModel?.OperatorAndValueViewModel?.OperatorName,
            EnumValue = propertySubViewModel?.OperatorAndValueViewModel?.OperatorValue as string
        };
    }

    /// <summary>
    /// Shared by the ingredient and formula analysis mappers; a null analysisValue still yields an
    /// object whose FilterLogicalOperatorName and NutrientConditions are null, so those filters get
    /// a non-null value object.
    /// </summary>
    private static AnalysisFilterValue MapToAnalysisFilterValue(AnalysisValueViewModel analysisValue)
    {
        return new AnalysisFilterValue
        {
            FilterLogicalOperatorName = analysisValue?.SelectedOperatorName,
            NutrientConditions = analysisValue?.NutrientConditions
        };
    }
}

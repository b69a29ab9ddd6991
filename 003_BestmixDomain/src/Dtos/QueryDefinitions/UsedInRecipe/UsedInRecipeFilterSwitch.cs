/*
 * Holds the filter for a used-in-recipe query, one property per supported filter kind, and the
 * setters keep at most one of them non-null. Each setter first calls ValidateFilterAssignment,
 * which takes the name and getter list from FiltersPropertiesWithNames, drops the entry for the
 * property being set, and requires every remaining getter to return null. If that check fails, the
 * setter throws NorrorelException with the Internal code. The constructors either leave everything
 * empty, set the filter group, or route an IFilterClause to its matching property by runtime type.
 * FilterToUse then returns whichever single filter is set, or null.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;

using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;

/// <summary>
/// A fresh instance has every filter null, so FilterToUse is null until one property is assigned
/// through its setter.
/// </summary>
public class UsedInRecipeFilterSwitch
{
    /// <summary>
    /// Backing fields are written only inside their setters, and the constructors also go through
    /// the properties, so every assignment passes the exclusivity check first.
    /// </summary>
    private UsedInRecipeFilterGroup _filterGroup;
    private StringFilter _stringFilter;
    private ForeignKeyFilter _foreignKeyFilter;
    private FormulaTypeFilter _formulaTypeFilter;
    private InclusionRateFilter _inclusionRateFilter;
    private RecipeCompositionValueFilter _compositionValueFilter;
    private RecipeConsolidatedCompositionValueFilter _consolidatedCompositionValueFilter;
    private RecipeUsedAsFilter _recipeUsedAsFilter;
    private RecipeToApproveByFilter _recipeToApproveByFilter;
    private RecipeCompositionUsageFilter _recipeCompositionUsageFilter;
    private FormulaAnalysisFilter _analysisFilter;
    private RecipeForecastValueFilter _forecastValueFilter;
    private SelectionFilter _selectionFilter;
    private FormulaParametersMultiLanguageTextFilter _parametersMultiLanguageTextFilter;
    private FormulaParametersNumericFilter _parametersNumericFilter;
    private FormulaParametersPriceFilter _parametersPriceFilter;
    private FormulaParametersTextFilter _parametersTextFilter;
    private FormulaParametersBooleanFilter _parametersBooleanFilter;
    private ParametersFieldListFilter _parametersFieldListFilter;
    private FormulaLibraryFieldListFilter _libraryFieldListFilter;

    /// <summary>
    /// Every filter property follows the same pattern: it is stored in the database and in JSON,
    /// and its setter throws NorrorelException (Internal) when any other filter is already set.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public UsedInRecipeFilterGroup FilterGroup
    {
        get => _filterGroup;
        set
        {
            // The check skips this property's own entry, so reassigning FilterGroup while it is
            // the filled one passes. For example, with StringFilter already set, assigning
            // FilterGroup finds StringFilter non-null and throws. Assigning null here also throws
            // in that case, so clearing a filter only works on the one that is filled.
            if (!ValidateFilterAssignment(nameof(FilterGroup)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // The field is written only after the check passes, so a throwing setter leaves the
            // previously stored filter unchanged.
            _filterGroup = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public StringFilter StringFilter
    {
        get => _stringFilter;
        set
        {
            // The string passed here must equal this property's name in
            // FiltersPropertiesWithNames. With any other string, this property's own entry would
            // stay in the list, and reassigning an already filled StringFilter would throw.
            if (!ValidateFilterAssignment(nameof(StringFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _stringFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public ForeignKeyFilter ForeignKeyFilter
    {
        get => _foreignKeyFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ForeignKeyFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // ForeignKeyFilter follows the same check. When it is the only filled filter, setting
            // it to null empties the switch and makes FilterToUse null again.
            _foreignKeyFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaTypeFilter FormulaTypeFilter
    {
        get => _formulaTypeFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(FormulaTypeFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _formulaTypeFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public InclusionRateFilter InclusionRateFilter
    {
        get => _inclusionRateFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(InclusionRateFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // A second, different filter cannot replace this one directly. The caller must first
            // set InclusionRateFilter to null, then assign the other property.
            _inclusionRateFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeCompositionValueFilter CompositionValueFilter
    {
        get => _compositionValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(CompositionValueFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // The property name CompositionValueFilter differs from its type name. The check and
            // the list work by property name, so the name passed to the validator is the
            // property's, not the type's.
            _compositionValueFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeConsolidatedCompositionValueFilter ConsolidatedCompositionValueFilter
    {
        get => _consolidatedCompositionValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ConsolidatedCompositionValueFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _consolidatedCompositionValueFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeUsedAsFilter RecipeUsedAsFilter
    {
        get => _recipeUsedAsFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(RecipeUsedAsFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _recipeUsedAsFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeToApproveByFilter RecipeToApproveByFilter
    {
        get => _recipeToApproveByFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(RecipeToApproveByFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // Like the other setters, this stores the reference it is given, so later changes to
            // the passed RecipeToApproveByFilter object are visible through this property.
            _recipeToApproveByFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeCompositionUsageFilter RecipeCompositionUsageFilter
    {
        get => _recipeCompositionUsageFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(RecipeCompositionUsageFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _recipeCompositionUsageFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaAnalysisFilter AnalysisFilter
    {
        get => _analysisFilter;
        set
        {
            // AnalysisFilter is listed under its property name in FiltersPropertiesWithNames, not
            // as FormulaAnalysisFilter, which keeps this validator call's self-exclusion working.
            if (!ValidateFilterAssignment(nameof(AnalysisFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _analysisFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeForecastValueFilter ForecastValueFilter
    {
        get => _forecastValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ForecastValueFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _forecastValueFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public SelectionFilter SelectionFilter
    {
        get => _selectionFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(SelectionFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // When JSON is read into this type, each property goes through its setter. JSON that
            // carries two non-null filters therefore throws when the second one is assigned.
            _selectionFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaParametersMultiLanguageTextFilter ParametersMultiLanguageTextFilter
    {
        get => _parametersMultiLanguageTextFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersMultiLanguageTextFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _parametersMultiLanguageTextFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaParametersNumericFilter ParametersNumericFilter
    {
        get => _parametersNumericFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersNumericFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // The check reads every other property through the delegates in
            // FiltersPropertiesWithNames. The cost of each assignment grows with the number of
            // filter kinds in that list.
            _parametersNumericFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaParametersPriceFilter ParametersPriceFilter
    {
        get => _parametersPriceFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersPriceFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _parametersPriceFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaParametersTextFilter ParametersTextFilter
    {
        get => _parametersTextFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersTextFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // ParametersTextFilter and ParametersMultiLanguageTextFilter are separate properties,
            // so a text filter of one kind excludes the other like any other pair.
            _parametersTextFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaParametersBooleanFilter ParametersBooleanFilter
    {
        get => _parametersBooleanFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersBooleanFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _parametersBooleanFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public ParametersFieldListFilter ParametersFieldListFilter
    {
        get => _parametersFieldListFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersFieldListFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // ParametersFieldListFilter and LibraryFieldListFilter are distinct entries in the
            // list and in FilterToUse, so each needs its own case in the IFilterClause constructor
            // as well.
            _parametersFieldListFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaLibraryFieldListFilter LibraryFieldListFilter
    {
        get => _libraryFieldListFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(LibraryFieldListFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // This is the last of the twenty filter properties. Adding another one means adding a
            // field, a property with this same check, a list entry, a FilterToUse term and a
            // constructor case.
            _libraryFieldListFilter = value;
        }
    }

    /// <summary>
    /// Leaves all filters null, so the instance selects nothing until one property is set.
    /// </summary>
    public UsedInRecipeFilterSwitch() { }

    /// <summary>
    /// On a fresh instance every other property is null, so this assignment always passes the
    /// check. A null group is accepted and leaves the instance empty.
    /// </summary>
    public UsedInRecipeFilterSwitch(UsedInRecipeFilterGroup filterGroup) : this()
    {
        FilterGroup = filterGroup;
    }

    /// <summary>
    /// A null clause returns early and leaves an empty switch. It does not throw.
    /// </summary>
    public UsedInRecipeFilterSwitch(IFilterClause filter) : this()
    {
        if (filter is null) { return; }

        // Type patterns are tested top to bottom, so an object matching more than one case is
        // stored under the first matching property. The group type has no case here.
        switch (filter)
        {
            case StringFilter stringFilter:
                // Each branch assigns exactly one property on a fresh instance, so the setter's
                // multiple-filter exception cannot be raised from this constructor.
                StringFilter = stringFilter;
                break;
            case ForeignKeyFilter foreignKeyFilter:
                ForeignKeyFilter = foreignKeyFilter;
                break;
            case FormulaTypeFilter formulaTypeFilter:
                FormulaTypeFilter = formulaTypeFilter;
                break;
            case InclusionRateFilter inclusionRateFilter:
                InclusionRateFilter = inclusionRateFilter;
                break;
            case FormulaAnalysisFilter analysisFilter:
                AnalysisFilter = analysisFilter;
                break;
            case RecipeCompositionValueFilter compositionValueFilter:
                CompositionValueFilter = compositionValueFilter;
                break;
            case RecipeCompositionUsageFilter compositionUsageFilter:
                RecipeCompositionUsageFilter = compositionUsageFilter;
                break;
            case RecipeConsolidatedCompositionValueFilter consolidatedCompositionValueFilter:
                ConsolidatedCompositionValueFilter = consolidatedCompositionValueFilter;
                break;
            case FormulaParametersMultiLanguageTextFilter parametersMultiLanguageTextFilter:
                ParametersMultiLanguageTextFilter = parametersMultiLanguageTextFilter;
                break;
            case FormulaParametersNumericFilter parametersNumericFilter:
                ParametersNumericFilter = parametersNumericFilter;
                break;
            case FormulaParametersPriceFilter parametersPriceFilter:
                ParametersPriceFilter = parametersPriceFilter;
                break;
            case FormulaParametersTextFilter parametersTextFilter:
                ParametersTextFilter = parametersTextFilter;
                break;
            case FormulaParametersBooleanFilter parametersBooleanFilter:
                ParametersBooleanFilter = parametersBooleanFilter;
                break;
            case ParametersFieldListFilter parametersFieldListFilter:
                ParametersFieldListFilter = parametersFieldListFilter;
                break;
            case RecipeForecastValueFilter forecastValueFilter:
                ForecastValueFilter = forecastValueFilter;
                break;
            case SelectionFilter selectionFilter:
                SelectionFilter = selectionFilter;
                break;
            case FormulaLibraryFieldListFilter libraryFieldListFilter:
                LibraryFieldListFilter = libraryFieldListFilter;
                break;
            case RecipeUsedAsFilter recipeUsedAsFilter:
                RecipeUsedAsFilter = recipeUsedAsFilter;
                break;
            case RecipeToApproveByFilter recipeToApproveByFilter:
                RecipeToApproveByFilter = recipeToApproveByFilter;
                break;
            default:
                // Any IFilterClause type not listed above is rejected, and the message names its
                // runtime type. A new filter kind without a case here fails at construction.
                throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, nameof(filter));
        }
    }

    /// <summary>
    /// Setters keep at most one property non-null, so the order of this chain does not change the
    /// result even though it differs from the list order. The trailing (object) null gives the
    /// right-associative ?? chain the common type object, which lets unrelated filter types be
    /// combined. Callers must type-test the result. JsonIgnore keeps this derived value out of
    /// serialized JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public object FilterToUse => FilterGroup ??
                               StringFilter ??
                               ForeignKeyFilter ??
                               FormulaTypeFilter ??
                               InclusionRateFilter ??
                               CompositionValueFilter ??
                               ConsolidatedCompositionValueFilter ??
                               AnalysisFilter ??
                               ParametersMultiLanguageTextFilter ??
                               ParametersNumericFilter ??
                               ParametersPriceFilter ??
                               ParametersTextFilter ??
                               ParametersBooleanFilter ??
                               ParametersFieldListFilter ??
                               ForecastValueFilter ??
                               SelectionFilter ??
                               LibraryFieldListFilter ??
                               RecipeCompositionUsageFilter ??
                               RecipeUsedAsFilter ??
                               RecipeToApproveByFilter ??
                               (object) null;

    /// <summary>
    /// Returns true when every filter other than the named one is null. With StringFilter set,
    /// calling it for ForeignKeyFilter leaves StringFilter in the list and returns false. Calling
    /// it for StringFilter removes that entry, the rest are null, and it returns true.
    /// </summary>
    private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
    {
        // A new list is built on each call, so removing an entry here never affects later checks.
        var propertiesNamesAndGetters = FiltersPropertiesWithNames();
        // If the name matches no entry, nothing is removed and every property, including the one
        // being set, must be null for the check to pass.
        propertiesNamesAndGetters.RemoveAll(property => property.Name == nameOfFilterToBeFilled);

        // All returns true on an empty sequence. Each getter is evaluated against this instance's
        // current values, before the new value is stored.
        return propertiesNamesAndGetters.All(filter => filter.GetValue(this) is null);
    }

    /// <summary>
    /// Pairs each filter property's name with a getter for it. The twenty entries must match the
    /// twenty properties exactly, because a property left out here is never checked, and another
    /// filter could then be set alongside it.
    /// </summary>
    private static List<(string Name, Func<UsedInRecipeFilterSwitch, object> GetValue)> FiltersPropertiesWithNames()
    {
        return new List<(string Name, Func<UsedInRecipeFilterSwitch, object> GetValue)>
            {
                (nameof(FilterGroup), (x) => x.FilterGroup),
                (nameof(StringFilter), (x) => x.StringFilter),
                (nameof(ForeignKeyFilter), (x) => x.ForeignKeyFilter),
                (nameof(FormulaTypeFilter), (x) => x.FormulaTypeFilter),
                (nameof(InclusionRateFilter), (x) => x.InclusionRateFilter),
                (nameof(CompositionValueFilter), (x) => x.CompositionValueFilter),
                (nameof(ConsolidatedCompositionValueFilter), (x) => x.ConsolidatedCompositionValueFilter),
                (nameof(AnalysisFilter), (x) => x.AnalysisFilter),
                (nameof(ForecastValueFilter), (x) => x.ForecastValueFilter),
                (nameof(SelectionFilter), (x) => x.SelectionFilter),
                (nameof(RecipeCompositionUsageFilter), (x) => x.RecipeCompositionUsageFilter),
                (nameof(ParametersMultiLanguageTextFilter), (x) => x.ParametersMultiLanguageTextFilter),
                (nameof(ParametersNumericFilter), (x) => x.ParametersNumericFilter),
                (nameof(ParametersPriceFilter), (x) => x.ParametersPriceFilter),
                (nameof(ParametersTextFilter), (x) => x.ParametersTextFilter),
                (nameof(ParametersBooleanFilter), (x) => x.ParametersBooleanFilter),
                (nameof(ParametersFieldListFilter), (x) => x.ParametersFieldListFilter),
                (nameof(LibraryFieldListFilter), (x) => x.LibraryFieldListFilter),
                (nameof(RecipeUsedAsFilter), (x) => x.RecipeUsedAsFilter),
                (nameof(RecipeToApproveByFilter), (x) => x.RecipeToApproveByFilter)
            };
    }
}

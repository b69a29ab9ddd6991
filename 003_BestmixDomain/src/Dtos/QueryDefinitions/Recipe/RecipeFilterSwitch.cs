/*
 * Holds a recipe query filter as a one-of choice between a nested filter group and a set of clause
 * types, each kept in its own nullable property. Every setter calls ValidateFilterAssignment,
 * which builds the name-and-getter table from FiltersPropertiesWithNames, drops the entry for the
 * property being set, and throws a NorrorelException unless all the remaining entries are null.
 * The IFilterClause constructor matches the clause's runtime type to one setter, and FilterToUse
 * reads back whichever single property is set. The check works by property name, so a new clause
 * filter needs a field, a guarded property, a constructor case, a FilterToUse term and a table
 * entry, all kept in step.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

/// <summary>
/// At most one filter property is non-null at any time. Every setter enforces this by checking all
/// the other properties before it stores the value, so the switch serializes as one property.
/// </summary>
public class RecipeFilterSwitch
{
    /// <summary>
    /// Thirty backing fields, one per filter property. Assigning them directly skips the
    /// exclusivity check, so inside the class they should only be written through the setters.
    /// </summary>
    private RecipeFilterGroup _filterGroup;
    private StringFilter _stringFilter;
    private ForeignKeyFilter _foreignKeyFilter;
    private FormulaTypeFilter _formulaTypeFilter;
    private InclusionRateFilter _inclusionRateFilter;
    private RecipeCompositionValueFilter _compositionValueFilter;
    private RecipeCompositionConstraintFilter _compositionConstraintFilter;
    private RecipeConsolidatedCompositionValueFilter _consolidatedCompositionValueFilter;
    private RecipeConsolidatedCompositionConstraintFilter _consolidatedCompositionConstraintFilter;
    private RecipeCompositionUsageFilter _recipeCompositionUsageFilter;
    private RecipeUsedAsFilter _recipeUsedAsFilter;
    private RecipeToApproveByFilter _recipeToApproveByFilter;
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
    private FormulaAllergenValueFilter _formulaAllergenValueFilter;
    private ClaimValueFilter _formulaClaimValueFilter;
    private IngredientDeclarationFilter _ingredientDeclarationFilter;
    private StatusFilter _statusFilter;
    private CustomerFilter _customerFilter;
    private VersionFilter _versionFilter;
    private WithValuesFilter _withValuesFilter;
    private QueryDefinitionFilter _queryDefinitionFilter;

    /// <summary>
    /// The nested group of filters. Unlike the clause properties, it is filled through the
    /// RecipeFilterGroup constructor and not through the IFilterClause type switch. Its getter,
    /// guarded setter and attributes are the pattern that every other filter property below
    /// repeats.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeFilterGroup FilterGroup
    {
        get => _filterGroup;
        set
        {
            // The name passed here must equal this property's entry in FiltersPropertiesWithNames.
            // With a mismatched name, RemoveAll drops nothing, the property's own current value
            // stays in the check, and reassigning it once it is set would throw.
            if (!ValidateFilterAssignment(nameof(FilterGroup)))
            {
                // This throws whenever any other filter is non-null, whatever value is being
                // assigned. For example, with StringFilter set, even FilterGroup = null throws. To
                // switch filters, first assign null to the active one and then set the new one.
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            // The value is stored only after the check passes, so a rejected assignment leaves the
            // switch exactly as it was.
            _filterGroup = value;
        }
    }

    /// <summary>
    /// The StringFilter case in the IFilterClause constructor fills this property. Assigning it
    /// again while it already holds a value passes, because its own entry is removed before the
    /// other entries are checked.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public StringFilter StringFilter
    {
        get => _stringFilter;
        set
        {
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

            _inclusionRateFilter = value;
        }
    }

    /// <summary>
    /// This property has a shorter name than its type, RecipeCompositionValueFilter. The setter's
    /// nameof and the table entry use the property name, so the check follows the property and not
    /// the type.
    /// </summary>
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

            _compositionValueFilter = value;
        }
    }

    /// <summary>
    /// Takes a RecipeCompositionConstraintFilter. Like the value filter above, it is keyed in the
    /// check by its property name.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public RecipeCompositionConstraintFilter CompositionConstraintFilter
    {
        get => _compositionConstraintFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(CompositionConstraintFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _compositionConstraintFilter = value;
        }
    }

    /// <summary>
    /// Takes a RecipeConsolidatedCompositionValueFilter. Its case in the type switch sits ahead of
    /// the constraint variant, and the first matching case wins.
    /// </summary>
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
    public RecipeConsolidatedCompositionConstraintFilter ConsolidatedCompositionConstraintFilter
    {
        get => _consolidatedCompositionConstraintFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ConsolidatedCompositionConstraintFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _consolidatedCompositionConstraintFilter = value;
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

            _recipeToApproveByFilter = value;
        }
    }

    /// <summary>
    /// Takes a FormulaAnalysisFilter. Newtonsoft writes and reads the property name AnalysisFilter
    /// as the JSON key, so renaming this property changes the stored form while the type name does
    /// not.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaAnalysisFilter AnalysisFilter
    {
        get => _analysisFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(AnalysisFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _analysisFilter = value;
        }
    }

    /// <summary>
    /// Takes a RecipeForecastValueFilter. It is keyed by the shorter property name, both in JSON
    /// and in the exclusivity table.
    /// </summary>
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

            _selectionFilter = value;
        }
    }

    /// <summary>
    /// The Parameters properties drop the Formula prefix of their types, so the constructor cases
    /// map FormulaParameters types onto these names. ParametersFieldListFilter is the exception:
    /// its property and type names match.
    /// </summary>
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

            _parametersFieldListFilter = value;
        }
    }

    /// <summary>
    /// Takes a FormulaLibraryFieldListFilter under a name without the Formula prefix.
    /// </summary>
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

            _libraryFieldListFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public FormulaAllergenValueFilter FormulaAllergenValueFilter
    {
        get => _formulaAllergenValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(FormulaAllergenValueFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _formulaAllergenValueFilter = value;
        }
    }

    /// <summary>
    /// Here the naming is reversed: the property carries the Formula prefix, while its type
    /// ClaimValueFilter does not. The ClaimValueFilter case in the constructor routes clauses here.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public ClaimValueFilter FormulaClaimValueFilter
    {
        get => _formulaClaimValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(FormulaClaimValueFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _formulaClaimValueFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public IngredientDeclarationFilter IngredientDeclarationFilter
    {
        get => _ingredientDeclarationFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientDeclarationFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _ingredientDeclarationFilter = value;
        }
    }

    /// <summary>
    /// The last group of clause filters, from StatusFilter to QueryDefinitionFilter, use the same
    /// name for property and type.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public StatusFilter StatusFilter
    {
        get => _statusFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(StatusFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _statusFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public CustomerFilter CustomerFilter
    {
        get => _customerFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(CustomerFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _customerFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public VersionFilter VersionFilter
    {
        get => _versionFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(VersionFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _versionFilter = value;
        }
    }

    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public WithValuesFilter WithValuesFilter
    {
        get => _withValuesFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(WithValuesFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _withValuesFilter = value;
        }
    }

    /// <summary>
    /// Last entry in the field list, the FilterToUse chain and the table. A new filter appended
    /// after it in each place keeps the lists aligned; only FilterToUse depends on the order.
    /// </summary>
    [DatabaseField]
    [Newtonsoft.Json.JsonProperty]
    public QueryDefinitionFilter QueryDefinitionFilter
    {
        get => _queryDefinitionFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(QueryDefinitionFilter)))
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    "You cannot assign multiple filters");
            }

            _queryDefinitionFilter = value;
        }
    }

    /// <summary>
    /// With every field null, this gives an empty switch, where FilterToUse returns null.
    /// Newtonsoft uses this public parameterless constructor and then fills the instance through
    /// the guarded setters, so a payload with two non-null filters throws at the second one.
    /// </summary>
    public RecipeFilterSwitch() { }

    /// <summary>
    /// Goes through the FilterGroup setter, which also runs the exclusivity check.
    /// </summary>
    public RecipeFilterSwitch(RecipeFilterGroup filterGroup) : this()
    {
        // On a fresh instance every other filter is null, so this assignment always passes the
        // check. A null filterGroup leaves an empty switch.
        FilterGroup = filterGroup;
    }

    /// <summary>
    /// A null filter gives an empty switch. Any type not listed below throws an ArgumentException.
    /// </summary>
    public RecipeFilterSwitch(IFilterClause filter) : this()
    {
        // A null clause returns before the type switch, so it gives an empty switch instead of
        // reaching the default case.
        if (filter is null) { return; }

        // Type patterns are tested from top to bottom and the first match wins. A listed type
        // deriving from another listed type must therefore come before its base case, or it lands
        // in the base's property.
        switch (filter)
        {
            // Each case runs one setter on a fresh instance, so the exclusivity check it triggers
            // finds only nulls and passes.
            case StringFilter item: StringFilter = item; break;
            case ForeignKeyFilter item: ForeignKeyFilter = item; break;
            case FormulaTypeFilter item: FormulaTypeFilter = item; break;
            case InclusionRateFilter item: InclusionRateFilter = item; break;
            case RecipeCompositionValueFilter item: CompositionValueFilter = item; break;
            case RecipeCompositionConstraintFilter item: CompositionConstraintFilter = item; break;
            case RecipeConsolidatedCompositionValueFilter item: ConsolidatedCompositionValueFilter = item; break;
            case RecipeConsolidatedCompositionConstraintFilter item: ConsolidatedCompositionConstraintFilter = item; break;
            case RecipeCompositionUsageFilter item: RecipeCompositionUsageFilter = item; break;
            case RecipeUsedAsFilter item: RecipeUsedAsFilter = item; break;
            case RecipeToApproveByFilter item: RecipeToApproveByFilter = item; break;
            case FormulaAnalysisFilter item: AnalysisFilter = item; break;
            case RecipeForecastValueFilter item: ForecastValueFilter = item; break;
            case SelectionFilter item: SelectionFilter = item; break;
            case FormulaParametersMultiLanguageTextFilter item: ParametersMultiLanguageTextFilter = item; break;
            case FormulaParametersNumericFilter item: ParametersNumericFilter = item; break;
            case FormulaParametersPriceFilter item: ParametersPriceFilter = item; break;
            case FormulaParametersTextFilter item: ParametersTextFilter = item; break;
            case FormulaParametersBooleanFilter item: ParametersBooleanFilter = item; break;
            case ParametersFieldListFilter item: ParametersFieldListFilter = item; break;
            case FormulaLibraryFieldListFilter item: LibraryFieldListFilter = item; break;
            case FormulaAllergenValueFilter item: FormulaAllergenValueFilter = item; break;
            // The one case where the target property name adds a prefix that the type lacks.
            case ClaimValueFilter item: FormulaClaimValueFilter = item; break;
            case IngredientDeclarationFilter item: IngredientDeclarationFilter = item; break;
            case StatusFilter item: StatusFilter = item; break;
            case CustomerFilter item: CustomerFilter = item; break;
            case VersionFilter item: VersionFilter = item; break;
            case WithValuesFilter item: WithValuesFilter = item; break;
            case QueryDefinitionFilter item: QueryDefinitionFilter = item; break;
            default:
                // For example, a clause of a type named OtherFilter throws with the message
                // "Unsupported filter type: OtherFilter" and the parameter name filter. No
                // property has been set by that point.
                throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, nameof(filter));
        }
    }

    /// <summary>
    /// Returns the one filter that is set, or null when none is.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public object FilterToUse => (object) FilterGroup ??
                               StringFilter ??
                               ForeignKeyFilter ??
                               FormulaTypeFilter ??
                               InclusionRateFilter ??
                               CompositionValueFilter ??
                               CompositionConstraintFilter ??
                               ConsolidatedCompositionValueFilter ??
                               ConsolidatedCompositionConstraintFilter ??
                               RecipeCompositionUsageFilter ??
                               RecipeUsedAsFilter ??
                               RecipeToApproveByFilter ??
                               AnalysisFilter ??
                               ForecastValueFilter ??
                               SelectionFilter ??
                               ParametersMultiLanguageTextFilter ??
                               ParametersNumericFilter ??
                               ParametersPriceFilter ??
                               ParametersTextFilter ??
                               ParametersBooleanFilter ??
                               ParametersFieldListFilter ??
                               LibraryFieldListFilter ??
                               FormulaAllergenValueFilter ??
                               FormulaClaimValueFilter ??
                               IngredientDeclarationFilter ??
                               StatusFilter ??
                               CustomerFilter ??
                               VersionFilter ??
                               WithValuesFilter ??
                               QueryDefinitionFilter ??
                               (object) null;

    /// <summary>
    /// True when every filter except the one being assigned is null, so the active filter can be
    /// replaced or cleared.
    /// </summary>
    private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
    {
        // FiltersPropertiesWithNames returns a new list on every call, so RemoveAll below never
        // changes a shared table. Each assignment builds thirty tuples and reads up to twenty-nine
        // getters.
        var propertiesNamesAndGetters = FiltersPropertiesWithNames();
        // Removing the entry for the target is what lets the active filter be replaced or cleared.
        // With StringFilter set, assigning StringFilter again leaves twenty-nine entries, all of
        // them null, so the check passes.
        propertiesNamesAndGetters.RemoveAll(property => property.Name == nameOfFilterToBeFilled);
        // The getters read the backing fields before this assignment's store, so the check sees
        // the old state. All stops at the first non-null value, and it returns true for a sequence
        // with no elements.
        return propertiesNamesAndGetters.All(filter => filter.GetValue(this) is null);
    }

    /// <summary>
    /// Every filter property must be listed here, or it will not take part in the exclusivity check.
    /// </summary>
    private static List<(string Name, Func<RecipeFilterSwitch, object> GetValue)> FiltersPropertiesWithNames()
    {
        // Names come from nameof, so renaming a property keeps its entry in step, but a new
        // property must be added here by hand. Only the name and the getter matter to the check;
        // the order of entries does not.
        return new List<(string Name, Func<RecipeFilterSwitch, object> GetValue)>
            {
                (nameof(FilterGroup), (x) => x.FilterGroup),
                (nameof(StringFilter), (x) => x.StringFilter),
                (nameof(ForeignKeyFilter), (x) => x.ForeignKeyFilter),
                (nameof(FormulaTypeFilter), (x) => x.FormulaTypeFilter),
                (nameof(InclusionRateFilter), (x) => x.InclusionRateFilter),
                (nameof(CompositionValueFilter), (x) => x.CompositionValueFilter),
                (nameof(CompositionConstraintFilter), (x) => x.CompositionConstraintFilter),
                (nameof(ConsolidatedCompositionValueFilter), (x) => x.ConsolidatedCompositionValueFilter),
                (nameof(ConsolidatedCompositionConstraintFilter), (x) => x.ConsolidatedCompositionConstraintFilter),
                (nameof(RecipeCompositionUsageFilter), (x) => x.RecipeCompositionUsageFilter),
                (nameof(RecipeUsedAsFilter), (x) => x.RecipeUsedAsFilter),
                (nameof(RecipeToApproveByFilter), (x) => x.RecipeToApproveByFilter),
                (nameof(AnalysisFilter), (x) => x.AnalysisFilter),
                (nameof(ForecastValueFilter), (x) => x.ForecastValueFilter),
                (nameof(SelectionFilter), (x) => x.SelectionFilter),
                (nameof(ParametersMultiLanguageTextFilter), (x) => x.ParametersMultiLanguageTextFilter),
                (nameof(ParametersNumericFilter), (x) => x.ParametersNumericFilter),
                (nameof(ParametersPriceFilter), (x) => x.ParametersPriceFilter),
                (nameof(ParametersTextFilter), (x) => x.ParametersTextFilter),
                (nameof(ParametersBooleanFilter), (x) => x.ParametersBooleanFilter),
                (nameof(ParametersFieldListFilter), (x) => x.ParametersFieldListFilter),
                (nameof(LibraryFieldListFilter), (x) => x.LibraryFieldListFilter),
                (nameof(FormulaAllergenValueFilter), (x) => x.FormulaAllergenValueFilter),
                (nameof(FormulaClaimValueFilter), (x) => x.FormulaClaimValueFilter),
                (nameof(IngredientDeclarationFilter), (x) => x.IngredientDeclarationFilter),
                (nameof(StatusFilter), (x) => x.StatusFilter),
                (nameof(CustomerFilter), (x) => x.CustomerFilter),
                (nameof(VersionFilter), (x) => x.VersionFilter),
                (nameof(WithValuesFilter), (x) => x.WithValuesFilter),
                (nameof(QueryDefinitionFilter), (x) => x.QueryDefinitionFilter)
            };
    }
}

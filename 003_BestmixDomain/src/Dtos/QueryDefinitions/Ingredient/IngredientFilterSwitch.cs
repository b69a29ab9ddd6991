/*
 * Wraps one of several ingredient filter kinds, or none, in a single object that is persisted and
 * serialized as a set of nullable properties. Every property setter calls
 * ValidateFilterAssignment, which builds a name-and-accessor table from FiltersPropertiesWithNames
 * and rejects the assignment with a NorrorelException if any other property is non-null. The
 * constructors either leave the switch empty, set the group, or route an IFilterClause to the
 * property matching its runtime type. FilterToUse then reads back whichever property is set.
 * Adding a filter kind means updating the property list, that table, FilterToUse and, where
 * needed, the constructor switch.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

public class IngredientFilterSwitch
{
    /// <summary>
    /// Each filter property follows the same pattern: the getter returns the backing field and the
    /// setter validates first, so a rejected value never reaches the field. A JSON payload, or any
    /// other caller, that sets two of these properties fails on the second one, whichever order is
    /// used.
    /// </summary>
    [DatabaseField]
    [JsonProperty]
    public IngredientFilterGroup FilterGroup
    {
        get => _filterGroup;
        set
        {
            // The check also runs for null values: with StringFilter set, assigning null here
            // still throws. To change kind, first clear the property that is set, then assign the
            // new one. Reassigning FilterGroup itself passes because its own entry is excluded
            // from the check.
            if (!ValidateFilterAssignment(nameof(FilterGroup)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _filterGroup = value;
        } 
    }
    /// <summary>
    /// Backing field, written only after validation succeeds.
    /// </summary>
    private IngredientFilterGroup _filterGroup;

    [DatabaseField]
    [JsonProperty]
    public StringFilter StringFilter
    {
        get => _stringFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(StringFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _stringFilter = value;
        }
    }
    private StringFilter _stringFilter;

    [DatabaseField]
    [JsonProperty]
    public ForeignKeyFilter ForeignKeyFilter
    {
        get => _foreignKeyFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ForeignKeyFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _foreignKeyFilter = value;
        }
    }
    private ForeignKeyFilter _foreignKeyFilter;

    [DatabaseField]
    [JsonProperty]
    public IngredientAnalysisFilter AnalysisFilter
    {
        get => _analysisFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(AnalysisFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _analysisFilter = value;
        }
    }
    private IngredientAnalysisFilter _analysisFilter;

    [DatabaseField]
    [JsonProperty]
    public IngredientFormulaFilter IngredientFormulaFilter
    {
        get => _ingredientFormulaFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientFormulaFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _ingredientFormulaFilter = value;
        }
    }
    private IngredientFormulaFilter _ingredientFormulaFilter;

    [DatabaseField]
    [JsonProperty]
    public IngredientAvailabilityFilter IngredientAvailabilityFilter
    {
        get => _ingredientAvailabilityFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientAvailabilityFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _ingredientAvailabilityFilter = value;
        }
    }
    private IngredientAvailabilityFilter _ingredientAvailabilityFilter;

    [DatabaseField]
    [JsonProperty]
    public ParametersFieldListFilter ParametersFieldListFilter
    {
        get => _parametersFieldListFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(ParametersFieldListFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _parametersFieldListFilter = value;
        }
    }
        
    private ParametersFieldListFilter _parametersFieldListFilter;

    [DatabaseField]
    [JsonProperty]
    public StatusFilter StatusFilter
    {
        get => _statusFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(StatusFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _statusFilter = value;
        }
    }
    private StatusFilter _statusFilter;

    [DatabaseField]
    [JsonProperty]
    public CustomerFilter CustomerFilter
    {
        get => _customerFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(CustomerFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _customerFilter = value;
        }
    }
    private CustomerFilter _customerFilter;
        
    [DatabaseField]
    [JsonProperty]
    public WithValuesFilter WithValuesFilter
    {
        get => _withValuesFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(WithValuesFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _withValuesFilter = value;
        }
    }
    private WithValuesFilter _withValuesFilter;
    
    [DatabaseField]
    [JsonProperty]
    public IngredientDeclarationFilter IngredientDeclarationFilter
    {
        get => _ingredientDeclarationFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientDeclarationFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _ingredientDeclarationFilter = value;
        }
    }
    private IngredientDeclarationFilter _ingredientDeclarationFilter;

    [DatabaseField]
    [JsonProperty]
    public IngredientDeclarationOriginOrAllergenFilter IngredientDeclarationOriginOrAllergenFilter
    {
        get => _ingredientDeclarationOriginOrAllergenFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientDeclarationOriginOrAllergenFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _ingredientDeclarationOriginOrAllergenFilter = value;
        }
    }
    private IngredientDeclarationOriginOrAllergenFilter _ingredientDeclarationOriginOrAllergenFilter;
        
    [DatabaseField]
    [JsonProperty]
    public IngredientAllergenValueFilter IngredientAllergenValueFilter
    {
        get => _ingredientAllergenValueFilter;
        set
        {
            if (!ValidateFilterAssignment(nameof(IngredientAllergenValueFilter)))
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
            }
            _ingredientAllergenValueFilter = value;
        }
    }
    private IngredientAllergenValueFilter _ingredientAllergenValueFilter;

    /// <summary>
    /// Leaves every filter null, so FilterToUse returns null.
    /// </summary>
    public IngredientFilterSwitch()
    {
    }

    /// <summary>
    /// Goes through the FilterGroup setter; on a fresh instance all other properties are null, so
    /// the check passes even when filterGroup is null.
    /// </summary>
    public IngredientFilterSwitch(IngredientFilterGroup filterGroup) : this()
    {
        FilterGroup = filterGroup;
    }

    /// <summary>
    /// Routes a clause to the property that matches its runtime type, which runs that property's
    /// validating setter.
    /// </summary>
    public IngredientFilterSwitch(IFilterClause filter) : this()
    {
        // A null clause yields an empty switch rather than an exception.
        if (filter == null)
        {
            return;
        }

        // Type patterns are tested top to bottom, so a clause matching several cases goes to the
        // first of them. ParametersFieldListFilter has no case here; it can be set only through
        // its property.
        switch (filter)
        {
            case StringFilter stringFilter:
                StringFilter = stringFilter;
                break;
            case ForeignKeyFilter foreignKeyFilter:
                ForeignKeyFilter = foreignKeyFilter;
                break;
            case IngredientAnalysisFilter analysisFilter:
                AnalysisFilter = analysisFilter;
                break;
            case IngredientFormulaFilter ingredientFormulaFilter:
                IngredientFormulaFilter = ingredientFormulaFilter;
                break;
            case IngredientAvailabilityFilter ingredientAvailabilityFilter:
                IngredientAvailabilityFilter = ingredientAvailabilityFilter;
                break;
            case StatusFilter statusFilter:
                StatusFilter = statusFilter;
                break;
            case CustomerFilter customerFilter:
                CustomerFilter = customerFilter;
                break;
            case IngredientDeclarationFilter ingredientDeclarationFilter:
                IngredientDeclarationFilter = ingredientDeclarationFilter;
                break;
            case IngredientDeclarationOriginOrAllergenFilter ingredientDeclarationOriginOrAllergenFilter:
                IngredientDeclarationOriginOrAllergenFilter = ingredientDeclarationOriginOrAllergenFilter;
                break;
            case IngredientAllergenValueFilter ingredientAllergenValueFilter:
                IngredientAllergenValueFilter = ingredientAllergenValueFilter;
                break;
            case WithValuesFilter withValuesFilter:
                WithValuesFilter = withValuesFilter;
                break;
            // Any other runtime type throws ArgumentException, with a message that ends in the
            // class name of the clause.
            default:
                throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, nameof(filter));
        }
    }

    /// <summary>
    /// Returns the one property that is set, or null when none is. Because ?? is right-associative,
    /// the chain groups from the end. The (object?) cast on WithValuesFilter makes the innermost
    /// result object, and every outer operand then converts to object, which lets unrelated filter
    /// types share one expression. JsonIgnore keeps this derived value out of JSON, since the
    /// chosen property is already written on its own.
    /// </summary>
    [JsonIgnore]
    public object FilterToUse =>
        FilterGroup ??
        StringFilter ??
        (object?)ForeignKeyFilter ??
        AnalysisFilter ??
        IngredientFormulaFilter ??
        IngredientAvailabilityFilter ??
        ParametersFieldListFilter ??
        StatusFilter ??
        CustomerFilter ??
        IngredientDeclarationFilter ??
        IngredientDeclarationOriginOrAllergenFilter ??
        IngredientAllergenValueFilter ??
        (object?)WithValuesFilter;

    /// <summary>
    /// Validates that all filters except for the filter with the name supplied as parameter nameOfFilterToBeFilled,
    /// are null. This basically ensures, that it is not possible to assign more than one filter setting to this
    /// switch.
    /// </summary>
    /// <param name="nameOfFilterToBeFilled"> The name of the filter that is currently assigned. </param>
    private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
    {
        // Builds a new table on each call; the order of its entries does not affect the result.
        var filtersPropertiesToValidate = FiltersPropertiesWithNames();
        // Drops the entry for the property being assigned, so that property's current value never
        // blocks its own reassignment. Both sides use nameof, so the names match exactly.
        filtersPropertiesToValidate.RemoveAll(property => property.PropertyName == nameOfFilterToBeFilled);
        // True only when every remaining accessor returns null. Example: with StringFilter set,
        // assigning AnalysisFilter leaves the StringFilter entry in the list; it is non-null, All
        // returns false, and the setter throws.
        return filtersPropertiesToValidate.All(filter => filter.PropertyReference(this) == null);
    }
        
    /// <summary>
    /// Pairs each filter property's name with a delegate that reads that property from an instance;
    /// ValidateFilterAssignment is its only caller.
    /// </summary>
    private static List<(string PropertyName, Func<IngredientFilterSwitch, object> PropertyReference)>
        FiltersPropertiesWithNames()
    {
        // Must equal the number of filter properties and of entries written below. A new property
        // needs its own entry and a higher count; otherwise the other setters never check it.
        var count = 13;
        List<(string PropertyName, Func<IngredientFilterSwitch, object> PropertyReference)> fieldsPropertiesWithNames = new (count);
        // SetCount makes Count 13 without adding items, so every slot starts as a default tuple
        // with a null delegate. Any slot left unwritten would make All in ValidateFilterAssignment
        // throw NullReferenceException.
        CollectionsMarshal.SetCount(fieldsPropertiesWithNames, count);
        // The span views the list's backing array directly and stays valid only while the list is
        // not resized. Every index written below must be less than count, or the span throws
        // IndexOutOfRangeException.
        var asSpan = CollectionsMarshal.AsSpan(fieldsPropertiesWithNames);
        asSpan[0] = (nameof(FilterGroup), x => x.FilterGroup);
        asSpan[1] = (nameof(StringFilter), x => x.StringFilter);
        asSpan[2] = (nameof(ForeignKeyFilter), x => x.ForeignKeyFilter);
        asSpan[3] = (nameof(AnalysisFilter), x => x.AnalysisFilter);
        asSpan[4] = (nameof(IngredientFormulaFilter), x => x.IngredientFormulaFilter);
        asSpan[5] = (nameof(IngredientAvailabilityFilter), x => x.IngredientAvailabilityFilter);
        asSpan[6] = (nameof(ParametersFieldListFilter), x => x.ParametersFieldListFilter);
        asSpan[7] = (nameof(StatusFilter), x => x.StatusFilter);
        asSpan[8] = (nameof(CustomerFilter), x => x.CustomerFilter);
        asSpan[9] = (nameof(IngredientDeclarationFilter), x => x.IngredientDeclarationFilter);
        asSpan[10] = (nameof(IngredientDeclarationOriginOrAllergenFilter), x => x.IngredientDeclarationOriginOrAllergenFilter);
        asSpan[11] = (nameof(IngredientAllergenValueFilter), x => x.IngredientAllergenValueFilter);
        asSpan[12] = (nameof(WithValuesFilter), x => x.WithValuesFilter);
        return fieldsPropertiesWithNames;
    }
}

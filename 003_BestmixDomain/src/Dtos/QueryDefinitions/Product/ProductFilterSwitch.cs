using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product
{
    /// <summary>
    /// Holds exactly one search filter for a product query, either a filter group or one individual
    /// filter. Every setter refuses the value while a different filter is set, so to switch
    /// filters, set the current one back to null before assigning another.
    /// </summary>
    public class ProductFilterSwitch
    {
        /// <summary>
        /// Backing fields are written only through the property setters, so the check for a single
        /// filter always runs; assigning a field directly would bypass it.
        /// </summary>
        private ProductFilterGroup _filterGroup;

        /// <summary>
        /// Should only be used to apply filters individually (E.g. ColumnFilters of a datagrid,
        /// where we have specific syntax that we need to support for people to be able to filter)
        /// </summary>
        private StringFilter _stringFilter;

        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ForeignKeyFilter _foreignKeyFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaTypeFilter _formulaTypeFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaAnalysisFilter _analysisFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private InclusionRateFilter _inclusionRateFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ProductCompositionValueFilter _compositionValueFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ProductConsolidatedCompositionValueFilter _consolidatedCompositionValueFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ProductConsolidatedCompositionConstraintFilter _consolidatedCompositionConstraintFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private VersionFilter _versionFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private CreatedByFilter _createdByFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private TagFilter _tagFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private CreatedBeforeFilter _createdBeforeFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private CreatedAfterFilter _createdAfterFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ValidOnFilter _validOnFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ValidNowFilter _validNowFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ClaimValueFilter _formulaClaimValueFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaAllergenValueFilter _formulaAllergenValueFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaParametersMultiLanguageTextFilter _parametersMultiLanguageTextFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaParametersNumericFilter _parametersNumericFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaParametersPriceFilter _parametersPriceFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaParametersTextFilter _parametersTextFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaParametersBooleanFilter _parametersBooleanFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private ParametersFieldListFilter _parametersFieldListFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaLibraryFieldListFilter _libraryFieldListFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private FormulaGhsLibraryFilter _ghsLibraryFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private StatusFilter _statusFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private CustomerFilter _customerFilter;
        /// <summary>
        /// Should only be used to apply filters individually
        /// </summary>
        private WithValuesFilter _withValuesFilter;

        /// <summary>
        /// Filter to apply to the query.
        /// If it is assigned to the query, it overwrites all other filters.
        /// FilterGroup is used to apply filters dynamically
        /// (for example on a search screen with different filters)
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public ProductFilterGroup FilterGroup
        {
            get { return _filterGroup; }
            set
            {
                // Every setter throws before storing the value, so a refused assignment leaves the
                // earlier filter in place. During JSON deserialization a payload carrying two
                // non-null filters fails on the second property that is read.
                if (!ValidateFilterAssignment(nameof(FilterGroup)))
                {
                    // The same code and message are thrown from every setter, so the exception
                    // does not tell which filter was being assigned.
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                // A group set here takes precedence in FilterToUse, but the setter already keeps
                // any individual filter from being set at the same time.
                _filterGroup = value;
            }
        }

        /// <summary>
        /// Each individual filter follows the same pattern as FilterGroup: it is stored and
        /// serialized, and its setter refuses the value when any other filter is already set.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public StringFilter StringFilter
        {
            get { return _stringFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(StringFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _stringFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ForeignKeyFilter ForeignKeyFilter
        {
            get { return _foreignKeyFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ForeignKeyFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _foreignKeyFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaTypeFilter FormulaTypeFilter
        {
            get { return _formulaTypeFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(FormulaTypeFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _formulaTypeFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaAnalysisFilter AnalysisFilter
        {
            get { return _analysisFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(AnalysisFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _analysisFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public InclusionRateFilter InclusionRateFilter
        {
            get { return _inclusionRateFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(InclusionRateFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _inclusionRateFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ProductCompositionValueFilter CompositionValueFilter
        {
            get { return _compositionValueFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(CompositionValueFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _compositionValueFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ProductConsolidatedCompositionValueFilter ConsolidatedCompositionValueFilter
        {
            get { return _consolidatedCompositionValueFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ConsolidatedCompositionValueFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _consolidatedCompositionValueFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ProductConsolidatedCompositionConstraintFilter ConsolidatedCompositionConstraintFilter
        {
            get { return _consolidatedCompositionConstraintFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ConsolidatedCompositionConstraintFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _consolidatedCompositionConstraintFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public VersionFilter VersionFilter
        {
            get { return _versionFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(VersionFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _versionFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public CreatedByFilter CreatedByFilter
        {
            get { return _createdByFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(CreatedByFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _createdByFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public TagFilter TagFilter
        {
            get { return _tagFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(TagFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _tagFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public CreatedBeforeFilter CreatedBeforeFilter
        {
            get { return _createdBeforeFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(CreatedBeforeFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _createdBeforeFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public CreatedAfterFilter CreatedAfterFilter
        {
            get { return _createdAfterFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(CreatedAfterFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _createdAfterFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ValidOnFilter ValidOnFilter
        {
            get { return _validOnFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ValidOnFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _validOnFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ValidNowFilter ValidNowFilter
        {
            get { return _validNowFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ValidNowFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _validNowFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ClaimValueFilter FormulaClaimValueFilter
        {
            get { return _formulaClaimValueFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(FormulaClaimValueFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _formulaClaimValueFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaAllergenValueFilter FormulaAllergenValueFilter
        {
            get { return _formulaAllergenValueFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(FormulaAllergenValueFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _formulaAllergenValueFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersMultiLanguageTextFilter ParametersMultiLanguageTextFilter
        {
            get { return _parametersMultiLanguageTextFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersMultiLanguageTextFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersMultiLanguageTextFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersNumericFilter ParametersNumericFilter
        {
            get { return _parametersNumericFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersNumericFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersNumericFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersPriceFilter ParametersPriceFilter
        {
            get { return _parametersPriceFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersPriceFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersPriceFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersTextFilter ParametersTextFilter
        {
            get { return _parametersTextFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersTextFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersTextFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersBooleanFilter ParametersBooleanFilter
        {
            get { return _parametersBooleanFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersBooleanFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersBooleanFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public ParametersFieldListFilter ParametersFieldListFilter
        {
            get { return _parametersFieldListFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(ParametersFieldListFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _parametersFieldListFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaLibraryFieldListFilter LibraryFieldListFilter
        {
            get { return _libraryFieldListFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(LibraryFieldListFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _libraryFieldListFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public FormulaGhsLibraryFilter GhsLibraryFilter
        {
            get { return _ghsLibraryFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(GhsLibraryFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _ghsLibraryFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public StatusFilter StatusFilter
        {
            get { return _statusFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(StatusFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _statusFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public CustomerFilter CustomerFilter
        {
            get { return _customerFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(CustomerFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _customerFilter = value;
            }
        }
        [DatabaseField]
        [JsonProperty]
        public WithValuesFilter WithValuesFilter
        {
            get { return _withValuesFilter; }
            set
            {
                if (!ValidateFilterAssignment(nameof(WithValuesFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }

                _withValuesFilter = value;
            }
        }

        /// <summary>
        /// Keeps a parameterless constructor for JSON deserialization and for the other
        /// constructors to chain to.
        /// </summary>
        public ProductFilterSwitch()
        {
        }

        /// <summary>
        /// FilterGroup is assigned through its setter; on a fresh instance no other filter is set,
        /// so the check passes, and a null group leaves the instance empty.
        /// </summary>
        public ProductFilterSwitch(ProductFilterGroup filterGroup)
            : this()
        {
            FilterGroup = filterGroup;
        }

        /// <summary>
        /// This is so that we can apply filters individually and also via FilterGroup
        /// When we apply filters individually, we have to instantiate the filter
        /// with the respective filter and assign it to the appropriate property.
        ///
        /// This is why we need this constructor.
        /// </summary>
        /// <param name="filter"></param>
        public ProductFilterSwitch(IFilterClause filter)
            : this()
        {
            // A null filter produces an instance with no filter set, and FilterToUse then returns
            // null, instead of an exception being thrown.
            if (filter == null)
            {
                return;
            }

            // Each is check must come before any check for a type that derives from it, because
            // the first matching branch wins. A base type tested earlier would capture the derived
            // instance and assign it to the wrong property.
            if (filter is StringFilter stringFilter)
            {
                // Assigning through the property instead of the field runs the exclusivity check.
                // It cannot fail here because the new instance has no filter yet.
                StringFilter = stringFilter;
            }
            else if (filter is ForeignKeyFilter productionPlantFilter)
            {
                // The variable name differs from the property, but any ForeignKeyFilter goes to
                // ForeignKeyFilter.
                ForeignKeyFilter = productionPlantFilter;
            }
            else if (filter is FormulaTypeFilter formulaTypeFilter)
            {
                FormulaTypeFilter = formulaTypeFilter;
            }
            else if (filter is ProductCompositionValueFilter productCompositionValueFilter)
            {
                CompositionValueFilter = productCompositionValueFilter;
            }
            else if (filter is FormulaParametersMultiLanguageTextFilter formulaParametersMultiLanguageTextFilter)
            {
                ParametersMultiLanguageTextFilter = formulaParametersMultiLanguageTextFilter;
            }
            else if (filter is FormulaParametersNumericFilter formulaParametersNumericFilter)
            {
                ParametersNumericFilter = formulaParametersNumericFilter;
            }
            else if (filter is FormulaParametersPriceFilter formulaParametersPriceFilter)
            {
                ParametersPriceFilter = formulaParametersPriceFilter;
            }
            else if (filter is FormulaParametersTextFilter formulaParametersTextFilter)
            {
                ParametersTextFilter = formulaParametersTextFilter;
            }
            else if (filter is FormulaParametersBooleanFilter formulaParametersBooleanFilter)
            {
                ParametersBooleanFilter = formulaParametersBooleanFilter;
            }
            else if (filter is ParametersFieldListFilter parametersFieldListFilter)
            {
                ParametersFieldListFilter = parametersFieldListFilter;
            }
            else if (filter is InclusionRateFilter inclusionRateFilter)
            {
                InclusionRateFilter = inclusionRateFilter;
            }
            else if (filter is FormulaAnalysisFilter formulaAnalysisFilter)
            {
                AnalysisFilter = formulaAnalysisFilter;
            }
            else if (filter is FormulaLibraryFieldListFilter formulaLibraryFieldListFilter)
            {
                LibraryFieldListFilter = formulaLibraryFieldListFilter;
            }
            else if (filter is ProductConsolidatedCompositionValueFilter productConsolidatedCompositionValueFilter)
            {
                ConsolidatedCompositionValueFilter = productConsolidatedCompositionValueFilter;
            }
            else if (filter is ProductConsolidatedCompositionConstraintFilter productConsolidatedCompositionConstraintFilter)
            {
                ConsolidatedCompositionConstraintFilter = productConsolidatedCompositionConstraintFilter;
            }
            else if (filter is FormulaGhsLibraryFilter formulaGhsLibraryFilter)
            {
                GhsLibraryFilter = formulaGhsLibraryFilter;
            }
            else if (filter is VersionFilter versionFilter)
            {
                VersionFilter = versionFilter;
            }
            else if (filter is CreatedByFilter createdByFilter)
            {
                CreatedByFilter = createdByFilter;
            }
            else if (filter is TagFilter tagFilter)
            {
                TagFilter = tagFilter;
            }
            else if (filter is CreatedBeforeFilter createdBeforeFilter)
            {
                CreatedBeforeFilter = createdBeforeFilter;
            }
            else if (filter is CreatedAfterFilter createdAfterFilter)
            {
                CreatedAfterFilter = createdAfterFilter;
            }
            else if (filter is StatusFilter statusFilter)
            {
                StatusFilter = statusFilter;
            }
            else if (filter is CustomerFilter customerFilter)
            {
                CustomerFilter = customerFilter;
            }
            else if (filter is ValidOnFilter validOnFilter)
            {
                ValidOnFilter = validOnFilter;
            }
            else if (filter is ValidNowFilter validNowFilter)
            {
                ValidNowFilter = validNowFilter;
            }
            else if (filter is ClaimValueFilter formulaClaimValueFilter)
            {
                // A ClaimValueFilter is stored in the property named FormulaClaimValueFilter, so
                // the property name and the type name differ.
                FormulaClaimValueFilter = formulaClaimValueFilter;
            }
            else if (filter is FormulaAllergenValueFilter formulaAllergenValueFilter)
            {
                FormulaAllergenValueFilter = formulaAllergenValueFilter;
            }
            else if (filter is WithValuesFilter withValuesFilter)
            {
                WithValuesFilter = withValuesFilter;
            }
            else
            {
                // This branch is reached only when the filter is non-null, so GetType cannot fail
                // here.
                throw new ArgumentException($"Unsupported filter type: {filter.GetType().Name}", nameof(filter));
            }
        }

        /// <summary>
        /// Returns the appropriate filter instance of this group to be used by the query
        /// If FilterGroup is initialized, use that, otherwise look for individual filters
        /// </summary>
        [JsonIgnore]
        public object FilterToUse
        {
            get
            {
                // Because assignment refuses a second filter, at most one of these checks can find
                // a value, so the order of the checks does not change the result. The order only
                // matters if the exclusivity check in the setters is bypassed or changed.
                if (FilterGroup != null)
                {
                    return FilterGroup;
                }

                // Individual filters are tested only after FilterGroup; with the exclusivity rule
                // this cannot hide a set filter, since only one can be non-null.
                if (StringFilter != null)
                {
                    return StringFilter;
                }

                if (ForeignKeyFilter != null)
                {
                    return ForeignKeyFilter;
                }

                if (FormulaTypeFilter != null)
                {
                    return FormulaTypeFilter;
                }

                if (InclusionRateFilter != null)
                {
                    return InclusionRateFilter;
                }

                if (AnalysisFilter != null)
                {
                    return AnalysisFilter;
                }

                if (CompositionValueFilter != null)
                {
                    return CompositionValueFilter;
                }

                if (ConsolidatedCompositionValueFilter != null)
                {
                    return ConsolidatedCompositionValueFilter;
                }

                if (ConsolidatedCompositionConstraintFilter != null)
                {
                    return ConsolidatedCompositionConstraintFilter;
                }

                if (ParametersMultiLanguageTextFilter != null)
                {
                    return ParametersMultiLanguageTextFilter;
                }

                if (ParametersNumericFilter != null)
                {
                    return ParametersNumericFilter;
                }

                if (ParametersPriceFilter != null)
                {
                    return ParametersPriceFilter;
                }

                if (ParametersTextFilter != null)
                {
                    return ParametersTextFilter;
                }

                if (ParametersBooleanFilter != null)
                {
                    return ParametersBooleanFilter;
                }

                if (ParametersFieldListFilter != null)
                {
                    return ParametersFieldListFilter;
                }

                if (LibraryFieldListFilter != null)
                {
                    return LibraryFieldListFilter;
                }

                if (GhsLibraryFilter != null)
                {
                    return GhsLibraryFilter;
                }

                if (VersionFilter != null)
                {
                    return VersionFilter;
                }

                if (CreatedByFilter != null)
                {
                    return CreatedByFilter;
                }

                if (TagFilter != null)
                {
                    return TagFilter;
                }

                if (CreatedBeforeFilter != null)
                {
                    return CreatedBeforeFilter;
                }

                if (CreatedAfterFilter != null)
                {
                    return CreatedAfterFilter;
                }

                if (StatusFilter != null)
                {
                    return StatusFilter;
                }

                if (CustomerFilter != null)
                {
                    return CustomerFilter;
                }

                if (ValidOnFilter != null)
                {
                    return ValidOnFilter;
                }

                if (ValidNowFilter != null)
                {
                    return ValidNowFilter;
                }

                if (FormulaClaimValueFilter != null)
                {
                    return FormulaClaimValueFilter;
                }

                if (FormulaAllergenValueFilter != null)
                {
                    return FormulaAllergenValueFilter;
                }

                if (WithValuesFilter != null)
                {
                    return WithValuesFilter;
                }

                // Null means no filter is set, either because the instance was built with the
                // parameterless constructor or because a null filter was passed in.
                return null;
            }
        }

        /// <summary>
        /// Returns true when no filter other than the named one holds a value. With 29 filters,
        /// setting one filter checks the remaining 28 getters.
        /// </summary>
        private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
        {
            // The list is rebuilt on each call, so RemoveAll here never changes a shared list.
            var propertiesToBeCheckedAgainst = FiltersPropertiesWithNames();
            // The property being set is removed by name, so each name here must match the nameof
            // used in its setter exactly; a mismatch would make the setter compare against itself
            // and refuse every second assignment to that filter.
            propertiesToBeCheckedAgainst.RemoveAll(property => property.Item1 == nameOfFilterToBeFilled);
            // A filter may be assigned only while every other filter is null; the one being set is
            // excluded, so the same filter can be reassigned any number of times. Setting any
            // filter back to null also passes as long as the others are null.
            return propertiesToBeCheckedAgainst.All(filter => filter.Item2.Invoke(this) == null);
        }

        /// <summary>
        /// Every filter property must appear in this list with its exact name. A property left out
        /// is not checked against the others, so it could be set alongside another filter without
        /// an exception being thrown.
        /// </summary>
        private static List<(string, Func<ProductFilterSwitch, object>)> FiltersPropertiesWithNames()
        {
            // The order of this list has no effect on the result, because the check requires all
            // other filters to be null regardless of position.
            return new List<(string, Func<ProductFilterSwitch, object>)>
            {
                              (nameof(FilterGroup), x => x.FilterGroup),
                              (nameof(StringFilter), x => x.StringFilter),
                              (nameof(ForeignKeyFilter), x => x.ForeignKeyFilter),
                              (nameof(FormulaTypeFilter), x => x.FormulaTypeFilter),
                              (nameof(InclusionRateFilter), x => x.InclusionRateFilter),
                              (nameof(AnalysisFilter), x => x.AnalysisFilter),
                              (nameof(CompositionValueFilter), x => x.CompositionValueFilter),
                              (nameof(ConsolidatedCompositionValueFilter), x => x.ConsolidatedCompositionValueFilter),
                              (nameof(ConsolidatedCompositionConstraintFilter), x => x.ConsolidatedCompositionConstraintFilter),
                              (nameof(ParametersMultiLanguageTextFilter), x => x.ParametersMultiLanguageTextFilter),
                              (nameof(ParametersNumericFilter), x => x.ParametersNumericFilter),
                              (nameof(ParametersPriceFilter), x => x.ParametersPriceFilter),
                              (nameof(ParametersTextFilter), x => x.ParametersTextFilter),
                              (nameof(ParametersBooleanFilter), x => x.ParametersBooleanFilter),
                              (nameof(ParametersFieldListFilter), x => x.ParametersFieldListFilter),
                              (nameof(LibraryFieldListFilter), x => x.LibraryFieldListFilter),
                              (nameof(GhsLibraryFilter), x => x.GhsLibraryFilter),
                              (nameof(VersionFilter), x => x.VersionFilter),
                              (nameof(CreatedByFilter), x => x.CreatedByFilter),
                              (nameof(TagFilter), x => x.TagFilter),
                              (nameof(CreatedBeforeFilter), x => x.CreatedBeforeFilter),
                              (nameof(CreatedAfterFilter), x => x.CreatedAfterFilter),
                              (nameof(StatusFilter), x => x.StatusFilter),
                              (nameof(CustomerFilter), x => x.CustomerFilter),
                              (nameof(ValidOnFilter), x => x.ValidOnFilter),
                              (nameof(ValidNowFilter), x => x.ValidNowFilter),
                              (nameof(FormulaClaimValueFilter), x => x.FormulaClaimValueFilter),
                              (nameof(FormulaAllergenValueFilter), x => x.FormulaAllergenValueFilter),
                              (nameof(WithValuesFilter), x => x.WithValuesFilter)
            };
        }
    }
}

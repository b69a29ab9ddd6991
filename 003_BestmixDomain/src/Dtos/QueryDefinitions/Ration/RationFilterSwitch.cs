/*
 * Wraps one ration query filter out of nineteen possible kinds, each in its own property mapped
 * for database and JSON. Every setter first calls ValidateFilterAssignment, which reads all other
 * slots through the name-and-getter list from FiltersPropertiesWithNames and allows the store only
 * when they are all null. At most one slot is therefore filled, and assigning a second kind throws
 * a NorrorelException. The constructors fill one slot from a group or from a single filter chosen
 * by its runtime type, and FilterToUse hands back whichever slot is filled, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration
{
    public class RationFilterSwitch
    {
        /// <summary>
        /// Backing fields, one per filter kind; the setters keep at most one of them non-null, and
        /// every other member reads them only through the properties.
        /// </summary>
        private RationFilterGroup _filterGroup;
        private StringFilter _stringFilter;
        private ForeignKeyFilter _foreignKeyFilter;
        private FormulaTypeFilter _formulaTypeFilter;
        private FormulaAnalysisFilter _analysisFilter;
        private RationCompositionValueFilter _compositionValueFilter;
        private RationCompositionConstraintFilter _compositionConstraintFilter;
        private RationConsolidatedCompositionValueFilter _consolidatedCompositionValueFilter;
        private RationConsolidatedCompositionConstraintFilter _consolidatedCompositionConstraintFilter;
        private RationCompositionUsageFilter _compositionUsageFilter;
       
        /// <summary>
        /// These slots obey the same one-filter rule; their order here has no effect, since lookups
        /// go through FiltersPropertiesWithNames and FilterToUse.
        /// </summary>
        private SelectionFilter _selectionFilter;
        private FormulaParametersMultiLanguageTextFilter _parametersMultiLanguageTextFilter;
        private FormulaParametersNumericFilter _parametersNumericFilter;
        private FormulaParametersPriceFilter _parametersPriceFilter;
        private FormulaParametersTextFilter _parametersTextFilter;
        private FormulaParametersBooleanFilter _parametersBooleanFilter;
        private ParametersFieldListFilter _parametersFieldListFilter;
        private StatusFilter _statusFilter;
        private CustomerFilter _customerFilter;

        /// <summary>
        /// The only slot that holds a group of filters; it is filled by the group constructor, not
        /// by the IFilterClause switch, and comes first in FilterToUse.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public RationFilterGroup FilterGroup
        {
            get
            {
                return _filterGroup;
            }
            // Every setter in this class follows this pattern: validate against the other slots,
            // throw on conflict, then store.
            set
            {
                // The check runs before the store, so a rejected assignment leaves the filter
                // already held in place. It also runs when the value is null: setting null on an
                // empty slot throws if another slot is filled.
                if (!ValidateFilterAssignment(nameof(FilterGroup)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal,
                        "You cannot assign multiple filters");
                }
                // Reassigning the same slot always passes, because its own entry is excluded from
                // the check, so a filter can be replaced or cleared to null here.
                _filterGroup = value;
            }
        }

        /// <summary>
        /// The nameof passed to ValidateFilterAssignment must equal this slot's key in
        /// FiltersPropertiesWithNames; otherwise the slot's own value would be checked and any
        /// replacement would throw.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public StringFilter StringFilter
        {
            get
            {
                return _stringFilter;
            }
            set
            {
                // Example: with StatusFilter already set, assigning StringFilter gets false here
                // and throws; set StatusFilter to null first, then this assignment succeeds.
                if (!ValidateFilterAssignment(nameof(StringFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal,
                        "You cannot assign multiple filters");
                }
                _stringFilter = value;
            }
        }

        [DatabaseField]
        [JsonProperty]
        public ForeignKeyFilter ForeignKeyFilter
        {
            get
            {
                return _foreignKeyFilter;
            }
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
        [JsonProperty]
        public FormulaTypeFilter FormulaTypeFilter
        {
            get
            {
                return _formulaTypeFilter;
            }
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
        [JsonProperty]
        public FormulaAnalysisFilter AnalysisFilter
        {
            get
            {
                return _analysisFilter;
            }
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
        /// The composition filters below each take one of the ration-specific filter types; each
        /// has its own case in the IFilterClause constructor.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public RationCompositionValueFilter CompositionValueFilter
        {
            get
            {
                return _compositionValueFilter;
            }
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

        [DatabaseField]
        [JsonProperty]
        public RationCompositionConstraintFilter CompositionConstraintFilter
        {
            get
            {
                return _compositionConstraintFilter;
            }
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
        /// The consolidated variants have slots of their own, separate from the plain composition
        /// filters, so holding one consolidated filter blocks both plain ones too.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public RationConsolidatedCompositionValueFilter ConsolidatedCompositionValueFilter
        {
            get
            {
                return _consolidatedCompositionValueFilter;
            }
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
        [JsonProperty]
        public RationConsolidatedCompositionConstraintFilter ConsolidatedCompositionConstraintFilter
        {
            get
            {
                return _consolidatedCompositionConstraintFilter;
            }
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

        /// <summary>
        /// Listed after the consolidated slots here and in FilterToUse, but matched before them in
        /// the constructor's switch; the order does not change results because only one slot can be
        /// filled.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public RationCompositionUsageFilter CompositionUsageFilter
        {
            get
            {
                return _compositionUsageFilter;
            }
            set
            {
                if (!ValidateFilterAssignment(nameof(CompositionUsageFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal,
                        "You cannot assign multiple filters");
                }
                _compositionUsageFilter = value;
            }
        }

        /// <summary>
        /// In FiltersPropertiesWithNames this slot sits before the parameter filters, but in
        /// FilterToUse it comes after them; both orders give the same result under the one-filter
        /// rule.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public SelectionFilter SelectionFilter
        {
            get
            {
                return _selectionFilter;
            }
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
        /// The five typed parameter filters (multi-language text, numeric, price, text, boolean)
        /// and the field-list filter are separate slots, so combining two parameter conditions
        /// needs a FilterGroup rather than this switch.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public FormulaParametersMultiLanguageTextFilter ParametersMultiLanguageTextFilter
        {
            get
            {
                return _parametersMultiLanguageTextFilter;
            }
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
        [JsonProperty]
        public FormulaParametersNumericFilter ParametersNumericFilter
        {
            get
            {
                return _parametersNumericFilter;
            }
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
        [JsonProperty]
        public FormulaParametersPriceFilter ParametersPriceFilter
        {
            get
            {
                return _parametersPriceFilter;
            }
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
        [JsonProperty]
        public FormulaParametersTextFilter ParametersTextFilter
        {
            get
            {
                return _parametersTextFilter;
            }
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
        [JsonProperty]
        public FormulaParametersBooleanFilter ParametersBooleanFilter
        {
            get
            {
                return _parametersBooleanFilter;
            }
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

        /// <summary>
        /// Typed as ParametersFieldListFilter rather than a Formula-prefixed type, unlike the
        /// neighbouring parameter slots.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public ParametersFieldListFilter ParametersFieldListFilter
        {
            get
            {
                return _parametersFieldListFilter;
            }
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
        /// Like the other slots, StatusFilter and CustomerFilter can only be set while every other
        /// slot is null.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public StatusFilter StatusFilter
        {
            get
            {
                return _statusFilter;
            }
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

        /// <summary>
        /// Last slot in every list; a new filter kind needs a field, a property with this setter
        /// pattern, a constructor case, a FilterToUse term and a FiltersPropertiesWithNames entry,
        /// or the one-filter check will not see it.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public CustomerFilter CustomerFilter
        {
            get
            {
                return _customerFilter;
            }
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

        /// <summary>
        /// Leaves every slot null, so FilterToUse returns null until a filter is assigned; the
        /// IFilterClause constructor chains to this one.
        /// </summary>
        public RationFilterSwitch()
        {

        }

        public RationFilterSwitch(RationFilterGroup filterGroup)
        {
            // Goes through the setter, so validation runs; on a new instance every slot is null
            // and it always passes, and a null group just leaves the switch empty.
            FilterGroup = filterGroup;
        }

        /// <summary>
        /// Picks the slot from the filter's runtime type and stores it through the matching setter,
        /// which on a fresh instance never throws.
        /// </summary>
        public RationFilterSwitch(IFilterClause filter) : this()
        {
            //check for null
            if (filter == null)
            {
                // A null filter yields an empty switch instead of an exception, so FilterToUse
                // will return null.
                return;
            }

            // Type patterns are tried top to bottom and the first match wins. Exactly one slot is
            // filled per call; FilterGroup has no case here and is set through the other
            // constructor.
            switch (filter)
            {
                case StringFilter stringFilterItem: this.StringFilter = stringFilterItem; break;
                case ForeignKeyFilter foreignKeyFilterItem: this.ForeignKeyFilter = foreignKeyFilterItem; break;
                case FormulaTypeFilter formulaTypeFilterItem: this.FormulaTypeFilter = formulaTypeFilterItem; break;
                case FormulaAnalysisFilter analysisFilterItem : this.AnalysisFilter = analysisFilterItem; break;
                case RationCompositionValueFilter compositionValueFilterItem: this.CompositionValueFilter = compositionValueFilterItem; break;
                case RationCompositionConstraintFilter compositionConstraintFilterItem: this.CompositionConstraintFilter = compositionConstraintFilterItem; break;
                case RationCompositionUsageFilter compositionUsageFilterItem : this.CompositionUsageFilter = compositionUsageFilterItem; break;
                case RationConsolidatedCompositionValueFilter consolidatedCompositionValueFilterItem: this.ConsolidatedCompositionValueFilter = consolidatedCompositionValueFilterItem; break;
                case RationConsolidatedCompositionConstraintFilter consolidatedCompositionConstraintFilterItem: this.ConsolidatedCompositionConstraintFilter = consolidatedCompositionConstraintFilterItem; break;
                case SelectionFilter selectionFilterItem : this.SelectionFilter = selectionFilterItem; break;
                case FormulaParametersMultiLanguageTextFilter parametersMultiLanguageTextFilterItem : this.ParametersMultiLanguageTextFilter = parametersMultiLanguageTextFilterItem; break;
                case FormulaParametersNumericFilter parametersNumericFilterItem : this.ParametersNumericFilter = parametersNumericFilterItem; break;
                case FormulaParametersPriceFilter parametersPriceFilterItem : this.ParametersPriceFilter = parametersPriceFilterItem; break;
                case FormulaParametersTextFilter parametersTextFilterItem : this.ParametersTextFilter = parametersTextFilterItem; break;
                case FormulaParametersBooleanFilter parametersBooleanFilterItem : this.ParametersBooleanFilter = parametersBooleanFilterItem; break;
                case ParametersFieldListFilter parametersFieldListFilterItem : this.ParametersFieldListFilter = parametersFieldListFilterItem; break;
                case StatusFilter statusFilterItem : this.StatusFilter = statusFilterItem; break;
                case CustomerFilter customerFilterItem: this.CustomerFilter = customerFilterItem; break;
                default:
                    // Any other filter type, including one not yet wired into this switch, throws
                    // ArgumentException naming the runtime type, so the switch is never left half
                    // built.
                    throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, nameof(filter));
            }

        }

        /// <summary>
        /// Returns the first non-null slot in this chain, or null when none is set. Each operand is
        /// cast to object so that ?? can join the unrelated filter types. It is excluded from JSON
        /// because it is derived from the slots, not stored.
        /// </summary>
        [JsonIgnore]
        public object FilterToUse => FilterGroup
                                     ?? (object)StringFilter
                                     ?? (object)ForeignKeyFilter
                                     ?? (object)FormulaTypeFilter
                                     ?? (object)AnalysisFilter
                                     ?? (object)CompositionValueFilter
                                     ?? (object)CompositionConstraintFilter
                                     ?? (object)ConsolidatedCompositionValueFilter
                                     ?? (object)ConsolidatedCompositionConstraintFilter
                                     ?? (object)CompositionUsageFilter
                                     ?? (object)ParametersMultiLanguageTextFilter
                                     ?? (object)ParametersNumericFilter
                                     ?? (object)ParametersPriceFilter
                                     ?? (object)ParametersTextFilter
                                     ?? (object)ParametersBooleanFilter
                                     ?? (object)ParametersFieldListFilter
                                     ?? (object)SelectionFilter
                                     ?? (object)StatusFilter
                                     ?? (object)CustomerFilter;

        /// <summary>
        /// Returns true when every slot other than the named one is null, including when all slots
        /// are empty.
        /// </summary>
        private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
        {
            // A new list is built on every call, so RemoveAll below cannot change any shared
            // state.
            var filterProperties = FiltersPropertiesWithNames();
            // Drops the slot being assigned, so a slot never blocks its own reassignment; a name
            // not in the list removes nothing, and every slot is then checked.
            filterProperties.RemoveAll(property => property.Item1 == nameOfFilterToBeFilled);
            // Each getter is called on this instance; All stops at the first non-null slot it
            // finds, and the setter then throws.
            return filterProperties.All(filter => filter.Item2(this) == null);
        }

        /// <summary>
        /// Pairs each slot's nameof key with a getter, giving ValidateFilterAssignment one list to
        /// filter by name and read from. It must hold all nineteen slots, or a filled slot missing
        /// from it will not block other assignments.
        /// </summary>
        private static List<(string, Func<RationFilterSwitch, object>)> FiltersPropertiesWithNames()
        {
            return new List<(string, Func<RationFilterSwitch, object>)>()
            {
                (nameof(FilterGroup), x => x.FilterGroup),
                (nameof(StringFilter), x => x.StringFilter),
                (nameof(ForeignKeyFilter), x => x.ForeignKeyFilter),
                (nameof(FormulaTypeFilter), x => x.FormulaTypeFilter),
                (nameof(AnalysisFilter), x => x.AnalysisFilter),
                (nameof(CompositionValueFilter), x => x.CompositionValueFilter),
                (nameof(CompositionConstraintFilter), x => x.CompositionConstraintFilter),
                (nameof(ConsolidatedCompositionValueFilter), x => x.ConsolidatedCompositionValueFilter),
                (nameof(ConsolidatedCompositionConstraintFilter), x => x.ConsolidatedCompositionConstraintFilter),
                (nameof(CompositionUsageFilter), x => x.CompositionUsageFilter),
                (nameof(SelectionFilter), x => x.SelectionFilter),
                (nameof(ParametersMultiLanguageTextFilter), x => x.ParametersMultiLanguageTextFilter),
                (nameof(ParametersNumericFilter), x => x.ParametersNumericFilter),
                (nameof(ParametersPriceFilter), x => x.ParametersPriceFilter),
                (nameof(ParametersTextFilter), x => x.ParametersTextFilter),
                (nameof(ParametersBooleanFilter), x => x.ParametersBooleanFilter),
                (nameof(ParametersFieldListFilter), x => x.ParametersFieldListFilter),
                (nameof(StatusFilter), x => x.StatusFilter),
                (nameof(CustomerFilter), x => x.CustomerFilter)
            };
        }
    }
}

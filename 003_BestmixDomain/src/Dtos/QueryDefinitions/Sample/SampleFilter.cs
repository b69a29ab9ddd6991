/*
 * Builds a serializable filter tree for samples. SampleFilter wraps one SampleFilterGroup. A group
 * holds a logical operator name and a list of SampleFilterSwitch entries. Each switch carries at
 * most one filter, either a nested group or a customer filter, so groups can nest to any depth.
 * Setters on the BlobObject types skip unchanged values and raise change notifications.
 * FiltersToUse flattens each switch to the one filter it carries.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Sample
{
    public class SampleFilter : BlobObject, IFilter
    {

        private SampleFilterGroup _filterGroup;
        [DatabaseField, JsonProperty]
        public SampleFilterGroup FilterGroup
        {
            get
            {
                return _filterGroup;
            }

            set
            {
                // Unchanged assignments return early, so no notification is raised for them.
                if (Equals(_filterGroup, value))
                    return;
                _filterGroup = value;
                // The change is raised under the fully qualified IFilter member name as well as
                // the class property name, so listeners bound through the interface also refresh.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
                NotifyOfPropertyChange(nameof(FilterGroup));

            }
        }

        /// <summary>
        /// This explicit implementation forwards to the typed property. The cast on assignment
        /// throws InvalidCastException for any IFilterGroup that is not a SampleFilterGroup.
        /// </summary>
        IFilterGroup IFilter.FilterGroup
        {
            get
            {
                return FilterGroup;
            }

            set
            {

                if (Equals(FilterGroup, value))
                    return;

                FilterGroup = (SampleFilterGroup)value;

                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }

        /// <summary>
        /// Starts with an empty group, so FilterGroup is non-null after default construction.
        /// </summary>
        public SampleFilter()
        {
            FilterGroup = new SampleFilterGroup();
        }

        public SampleFilter(SampleFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }
    }

    public class SampleFilterGroup : BlobObject, IFilterGroup
    {
        private string _filterLogicalOperatorName;

        [DatabaseField, JsonProperty]
        public string FilterLogicalOperatorName
        {
            get
            {
                return _filterLogicalOperatorName;
            }

            set
            {
                // The comparison ignores case, so changing only the casing of the operator name
                // does nothing and the stored casing is kept.
                if (string.Equals(_filterLogicalOperatorName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _filterLogicalOperatorName = value;
                NotifyOfPropertyChange(nameof(FilterLogicalOperatorName));
            }
        }

        private List<SampleFilterSwitch> _filters = new List<SampleFilterSwitch>();

        [DatabaseField, JsonProperty]
        public List<SampleFilterSwitch> Filters
        {
            get
            {
                return _filters;
            }

            set
            {
                // Lists compare by reference here. Adding or removing items in the existing list
                // raises no notification; only assigning a different list does.
                if (Equals(_filters, value))
                    return;
                _filters = value;
                // FiltersToUse is derived from Filters, so it is notified too.
                NotifyOfPropertyChange(nameof(FiltersToUse));
                NotifyOfPropertyChange(nameof(Filters));
            }
        }

      

        [JsonIgnore]
        public List<object> FiltersToUse => Filters.Select(x => x?.FilterToUse).ToList();
    }

    /// <summary>
    /// Acts as a one-of holder: at most one of its filter slots may be non-null, and each slot's
    /// setter enforces this through ValidateFilterAssignment.
    /// </summary>
    public class SampleFilterSwitch
    {
        private SampleFilterGroup _filterGroup;

        [DatabaseField, JsonProperty]
        public SampleFilterGroup FilterGroup
        {
            get
            {
                return _filterGroup;
            }

            set
            {
                // The assignment is refused while any other slot is filled, even when the new
                // value is null. Reassigning the slot that is already filled is allowed.
                if (!ValidateFilterAssignment(nameof(FilterGroup)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }
                _filterGroup = value;
            }
        }


        private Bestmix.Domain.Dtos.QueryDefinitions.Shared.CustomerFilter _customerFilter;

        [DatabaseField, JsonProperty]
        public Bestmix.Domain.Dtos.QueryDefinitions.Shared.CustomerFilter CustomerFilter
        {
            get
            {
                return _customerFilter;
            }

            set
            {
                if (!ValidateFilterAssignment(nameof(CustomerFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
                }
                _customerFilter = value;
            }
        }


        public SampleFilterSwitch() { }

        public SampleFilterSwitch(SampleFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }

        /// <summary>
        /// A null clause leaves an empty switch. CustomerFilter is the only clause type accepted
        /// here; any other type throws ArgumentException.
        /// </summary>
        public SampleFilterSwitch(IFilterClause filter) : this()
        {
            if (filter == null)
                return;
            switch (filter)
            {

                case Bestmix.Domain.Dtos.QueryDefinitions.Shared.CustomerFilter customerFilter:
                    CustomerFilter = customerFilter;
                    break;

                default:
                    throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, nameof(filter));
            }
        }


        [JsonIgnore]
        public object FilterToUse
        {
            get
            {
                // FilterGroup takes precedence if set; otherwise CustomerFilter is used; with
                // neither set, the result is null.
                if (FilterGroup != null)
                {
                    return FilterGroup;
                }

                if (CustomerFilter != null)
                {
                    return CustomerFilter;
                }


                return null;
            }
        }

        /// <summary>
        /// Builds name and getter pairs for every slot, removes the pair for the slot being
        /// assigned, and returns true only when all remaining slots are null. For example,
        /// assigning CustomerFilter while FilterGroup is set leaves [FilterGroup], which is
        /// non-null, so the result is false and the setter throws. A new slot must be added to this
        /// list, to FilterToUse and to the constructor switch.
        /// </summary>
        private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
        {
            List<(string, Func<SampleFilterSwitch, object>)> FiltersPropertiesWithNames()
            {
                List<(string, Func<SampleFilterSwitch, object>)> properties = new List<(string, Func<SampleFilterSwitch, object>)>
{
                (nameof(this.FilterGroup), (Func<SampleFilterSwitch, object>)(x => x.FilterGroup)),
                (nameof(this.CustomerFilter), (Func<SampleFilterSwitch, object>)(x => x.CustomerFilter)),
            };
                return properties;
            }
            var filtersToIgnore = FiltersPropertiesWithNames();

            filtersToIgnore.RemoveAll((property => property.Item1 == nameOfFilterToBeFilled));
            return filtersToIgnore.All(filter => filter.Item2.Invoke(this) == null);
        }
    }
}

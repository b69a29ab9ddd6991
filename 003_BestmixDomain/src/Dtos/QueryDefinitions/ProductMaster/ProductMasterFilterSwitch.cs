/*
 * Represents one entry of a product-master filter group: a nested group, so conditions can nest to
 * any depth, or a single status or customer condition. The clause constructor routes a clause to
 * its slot by runtime type. Each setter consults ValidateFilterAssignment before storing a value.
 * FilterToUse exposes whichever slot is filled to the owning group's FiltersToUse.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ProductMaster
{
    /// <summary>
    /// Holds exactly one of a nested group, a status filter or a customer filter. Each setter
    /// throws on a non-null value if either of the other two is already non-null.
    /// </summary>
    public class ProductMasterFilterSwitch
    {
        /// <summary>
        /// These fields are assigned only in the checking setters. Newtonsoft also assigns through
        /// the public setters, so the one-slot check runs on JSON input as well.
        /// </summary>
        private ProductMasterFilterGroup _filterGroup;
        private StatusFilter _statusFilter;
        private CustomerFilter _customerFilter;

        [DatabaseField]
        [JsonProperty]
        public ProductMasterFilterGroup FilterGroup
        {
            get { return _filterGroup; }
            set
            {
                // Null always passes and clears the slot. For example, with StatusFilter set,
                // assigning a group throws until StatusFilter is set to null.
                if (value != null && !ValidateFilterAssignment(nameof(FilterGroup)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
                }

                _filterGroup = value;
            }
        }

        [DatabaseField]
        [JsonProperty]
        public StatusFilter StatusFilter
        {
            get { return _statusFilter; }
            set
            {
                // Replacing an existing StatusFilter with another passes, because its own slot is
                // excluded from the check.
                if (value != null && !ValidateFilterAssignment(nameof(StatusFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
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
                // This throws if FilterGroup or StatusFilter is already filled.
                if (value != null && !ValidateFilterAssignment(nameof(CustomerFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
                }

                _customerFilter = value;
            }
        }

        /// <summary>
        /// Leaves all three slots null, so FilterToUse returns null.
        /// </summary>
        public ProductMasterFilterSwitch()
        {
        }

        /// <summary>
        /// A null group leaves the switch empty, because null skips the check.
        /// </summary>
        public ProductMasterFilterSwitch(ProductMasterFilterGroup filterGroup) : this()
        {
            FilterGroup = filterGroup;
        }

        public ProductMasterFilterSwitch(IFilterClause filter) : this()
        {
            // A null clause gives an empty switch instead of an error.
            if (filter == null)
            {
                return;
            }


            // StatusFilter is tested before CustomerFilter when matching the runtime type.
            if (filter is StatusFilter statusFilter)
            {
                StatusFilter = statusFilter;
            }
            else if (filter is CustomerFilter customerFilter)
            {
                CustomerFilter = customerFilter;
            }
            else
            {
                // Any other IFilterClause type throws ArgumentException with the short type name.
                throw new ArgumentException($"Unsupported filter type: {filter.GetType().Name}", nameof(filter));
            }
        }

        [JsonIgnore]
        public object FilterToUse
        {
            get {
                // At most one slot can be non-null through the setters, so the order group,
                // status, customer does not change the result.
                if (FilterGroup != null)
                {
                    return FilterGroup;
                }

                if (StatusFilter != null)
                {
                    return StatusFilter;
                }

                if (CustomerFilter != null)
                {
                    return CustomerFilter;
                }

                // For an empty switch the owning group's FiltersToUse gets a null entry.
                return null;
            }
        }

        /// <summary>
        /// Drops the slot being filled and requires every other slot to be null. For example,
        /// filling CustomerFilter checks only FilterGroup and StatusFilter.
        /// </summary>
        private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
        {
            var properties = FiltersPropertiesWithNames();

            properties.RemoveAll((property) => property.Item1 == nameOfFilterToBeFilled);

            return properties.All((filter) => filter.Item2(this) == null);
        }

        /// <summary>
        /// Names must equal nameof of the properties for the RemoveAll in ValidateFilterAssignment
        /// to match. A new slot needs an entry here or it is never checked. A fresh list per call
        /// keeps RemoveAll from affecting later checks.
        /// </summary>
        private static List<(string, Func<ProductMasterFilterSwitch, object>)> FiltersPropertiesWithNames()
        {
            return new List<(string, Func<ProductMasterFilterSwitch, object>)>
            {
                (nameof(FilterGroup), (x) => x.FilterGroup),
                (nameof(StatusFilter), (x) => x.StatusFilter),
                (nameof(CustomerFilter), (x) => x.CustomerFilter)
            };
        }
    }
}

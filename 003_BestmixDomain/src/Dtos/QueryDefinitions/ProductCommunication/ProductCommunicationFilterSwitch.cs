/*
 * Represents one entry of a product-communication filter group: a nested group, so conditions can
 * nest to any depth, or a single customer or version condition. The clause constructor picks the
 * slot from the runtime type of the clause. Each setter checks the other slots through
 * ValidateFilterAssignment. FilterToUse hands the filled slot to the owning group's FiltersToUse.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication
{
    /// <summary>
    /// Holds exactly one of a nested group, a customer filter or a version filter. Each setter
    /// throws on a non-null value if either of the other two is already non-null.
    /// </summary>
    public class ProductCommunicationFilterSwitch
    {
        /// <summary>
        /// These fields are assigned only through the checking setters. Newtonsoft also assigns
        /// through the public setters, so the one-slot check runs on JSON input as well.
        /// </summary>
        private ProductCommunicationFilterGroup _filterGroup;
        private CustomerFilter _customerFilter;
        private VersionFilter _versionFilter;

        [DatabaseField]
        [JsonProperty]
        public ProductCommunicationFilterGroup FilterGroup
        {
            get { return _filterGroup; }
            set
            {
                // Setting null is always allowed, and that is how a slot is cleared. For example,
                // with CustomerFilter set, assigning a group throws until CustomerFilter is set to
                // null.
                if (value != null && !ValidateFilterAssignment(nameof(FilterGroup)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
                }

                _filterGroup = value;
            }
        }

        [DatabaseField]
        [JsonProperty]
        public CustomerFilter CustomerFilter
        {
            get { return _customerFilter; }
            set
            {
                // Re-assigning CustomerFilter while it is already filled passes, because its own
                // slot is excluded from the check.
                if (value != null && !ValidateFilterAssignment(nameof(CustomerFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
                }

                _customerFilter = value;
            }
        }

        [DatabaseField]
        [JsonProperty]
        public VersionFilter VersionFilter
        {
            get { return _versionFilter; }
            set
            {
                // The same check applies: this throws if FilterGroup or CustomerFilter holds a
                // value.
                if (value != null && !ValidateFilterAssignment(nameof(VersionFilter)))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Internal, "You cannot assign multiple filters", null, null, null);
                }

                _versionFilter = value;
            }
        }

        /// <summary>
        /// Leaves all three slots null; FilterToUse then returns null.
        /// </summary>
        public ProductCommunicationFilterSwitch()
        {
        }

        /// <summary>
        /// A null group leaves the switch empty, because the setter skips the check for null.
        /// </summary>
        public ProductCommunicationFilterSwitch(ProductCommunicationFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }

        public ProductCommunicationFilterSwitch(IFilterClause filter) : this()
        {
            // A null clause yields an empty switch rather than an error.
            if (filter == null)
            {
                return;
            }

            // The slot is chosen by runtime type, and CustomerFilter is tested before
            // VersionFilter.
            if (filter is CustomerFilter customerFilter)
            {
                CustomerFilter = customerFilter;
            }
            else if (filter is VersionFilter versionFilter)
            {
                VersionFilter = versionFilter;
            }
            else
            {
                // Any other IFilterClause type throws ArgumentException carrying the short type
                // name.
                throw new ArgumentException($"Unsupported filter type: {filter.GetType().Name}", nameof(filter));
            }
        }

        [JsonIgnore]
        public object FilterToUse
        {
            get
            {
                // Every assignment goes through the checking setters, so at most one slot is
                // non-null and the order of these tests does not change the result.
                if (FilterGroup != null)
                {
                    return FilterGroup;
                }

                if (CustomerFilter != null)
                {
                    return CustomerFilter;
                }

                if (VersionFilter != null)
                {
                    return VersionFilter;
                }

                // For an empty switch the group's FiltersToUse gets a null entry.
                return null;
            }
        }

        /// <summary>
        /// Builds the slot list, drops the slot being filled, and requires each remaining slot to
        /// be null. For example, filling VersionFilter tests only FilterGroup and CustomerFilter.
        /// </summary>
        private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
        {
            var properties = FiltersPropertiesWithNames();

            properties.RemoveAll((property) => property.Item1 == nameOfFilterToBeFilled);

            return properties.All((filter) => filter.Item2(this) == null);
        }

        /// <summary>
        /// Each name must equal the nameof of its property so that RemoveAll drops the right entry.
        /// A slot added to the class needs an entry here, or it is never checked. A new list is
        /// built per call, so RemoveAll never alters shared state.
        /// </summary>
        private static List<(string, Func<ProductCommunicationFilterSwitch, object>)> FiltersPropertiesWithNames()
        {
            return new List<(string, Func<ProductCommunicationFilterSwitch, object>)>
            {
                (nameof(FilterGroup), (x) => x.FilterGroup),
                (nameof(CustomerFilter), (x) => x.CustomerFilter),
                (nameof(VersionFilter), (x) => x.VersionFilter),
            };
        }
    }
}

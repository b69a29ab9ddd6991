/*
 * Groups product-communication filter switches under one logical operator name, persisted as a
 * blob and serialized to JSON. Filters is the stored list, and FiltersToUse derives the chosen
 * filter of each switch from it on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication
{
    public class ProductCommunicationFilterGroup : BlobObject, IFilterGroup
    {
        private string filterLogicalOperatorName;

        [DatabaseField]
        [JsonProperty]
        public string FilterLogicalOperatorName
        {
            get { return filterLogicalOperatorName; }
            set
            {
                // Ordinal comparison: "Or" and "OR" count as different, so that edit notifies.
                if (string.Equals(filterLogicalOperatorName, value, StringComparison.Ordinal))
                {
                    return;
                }

                filterLogicalOperatorName = value;
                NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [JsonProperty]
        public List<ProductCommunicationFilterSwitch> Filters
        {
            get { return _filters; }
            set
            {
                // Only assigning a new list notifies; changing items inside the current list does
                // not.
                if (Equals(_filters, value))
                {
                    return;
                }

                _filters = value;
                // FiltersToUse is computed from Filters, so it is announced as changed too.
                NotifyOfPropertyChange(() => FiltersToUse);
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public List<object> FiltersToUse => Filters.Select(x => x?.FilterToUse).ToList();

        /// <summary>
        /// Initialized empty so FiltersToUse works on a new group.
        /// </summary>
        private List<ProductCommunicationFilterSwitch> _filters = new List<ProductCommunicationFilterSwitch>();
    }
}

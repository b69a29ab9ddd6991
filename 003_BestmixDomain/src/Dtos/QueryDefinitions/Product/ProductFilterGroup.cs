/*
 * Holds product filter switches combined under a logical operator given by name, as a blob object
 * with change notifications. FiltersToUse is recomputed from Filters on each read, so replacing
 * Filters also notifies it, and it is left out of JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product
{
    public class ProductFilterGroup : BlobObject, IFilterGroup
    {
        private string _filterLogicalOperatorName;
        
        [DatabaseField]
        [JsonProperty]
        public string FilterLogicalOperatorName
        {
            get => _filterLogicalOperatorName;
            set
            {
                // Ordinal comparison; two nulls count as equal.
                if (string.Equals(_filterLogicalOperatorName, value))
                {
                    return;
                }

                _filterLogicalOperatorName = value;
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Starts empty so Filters and FiltersToUse can be read before anything is assigned.
        /// </summary>
        private List<ProductFilterSwitch> _productFilterSwitches = new List<ProductFilterSwitch>();

        [DatabaseField]
        [JsonProperty]
        public List<ProductFilterSwitch> Filters
        {
            get => _productFilterSwitches;
            set
            {
                // List equality is by reference, so adding or removing items in the same list
                // raises no notification.
                if (Equals(_productFilterSwitches, value))
                {
                    return;
                }

                _productFilterSwitches = value;
                NotifyOfPropertyChange(() => FiltersToUse);
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public List<object> FiltersToUse => Filters.Select(x => x?.FilterToUse).ToList();
    }
}

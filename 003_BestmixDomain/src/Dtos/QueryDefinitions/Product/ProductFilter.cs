/*
 * Wraps a product filter group as a blob object that raises property-change notifications when the
 * group is replaced. The typed property and the explicit IFilter property share one backing field,
 * so changes through either notify both names.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Product
{
    public class ProductFilter : BlobObject, IFilter
    {
        private ProductFilterGroup _filterGroup;

        public ProductFilter()
        {
            // Starts with an empty group, so FilterGroup is non-null unless null is passed or
            // assigned.
            FilterGroup = new ProductFilterGroup();
        }

        public ProductFilter(ProductFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }
        
        [DatabaseField]
        [JsonProperty]
        public ProductFilterGroup FilterGroup
        {
            get => _filterGroup;
            set
            {
                // object.Equals: the same or an equal group raises no notification.
                if (Equals(_filterGroup, value))
                {
                    return;
                }

                _filterGroup = value;
                NotifyOfPropertyChange(() => ((IFilter) this).FilterGroup);
                NotifyOfPropertyChange();
            }
        }

        IFilterGroup IFilter.FilterGroup
        {
            get => FilterGroup;
            set
            {
                if (Equals(FilterGroup, value))
                {
                    return;
                }

                // The cast throws InvalidCastException for any other IFilterGroup implementation;
                // null passes.
                FilterGroup = (ProductFilterGroup) value;
                // The assignment above already notified both names; this adds the fully qualified
                // interface name.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }
    }
    
}

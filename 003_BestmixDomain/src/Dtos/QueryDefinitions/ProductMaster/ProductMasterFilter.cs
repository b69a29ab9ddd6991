/*
 * Wraps one product-master filter group as the root of a saved query filter, persisted as a blob
 * and serialized to JSON. The typed FilterGroup and the explicit IFilter.FilterGroup share one
 * backing field, and a change through either notifies under the interface-qualified name and the
 * plain name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ProductMaster
{
    public class ProductMasterFilter : BlobObject, IFilter
    {
        private ProductMasterFilterGroup filterGroup;

        /// <summary>
        /// Starts with an empty group, so a new filter has a non-null FilterGroup.
        /// </summary>
        public ProductMasterFilter()
        {
            FilterGroup = new ProductMasterFilterGroup();
        }

        /// <summary>
        /// Passing null leaves FilterGroup null, since the setter finds no change.
        /// </summary>
        public ProductMasterFilter(ProductMasterFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }

        [DatabaseField]
        [JsonProperty]
        public ProductMasterFilterGroup FilterGroup
        {
            get { return filterGroup; }
            set
            {
                // An equal or identical group returns early with no notifications.
                if (Equals(filterGroup, value))
                {
                    return;
                }

                filterGroup = value;
                // The interface-qualified name lets listeners bound through IFilter see
                // typed-property changes.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
                NotifyOfPropertyChange(() => FilterGroup);
            }
        }

        IFilterGroup IFilter.FilterGroup
        {
            get
            {
                return FilterGroup;
            }

            set
            {
                if (Equals(FilterGroup, value))
                {
                    return;
                }

                // Any other IFilterGroup type makes this cast throw InvalidCastException; null
                // passes it.
                FilterGroup = (ProductMasterFilterGroup)value;
                // The typed setter already raised this name, so interface changes notify it twice.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }
    }
}

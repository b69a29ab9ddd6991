/*
 * Roots a product-communication query filter: one filter group plus an optional communication
 * route id, stored as a blob and serialized to JSON. The typed FilterGroup and the explicit
 * IFilter.FilterGroup share one backing field. A change through either raises the
 * interface-qualified name, and the typed setter also raises the plain name. The route id has its
 * own change notification and is independent of the group.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication
{
    public class ProductCommunicationFilter : BlobObject, IFilter
    {
        private ProductCommunicationFilterGroup filterGroup;
        /// <summary>
        /// Nullable, so a filter can be saved without a route id.
        /// </summary>
        private int? communicationRouteId;

        /// <summary>
        /// Starts with an empty group, so a new filter has a non-null FilterGroup.
        /// </summary>
        public ProductCommunicationFilter()
        {
            FilterGroup = new ProductCommunicationFilterGroup();
        }

        /// <summary>
        /// A null argument leaves FilterGroup null, because the setter sees it equal to the unset
        /// field.
        /// </summary>
        public ProductCommunicationFilter(ProductCommunicationFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }

        [DatabaseField]
        [JsonProperty]
        public ProductCommunicationFilterGroup FilterGroup
        {
            get { return filterGroup; }
            set
            {
                // The same or an equal group returns early with no notifications.
                if (Equals(filterGroup, value))
                {
                    return;
                }

                filterGroup = value;
                // Raised as well so that listeners bound through IFilter see changes made via the
                // typed property.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
                NotifyOfPropertyChange(() => FilterGroup);
            }
        }

        [DatabaseField]
        [JsonProperty]
        public int? CommunicationRouteId
        {
            get { return communicationRouteId; }
            set
            {
                // Both values are boxed for Equals: null matches null and equal ids match, so only
                // a real change notifies.
                if (Equals(communicationRouteId, value))
                {
                    return;
                }

                communicationRouteId = value;
                NotifyOfPropertyChange(() => CommunicationRouteId);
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

                // A group of another IFilterGroup type makes this cast throw InvalidCastException;
                // null passes it.
                FilterGroup = (ProductCommunicationFilterGroup)value;
                // The typed setter already raised this name, so a change through the interface
                // notifies it twice.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }
    }
}

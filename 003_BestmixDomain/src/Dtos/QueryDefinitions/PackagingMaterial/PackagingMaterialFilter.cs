/*
 * Wraps one packaging-material filter group as the root of a saved query filter, stored as a blob
 * and serialized to JSON. The typed FilterGroup property and the explicit IFilter.FilterGroup
 * share one backing field. A change through either raises notifications under both the
 * interface-qualified name and the plain property name.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.PackagingMaterial
{
    public class PackagingMaterialFilter : BlobObject, IFilter
    {
        private PackagingMaterialFilterGroup filterGroup;

        /// <summary>
        /// Starts with an empty group, so a new filter has a non-null FilterGroup.
        /// </summary>
        public PackagingMaterialFilter()
        {
            FilterGroup = new PackagingMaterialFilterGroup();
        }

        /// <summary>
        /// Passing null leaves FilterGroup null, because the setter finds it equal to the unset
        /// field and returns.
        /// </summary>
        public PackagingMaterialFilter(PackagingMaterialFilterGroup filterGroup)
        {
            FilterGroup = filterGroup;
        }

        [DatabaseField]
        [JsonProperty]
        public PackagingMaterialFilterGroup FilterGroup
        {
            get { return filterGroup; }
            set
            {
                // The same or an equal group skips the assignment and both notifications.
                if (Equals(filterGroup, value))
                {
                    return;
                }

                filterGroup = value;
                // The interface-qualified name is raised too, so listeners bound through IFilter
                // see changes made via the typed property.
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

                // A group of another IFilterGroup type makes this cast throw InvalidCastException;
                // null passes it.
                FilterGroup = (PackagingMaterialFilterGroup)value;
                // The typed setter has already raised this name, so a change through the interface
                // notifies it twice.
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }
    }
}

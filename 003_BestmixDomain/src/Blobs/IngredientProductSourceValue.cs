/*
 * Describes where an ingredient's product comes from, as a product id plus a site id in which -1
 * means every site. The two ids are the key fields, ordered 1 and 2, and
 * OverwritableObject.CreateDomainKey joins them into DomainKey, which is not serialized.
 * SourceSite, Product and IsForAllSites are all derived from the ids each time they are read. Each
 * setter also notifies the properties derived from its id, so anything bound to them stays
 * current.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs
{
    public class IngredientProductSourceValue : BlobValue
    {
        /// <summary>
        /// Leaves both ids at 0, so IsForAllSites is false until a site id is assigned.
        /// </summary>
        public IngredientProductSourceValue()
        {

        }

        /// <summary>
        /// Assigns the site sentinel, so new IngredientProductSourceValue(5) reports IsForAllSites
        /// as true.
        /// </summary>
        public IngredientProductSourceValue(int productId)
        {
            ProductId = productId;
            SourceSiteId = ALL_SITES_ID;
        }

        /// <summary>
        /// Sentinel site id tested by IsForAllSites and set by the one-argument constructor.
        /// </summary>
        private const int ALL_SITES_ID = -1;

        public IngredientProductSourceValue(int productId, int siteId)
        {
            ProductId = productId;
            SourceSiteId = siteId;
        }

        /// <summary>
        /// Has no backing field and is rebuilt from both ids on every read, which is why both
        /// setters notify it.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(ProductId, SourceSiteId);
            }
        }

        /// <summary>
        /// Static, so a key for given ids can be built without an instance and will match DomainKey
        /// for those ids.
        /// </summary>
        public static string CreateDomainKey(int productId, int sourceSiteId)
        {
            return OverwritableObject.CreateDomainKey(productId, sourceSiteId);
        }

        private int sourceSiteId;
        [DomainKeyField(2)]
        [JsonProperty("SiteID")]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        public int SourceSiteId
        {
            get
            {
                return sourceSiteId;
            }
            set
            {
                // Unchanged values return early, so no notifications are raised.
                if (sourceSiteId == value) return;
                sourceSiteId = value;
                // DomainKey, SourceSite and IsForAllSites all depend on this id, so each is
                // notified along with the id itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SourceSite));
                NotifyOfPropertyChange(nameof(IsForAllSites));
                NotifyOfPropertyChange(nameof(SourceSiteId));
            }
        }

        [JsonIgnore]
        public ListSite SourceSite
        {
            get
            {
                // Looked up on every read and not cached, so it follows SourceSiteId immediately.
                return GetListObject<ListSite>(SourceSiteId, true);
            }
        }

        [JsonIgnore]
        public bool IsForAllSites
        {
            get
            {
                // Only exactly -1 counts, and the default 0 is treated as a specific site id.
                return SourceSiteId == ALL_SITES_ID;
            }
        }

        private int productId;
        [DomainKeyField(1)]
        [JsonProperty("PrdID")]
        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        public int ProductId
        {
            get
            {
                return productId;
            }
            set
            {
                if (productId == value) return;
                productId = value;
                // DomainKey and Product depend on this id, so both are notified before ProductId
                // itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }

        [JsonIgnore]
        public ListProduct Product
        {
            get
            {
                return GetListObject<ListProduct>(ProductId, true);
            }
        }
    }
}

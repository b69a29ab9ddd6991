/*
 * Holds one material line of a production order project: the material is identified by a type name
 * plus a numeric id, and its ingredient or product list object is looked up again on every read.
 * Changing either key property raises change notifications for the domain key and for every
 * property computed from the key (typed id, resolved object, version, site, customer), so bound
 * views re-read them. Quantities, lot count and the visual bounds are stored values. The bounds
 * drive IsWithConstraints and the available quantity drives Available. Computed properties and row
 * colours are JSON-ignored, so the serialized form holds the stored values and not the looked-up
 * data.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    /// <summary>
    /// RowColor and AlternateRowColor are the colour pair this row carries. Both are JSON-ignored,
    /// so they must be assigned again after deserialization.
    /// </summary>
    public class ProductionOrderProjectProductionOrderMaterialRow : BlobValue, IHasCustomRowColor
    {
        private string materialTypeName;
        private int id;
        private double? availableQuantity;
        private double? allocatedQuantity;
        private int? numberOfLots;
        private double? visualMinimum;
        private double? visualMaximum;
        private NorrorelColor rowColor;
        private NorrorelColor alternateRowColor;

        public ProductionOrderProjectProductionOrderMaterialRow() { }

        /// <summary>
        /// Assigns through the properties, so notifications fire. Passing id 0 raises nothing for
        /// Id, because the field already holds 0 and the setter returns early.
        /// </summary>
        public ProductionOrderProjectProductionOrderMaterialRow(int id, string materialTypeName)
        {
            this.Id = id;
            this.MaterialTypeName = materialTypeName;
        }

        [RequiredField]
        [DomainKeyField(1)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => this.materialTypeName;
            set
            {
                // The static string.Equals does an ordinal, null-tolerant comparison. Re-assigning
                // the same name, or null over null, is a no-op that raises no notifications.
                if (string.Equals(this.materialTypeName, value))
                    return;

                this.materialTypeName = value;

                // Dependents are notified before the property itself. Any new property that reads
                // MaterialTypeName must be added here and in the Id setter, or bound views will
                // show stale values.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(this.Object));
                this.NotifyOfPropertyChange(nameof(this.Version));
                this.NotifyOfPropertyChange(nameof(this.ProductSite));
                this.NotifyOfPropertyChange(nameof(this.ProductCustomer));
                this.NotifyOfPropertyChange(nameof(this.MaterialTypeName));
            }
        }

        [DomainKeyField(2)]
        public int Id
        {
            get => this.id;
            set
            {
                if (this.id == value)
                    return;

                this.id = value;

                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(this.Object));
                this.NotifyOfPropertyChange(nameof(this.Version));
                this.NotifyOfPropertyChange(nameof(this.ProductSite));
                this.NotifyOfPropertyChange(nameof(this.ProductCustomer));
                this.NotifyOfPropertyChange(nameof(this.Id));
            }
        }

        /// <summary>
        /// The key joins name then id, the same order as the DomainKeyField(1) and
        /// DomainKeyField(2) attributes.
        /// </summary>
        public override string DomainKey => CreateDomainKey(this.MaterialTypeName, this.Id);

        /// <summary>
        /// A fresh typed id is built from the current name and id on each read. Nothing is cached,
        /// so it always reflects the latest key.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.MaterialTypeName, this.Id);

        /// <summary>
        /// An ingredient typed id selects ListIngredient, and every other type name falls through
        /// to ListProduct. The IMaterial cast gives both branches of the conditional a common type.
        /// Each read repeats the lookup.
        /// </summary>
        [JsonIgnore]
        public IMaterial Object => this.MaterialTypedId.IsIngredient()
            ? (IMaterial)this.GetListObject<ListIngredient>(this.Id, true)
            : this.GetListObject<ListProduct>(this.Id, true);

        /// <summary>
        /// Null for any non-product. It is also null when the lookup returns nothing or something
        /// other than a ListProduct, because of the as cast and ?. operator.
        /// </summary>
        [JsonIgnore]
        public int? Version => this.MaterialTypedId.IsProduct() ? (this.Object as ListProduct)?.Version : null;

        public double? AvailableQuantity
        {
            get => this.availableQuantity;
            set
            {
                // Equals(object, object) boxes both nullables. Null against null counts as equal,
                // and null against 0 counts as different.
                if (Equals(this.availableQuantity, value))
                    return;

                this.availableQuantity = value;

                // Available is computed from this value, so it is notified along with the
                // quantity.
                this.NotifyOfPropertyChange(nameof(this.Available));
                this.NotifyOfPropertyChange(nameof(this.AvailableQuantity));
            }
        }

        public double? AllocatedQuantity
        {
            get => this.allocatedQuantity;
            set
            {
                if (Equals(this.allocatedQuantity, value))
                    return;

                this.allocatedQuantity = value;

                this.NotifyOfPropertyChange(nameof(this.AllocatedQuantity));
            }
        }

        public int? NumberOfLots
        {
            get => this.numberOfLots;
            set
            {
                if (Equals(this.numberOfLots, value))
                    return;

                this.numberOfLots = value;

                this.NotifyOfPropertyChange(nameof(this.NumberOfLots));
            }
        }

        public double? VisualMinimum
        {
            get => this.visualMinimum;
            set
            {
                if (Equals(this.visualMinimum, value))
                    return;

                this.visualMinimum = value;

                // IsWithConstraints reads both bounds, so each bound setter notifies it.
                this.NotifyOfPropertyChange(nameof(this.IsWithConstraints));
                this.NotifyOfPropertyChange(nameof(this.VisualMinimum));
            }
        }

        public double? VisualMaximum
        {
            get => this.visualMaximum;
            set
            {
                if (Equals(this.visualMaximum, value))
                    return;

                this.visualMaximum = value;

                this.NotifyOfPropertyChange(nameof(this.IsWithConstraints));
                this.NotifyOfPropertyChange(nameof(this.VisualMaximum));
            }
        }

        [JsonIgnore]
        public string ProductSite => this.MaterialTypedId.IsProduct() ? (this.Object as ListProduct)?.SiteDescription : null;

        [JsonIgnore]
        public string ProductCustomer => this.MaterialTypedId.IsProduct() ? (this.Object as ListProduct)?.CustomerDescription : null;

        /// <summary>
        /// Only presence counts, not the value. VisualMinimum 0 with VisualMaximum null still gives
        /// true.
        /// </summary>
        [JsonIgnore] 
        public bool IsWithConstraints => this.VisualMinimum.HasValue || this.VisualMaximum.HasValue;

        /// <summary>
        /// Null counts as 0, so null, 0 or a negative quantity gives false, and 0.5 gives true.
        /// </summary>
        [JsonIgnore] 
        public bool Available => (this.AvailableQuantity ?? 0) > 0;

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => this.rowColor;
            set
            {
                if (Equals(this.rowColor, value))
                    return;

                this.rowColor = value;
                this.NotifyOfPropertyChange(nameof(this.RowColor));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => this.alternateRowColor;
            set
            {
                if (Equals(this.alternateRowColor, value))
                    return;

                this.alternateRowColor = value;
                this.NotifyOfPropertyChange(nameof(this.AlternateRowColor));
            }
        }
    }
}

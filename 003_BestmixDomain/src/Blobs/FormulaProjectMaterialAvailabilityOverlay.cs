/*
 * Records whether a material is available at a site, optionally narrowed to one dimension, as a
 * blob value serialized with short JSON property names. Its identity is a domain key built from
 * Id, MaterialTypeName, SiteId and, only when present, DimensionId. Each key setter returns early
 * when the value is unchanged; otherwise it stores the value and notifies changes for DomainKey
 * and for every lookup derived from that field. IsAvailable is not part of the key, and its setter
 * notifies the derived availability name and enum instead. The typed id, material, site, dimension
 * and availability lookups are recomputed on each read and excluded from JSON.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectMaterialAvailabilityOverlay : BlobValue
    {
        private int _id;
        private string _MaterialTypeName;
        private int _siteId;
        private int? _dimensionId;
        private bool _IsAvailable;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Two branches mean an overlay without a dimension gets a three-part key rather
                // than one with a null fourth part, so Id 5 at site 2 with no dimension and the
                // same entry with dimension 7 produce different keys.
                if (this.DimensionId.HasValue)
                    return OverwritableObject.CreateDomainKey(this.Id, this.MaterialTypeName, this.SiteId, this.DimensionId);
                return OverwritableObject.CreateDomainKey(this.Id, this.MaterialTypeName, this.SiteId);
            }
        }

        /// <summary>
        /// Used by JSON deserialization, which fills the fields through the JsonProperty-named
        /// setters, so change notifications fire while loading.
        /// </summary>
        [JsonConstructor]
        public FormulaProjectMaterialAvailabilityOverlay()
        {
        }

        public FormulaProjectMaterialAvailabilityOverlay(
          NorrorelTypedId materialTypedId,
          int siteId,
          int? dimensionId,
          bool isAvailable)
        {
            // The typed id is split into its numeric Id and type name; going through the setters
            // raises notifications even during construction.
            this.Id = materialTypedId.Id;
            this.MaterialTypeName = materialTypedId.DomainTypeName;
            this.SiteId = siteId;
            this.DimensionId = dimensionId;
            this.IsAvailable = isAvailable;
        }

        /// <summary>
        /// Availability defaults to false, which maps to the NotAvailable name below.
        /// </summary>
        public FormulaProjectMaterialAvailabilityOverlay(
          NorrorelTypedId materialTypedId,
          int siteId,
          int? dimensionId)
          : this(materialTypedId, siteId, dimensionId, false)
        {
        }

        /// <summary>
        /// Takes the type name before the id, unlike the typed-id constructors, and leaves
        /// IsAvailable false; the collection's Find uses it to build a probe whose DomainKey
        /// matches stored entries.
        /// </summary>
        public FormulaProjectMaterialAvailabilityOverlay(
          string materialTypeName,
          int id,
          int siteId,
          int? dimensionId)
        {
            this.Id = id;
            this.MaterialTypeName = materialTypeName;
            this.SiteId = siteId;
            this.DimensionId = dimensionId;
        }

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get => this._id;
            set
            {
                // Skipping equal values avoids notifications that would otherwise report a key
                // change that did not happen.
                if (this._id == value)
                    return;
                this._id = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(Material));
                this.NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            get => this._MaterialTypeName;
            set
            {
                // Ordinal comparison counts a change of letter case as a change, so it alters the
                // domain key and the derived lookups.
                if (string.Equals(this._MaterialTypeName, value, StringComparison.Ordinal))
                    return;
                this._MaterialTypeName = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(MaterialType));
                this.NotifyOfPropertyChange(nameof(Material));
                this.NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Rebuilt from the current name and Id on every read, so it follows later changes to
        /// either field.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.MaterialTypeName, new int?(this.Id));

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(this.MaterialTypeName);

        /// <summary>
        /// The cast yields null when the looked-up object does not implement IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => this.GetListObject(this.MaterialType, new int?(this.Id)) as IMaterial;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Site")]
        [JsonProperty("SI")]
        public int SiteId
        {
            get => this._siteId;
            set
            {
                if (this._siteId == value)
                    return;
                this._siteId = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Site));
                this.NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Site")]
        public ListSite Site => this.GetListObject<ListSite>(new int?(this.SiteId), true);

        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Dimension")]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get => this._dimensionId;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so switching between dimensional and non-dimensional entries
                // notifies.
                if (Nullable.Equals(this._dimensionId, value))
                    return;
                this._dimensionId = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Dimension));
                this.NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Dimension")]
        public ListDimension Dimension => this.GetListObject<ListDimension>(this.DimensionId, true);

        /// <summary>Material is available for the site</summary>
        [DatabaseField]
        [JsonProperty("A")]
        public bool IsAvailable
        {
            get => this._IsAvailable;
            set
            {
                if (this._IsAvailable == value)
                    return;
                this._IsAvailable = value;
                this.NotifyOfPropertyChange(nameof(MaterialAvailabilityName));
                this.NotifyOfPropertyChange(nameof(MaterialAvailability));
                this.NotifyOfPropertyChange(nameof(IsAvailable));
            }
        }

        /// <summary>
        /// Maps true to the Available name and false to the NotAvailable name; the enum below is
        /// resolved from this string.
        /// </summary>
        [JsonIgnore]
        public string MaterialAvailabilityName => !this.IsAvailable ? BestmixMaterialAvailability.NotAvailable.Name : BestmixMaterialAvailability.Available.Name;

        /// <summary>
        /// Round-trips through the name, so the result depends on GetByName resolving the name
        /// chosen above.
        /// </summary>
        [JsonIgnore]
        public BestmixMaterialAvailability MaterialAvailability => BestmixMaterialAvailability.GetByName(this.MaterialAvailabilityName);
    }
}

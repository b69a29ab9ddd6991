using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;

using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Packaging;

using Newtonsoft.Json;

using System;

namespace Bestmix.Domain.Blobs.Packaging
{
    /// <summary>
    /// Domain blob value
    /// </summary>
    public class PackagingGroupMaterialValue : ChildDomainObject
    {

		private int packagingGroupId;
		/// <summary>
		/// Gets or sets the packaging group identifier.
		/// </summary>
		/// <value>
		/// The packaging group identifier.
		/// </value>
		/// <remarks>This id is also already transported in the parent</remarks>
    	public int PackagingGroupId
    	{
    		get { return packagingGroupId; }
    		set
    		{
    			if (packagingGroupId == value) 
    			{
    				return;
    			}

    			packagingGroupId = value;

                // IsNew is computed from this id, so it is notified along with the id.
                NotifyOfPropertyChange(nameof(IsNew));
                NotifyOfPropertyChange(nameof(PackagingGroupId));
    		}
    	}

        /// <summary>
        /// Gets a value indicating whether this instance is new if the packagingGroup id is the same.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is new; otherwise, <c>false</c>.
        /// </value>
		[JsonIgnore]
        public override bool IsNew
        {
			// Zero is the marker for "not yet saved under a group". MarkAsSaved and MarkAsNew both
			// rely on it.
			get { return PackagingGroupId == 0; }
        }

		private bool shouldBeDeleted;
		/// <summary>
		/// Gets or sets a value indicating whether this instance should be deleted.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance should be deleted; otherwise, <c>false</c>.
		/// </value>
		[JsonProperty("SBD")]
    	public bool ShouldBeDeleted
    	{
    		get { return shouldBeDeleted; }
    		set
    		{
    			if (shouldBeDeleted == value) 
    			{
    				return;
    			}

    			shouldBeDeleted = value;

    			// IsDeleted only mirrors ShouldBeDeleted, so both are announced together.
    			NotifyOfPropertyChange(nameof(IsDeleted));
                NotifyOfPropertyChange(nameof(ShouldBeDeleted));
    		}
    	}

        /// <summary>
        /// Gets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
		[JsonIgnore]
        public override bool IsDeleted
        {
			// This is soft deletion: the value stays in the collection with a flag set until it is
			// saved.
			get { return ShouldBeDeleted; }
        }

        /// <summary>
        /// The quantity differs from its saved copy.
        /// </summary>
        [JsonIgnore]
        public override bool IsDirty => !Nullable.Equals(Quantity, QuantityInDb);

        /// <summary>
        /// Marks as deleted.
        /// </summary>
        public override void MarkAsDeleted()
        {
            ShouldBeDeleted = true;
        }

        /// <summary>
        /// Marks as saved.
        /// </summary>
		/// <param name = "parentId">The parent identifier.</param>
        public override void MarkAsSaved(int parentId)
        {
            // The deleted check comes first. A deleted row is reset to a new state with no stored
            // quantity, even if it is also dirty.
            if (IsDeleted)
            {
                PackagingGroupId = 0;
                QuantityInDb = null;
            } else if (IsDirty || IsNew)
            {
				// On save, a row that is new or changed takes the parent id and remembers the
				// quantity just written. After that, Quantity equals QuantityInDb.
				PackagingGroupId = parentId;
                QuantityInDb = Quantity;
            }
        }

        /// <summary>
        /// Marks as new.
        /// </summary>
        public override void MarkAsNew()
        {
            // The stored quantity and the group id are cleared, so the row reads as new and is
            // written again on the next save.
            QuantityInDb = null;
            PackagingGroupId = 0;
        }

        private double? quantityInDb;
        /// <summary>
        /// Gets or sets the quantity in database.
        /// </summary>
        /// <value>
        /// The quantity in database.
        /// </value>
        [JsonProperty("DBQ")]
        public double? QuantityInDb
        {
            get { return quantityInDb; }
            set
            {
                if (Nullable.Equals(quantityInDb, value))
                {
                    return;
                }

                quantityInDb = value;

                // IsDirty depends on this stored snapshot, so it is notified when the snapshot
                // changes.
                NotifyOfPropertyChange(nameof(IsDirty));
                NotifyOfPropertyChange(nameof(QuantityInDb));
            }
        }

		private int packagingMaterialId;
		/// <summary>
		/// Gets or sets the material key.
		/// </summary>
		/// <value>
		/// The material key.
		/// </value>
		[DomainKeyField(1)]
		[JsonProperty("ID")]
		[DatabaseField]
    	public int PackagingMaterialId
    	{
    		get { return packagingMaterialId; }
    		set
    		{
    			if (packagingMaterialId == value) 
    			{
    				return;
    			}

    			packagingMaterialId = value;

    			// PackagingMaterial, MaterialTypedId and DomainKey are all computed from this id,
    			// so each one is notified.
    			NotifyOfPropertyChange("PackagingMaterial");
    			NotifyOfPropertyChange(nameof(MaterialTypedId));
    			NotifyOfPropertyChange(nameof(DomainKey));
    			NotifyOfPropertyChange(nameof(PackagingMaterialId));
    		}
    	}

        /// <summary>
        /// Gets the Packaging material.
        /// </summary>
        /// <value>
        /// The Packaging material.
        /// </value>
		[JsonIgnore]
        public ListPackagingMaterial PackagingMaterial
        {
			get
			{
				return GetListObject<ListPackagingMaterial>(PackagingMaterialId);
			}
		}

		/// <summary>
		/// Gets the domain key.
		/// </summary>
		/// <value>
		/// The domain key.
		/// </value>
		[JsonIgnore]
		public override string DomainKey
		{
			get { return OverwritableObject.CreateDomainKey(PackagingMaterialId); }
		}
		/// <summary>
		/// Gets the material typed id.
		/// </summary>
		/// <value>
		/// The material typed id.
		/// </value>
		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId
		{
			// PackagingMaterial is used with no null check. An id that finds no list object leads
			// to a failure here.
			get { return NorrorelTypedId.Create(PackagingMaterial.GetMappedDomainType().Name, PackagingMaterialId); }
		}

        private double? quantity;
        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
		[DatabaseField]
		[JsonProperty("Q")]
        public double? Quantity
        {
            get { return quantity; }
            set
            {
                if (Nullable.Equals(quantity, value))
                {
                    return;
                }

                quantity = value;

                // Changing Quantity can make the row dirty compared with QuantityInDb.
                NotifyOfPropertyChange(nameof(IsDirty));
                NotifyOfPropertyChange(nameof(Quantity));
            }
        }

        /// <summary>
        /// Weight, TotalWeight and MeasureDescription are not marked as database fields or JSON
        /// properties.
        /// </summary>
        private double? weight;
        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        /// <value>
        /// The weight.
        /// </value>
        public double? Weight {
            get { return weight; }
            set
            {
                if (Nullable.Equals(weight, value))
                {
                    return;
                }

                weight = value;

                NotifyOfPropertyChange();
            }
        }

        private double? totalWeight;
        /// <summary>
        /// Gets or sets the total weight.
        /// </summary>
        /// <value>
        /// The total weight.
        /// </value>
        public double? TotalWeight {
            get { return totalWeight; }
            set
            {
                if (Nullable.Equals(totalWeight, value))
                {
                    return;
                }

                totalWeight = value;

                NotifyOfPropertyChange();
            }
        }

        private string measureDescription;
        /// <summary>
        /// Gets or sets the measure description.
        /// </summary>
        /// <value>
        /// The measure description.
        /// </value>
        public string MeasureDescription {
            get { return measureDescription; }
            set
            {
                if (measureDescription == value)
                {
                    return;
                }

                measureDescription = value;

                NotifyOfPropertyChange();
            }
        }
    }
}

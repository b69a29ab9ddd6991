/*
 * Represents one selected claim as a blob value that can sit in a tree. ClaimId is the single
 * stored key, and it also serves as Id, EntityId, HierarchicalId and the source of DomainKey.
 * ParentId and SiblingPosition place the entry among others, and Sequence orders it in a list. The
 * referenced claim and its parent are looked up through GetListObject on every read, so they
 * always follow ClaimId and ParentId. Setters return early on an unchanged value; otherwise they
 * call NotifyOfPropertyChange for each property derived from the changed field.
 */
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    public class ClaimSelectionValue : BlobValue, IDisplayHierarchical, IHasDisplayToken, IHasImage, IHasSequence
    {
        private int claimId = 0;
        private int sequence = 0;
        private int? parentId = null;
        private int siblingPosition = 0;
        /// <summary>
        /// This field has no DatabaseField attribute and CustomDisplayValue is JsonIgnore, so the
        /// value only lives on the in-memory instance.
        /// </summary>
        private string customDisplayValue = null;
        
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(ClaimId);
            }
        }
        
        /// <summary>
        /// Serialized under the short name "Id". The attributes mark it as this type's first and
        /// only domain-key field.
        /// </summary>
        [JsonProperty("Id")]
        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [AlwaysAvailableField]
        [DomainKeyField(1)]
        [FieldToken("Field_Claim")]
        public int ClaimId
        {
            get
            {
                return this.claimId;
            }
            set
            {
                if (this.claimId == value)
                {
                    return;
                }
                // The notifications that follow cover each property computed from ClaimId, so the
                // key, the claim, the ids and the display text refresh together.
                this.claimId = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Claim");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("EntityId");
                this.NotifyOfPropertyChange("HierarchicalId");
                this.NotifyOfPropertyChange("Id");
                this.NotifyOfPropertyChange("ClaimId");
            }
        }

        [JsonIgnore]
        public ListClaim Claim
        {
            get
            {
                // Resolved from ClaimId on each read rather than cached, so the result changes as
                // soon as ClaimId does.
                return this.GetListObject<ListClaim>(ClaimId, true);
            }
        }
        
        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get
            {
                return this.sequence;
            }
            set
            {
                if (this.sequence == value)
                {
                    return;
                }
                this.sequence = value;
                this.NotifyOfPropertyChange("Sequence");
            }
        }
        
        [JsonIgnore]
        public int EntityId
        {
            get
            {
                return ClaimId;
            }
        }
        
        [JsonIgnore]
        public int HierarchicalId
        {
            get
            {
                return ClaimId;
            }
        }

        [JsonProperty("PId")]
        [DatabaseField]
        [AlwaysAvailableField]
        public int? ParentId
        {
            get
            {
                return this.parentId;
            }
            set
            {
                if (this.parentId == value)
                {
                    return;
                }
                this.parentId = value;
                this.NotifyOfPropertyChange("ParentClaim");
                this.NotifyOfPropertyChange("ParentId");
            }
        }

        [JsonIgnore]
        public ListClaim ParentClaim
        {
            get
            {
                // ParentId may be null for an entry with no parent, and it is passed to
                // GetListObject as is.
                return this.GetListObject<ListClaim>(ParentId, true);
            }
        }
        
        [JsonProperty("Sib")]
        [DatabaseField]
        [AlwaysAvailableField]
        public int SiblingPosition
        {
            get
            {
                return this.siblingPosition;
            }
            set
            {
                if (this.siblingPosition == value)
                {
                    return;
                }
                this.siblingPosition = value;
                this.NotifyOfPropertyChange("SiblingPosition");
            }
        }
        
		[JsonIgnore]
		public NorrorelImage Image
		{
			// Every instance reports the same claim image, whatever its data.
			get { return BestmixImage.Claim; }
		}

        [JsonIgnore]
        public int Id
        {
            get
            {
                return ClaimId;
            }

            set
            {
                if (this.Id == value)
                {
                    return;
                }
                // Delegates to ClaimId, so Id and ClaimId can never differ, and the ClaimId setter
                // already emits the related notifications.
                ClaimId = value;
                this.NotifyOfPropertyChange("Id");
            }
        }
 
        /// <summary>
        ///     Returns the custom display value, or else the claim's description or a 'No description' - text if the description is empty.
        /// </summary>
        /// <returns>The text data under property <see cref="DisplayValue" />.</returns>
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // Any non-null CustomDisplayValue wins. Only null falls back to the looked-up
                // claim's DescriptionOrNoDescription.
                return this.CustomDisplayValue ?? Claim.DescriptionOrNoDescription;
            }
        }

        [JsonIgnore]
		public string CustomDisplayValue
		{
			get
			{
				return this.customDisplayValue;
			}
			set
			{
				// string.Equals treats two nulls as equal, so clearing an already cleared value
				// raises nothing.
				if (string.Equals(this.customDisplayValue, value))
				{
					return;
				}
				this.customDisplayValue = value;
				// DisplayValue is notified because it reads this field.
				this.NotifyOfPropertyChange("DisplayValue");
				this.NotifyOfPropertyChange("CustomDisplayValue");
			}
		}


        public override string ToString()
        {
            // Yields the same text as DisplayValue in both cases.
            return this.CustomDisplayValue ?? this.DisplayValue;
        }
    }
}

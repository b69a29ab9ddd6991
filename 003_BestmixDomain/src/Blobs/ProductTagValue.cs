/*
 * Represents one link between a product and a tag as a child domain object whose key is the pair
 * ProductId, TagId. Its persistence state comes from two plain flags rather than the base class:
 * NewValue supplies IsNew, RemoveProductLink supplies IsDeleted, and IsDirty is always false.
 * Because of this, the base mark calls are inert and only MarkAsSaved changes state.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Blobs
{
	public class ProductTagValue : ChildDomainObject
	{
		private Int32 productId;
		private Int32 tagId;
		private Boolean newValue;
		private Boolean removeProductLink;

		[DomainKeyField(1)]
		[ProtectedField]
		[RequiredField]
		[ForeignKeyId("Product", NorrorelForeignKeyDeleteAction.LeaveForeignKeyValueAsIs)]
		public Int32 ProductId
		{
			get
			{
				return productId;
			}

			set
			{
				if (productId == value)
					return;

				productId = value;
				// DomainKey and Product are computed from ProductId, so their listeners are told
				// as well; the early return above keeps an unchanged value from raising any of
				// these notifications.
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Product);
				NotifyOfPropertyChange(() => ProductId);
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

		[DomainKeyField(2)]
		[ProtectedField]
		[RequiredField]
		public Int32 TagId
		{
			get
			{
				return tagId;
			}

			set
			{
				if (tagId == value)
					return;

				tagId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Tag);
				NotifyOfPropertyChange(() => TagId);
			}
		}

		[JsonIgnore]
		public ListTag Tag
		{
			get
			{
				return GetListObject<ListTag>(TagId, true);
			}
		}

		[JsonIgnore]
		public override Boolean IsNew
		{
			get
			{
				// IsNew mirrors NewValue, which is why the NewValue setter also raises IsNew.
				return NewValue;
			}
		}

		public Boolean NewValue
		{
			get
			{
				return newValue;
			}

			set
			{
				if (newValue == value)
					return;

				newValue = value;
				NotifyOfPropertyChange(() => IsNew);
				NotifyOfPropertyChange(() => NewValue);
			}
		}

		[JsonIgnore]
		public override Boolean IsDeleted
		{
			get
			{
				return RemoveProductLink;
			}
		}

		public Boolean RemoveProductLink
		{
			get
			{
				return removeProductLink;
			}

			set
			{
				if (removeProductLink == value)
					return;

				removeProductLink = value;
				NotifyOfPropertyChange(() => IsDeleted);
				NotifyOfPropertyChange(() => RemoveProductLink);
			}
		}

		[JsonIgnore]
		public override Boolean IsDirty
		{
			get
			{
				// Always false, so a pending change can only show through NewValue or
				// RemoveProductLink.
				return false;
			}
		}

		/// <summary>
		/// Deletion state is read only from RemoveProductLink, so this override leaves it
		/// unchanged.
		/// </summary>
		public override void MarkAsDeleted()
		{
			// Do nothing
		}

		public override void MarkAsNew()
		{
			// Do nothing
		}

        public override void MarkAsSaved(Int32 parentId)
        {
            // Clears only the new flag; parentId is not used and RemoveProductLink keeps its
            // value.
            NewValue = false;
        }

        [JsonIgnore]
		public override String DomainKey
		{
			get
			{
				// The key is built from both ids in the order of their DomainKeyField indices, for
				// example product 5 and tag 3 give CreateDomainKey(5, 3).
				return CreateDomainKey(ProductId, TagId);
			}
		}
	}
}

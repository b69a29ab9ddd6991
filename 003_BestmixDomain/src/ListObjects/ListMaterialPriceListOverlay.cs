/*
 * Serves as the base for price list overlays that tie a material price list to a site and a
 * customer id, where -1 marks an overlay for no specific customer. The three ids together form the
 * domain key. The price list, site and customer are resolved from them on each read to build the
 * display text and image. Subclasses supply the security key and the relation text. Creator and
 * modifier names become user names when a matching user entry exists.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
	public abstract class ListMaterialPriceListOverlay<TOverlay> : ListObject<TOverlay>, IOverlay, IHasCustomer, IHasSite where TOverlay : MaterialPriceListOverlay
	{
		#region Domain properties

		private int _MaterialPriceListId;
		public int MaterialPriceListId
		{
			get => _MaterialPriceListId;
			set
			{
				if (_MaterialPriceListId == value)
				{
					return;
				}

				_MaterialPriceListId = value;
				// Domain key and display text are built from this id, so they are notified before
				// the id itself.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(MaterialPriceList));
				NotifyOfPropertyChange(nameof(DisplayValue));
				NotifyOfPropertyChange(nameof(MaterialPriceListId));
			}
		}

		private int _SiteId;
		public int SiteId
		{
			get => _SiteId;
			set
			{
				if (_SiteId == value)
				{
					return;
				}

				_SiteId = value;
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Site));
				NotifyOfPropertyChange(nameof(DisplayValue));
				NotifyOfPropertyChange(nameof(SiteId));
			}
		}


		private int _CustomerId;
		public int CustomerId
		{
			get => _CustomerId;
			set
			{
				if (_CustomerId == value)
				{
					return;
				}

				_CustomerId = value;
				// Customer id also selects the image, so Image is notified along with the key and
				// texts.
				NotifyOfPropertyChange(nameof(DisplayValue));
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Image));
				NotifyOfPropertyChange(nameof(Customer));
				NotifyOfPropertyChange(nameof(CustomerId));
			}
		}

		#endregion Domain properties

		#region Property converter

		[JsonIgnore]
		public override string DisplayValue
		{
			get
			{
				// The site part is always included; the customer label and description are added
				// only when the id is not -1.
				return MaterialPriceList.Code + " - " + MaterialPriceList.DescriptionOrNoDescription + " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription
					   + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
			}
		}

		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(MaterialPriceListId, SiteId, CustomerId);

		/// <summary>
		/// An explicit OverrideImage wins; otherwise -1 picks the site price image and any other
		/// customer id picks the customer price image.
		/// </summary>
		[JsonIgnore]
		public override NorrorelImage Image => OverrideImage ?? (CustomerId == -1
			   ? BestmixImage.SitePrice
			   : BestmixImage.CustomerPrice);

		[JsonIgnore]
		public ListMaterialPriceList MaterialPriceList => GetListObject<ListMaterialPriceList>(MaterialPriceListId);

		[JsonIgnore]
		public ListSite Site => GetListObject<ListSite>(SiteId);

		[JsonIgnore]
		public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

		[JsonIgnore]
		public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

		[JsonIgnore]
		public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

		#endregion Property converter
	}
}

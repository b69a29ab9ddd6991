using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// Bevat de kosten voor een site
	/// </summary>
	public class ContractSiteCost : BlobValue
	{
		/// <summary>
		/// The site id alone is the domain key, so one cost entry per site.
		/// </summary>
		private int _siteId;
		private double? _cost;
		private double? _visualCost;
		
		/// <summary>
		/// Unieke domeinsleutel voor het item.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(SiteId);

		/// <summary>
		/// Site
		/// </summary>
		[DomainKeyField(1)]
		[ProtectedField]
		[JsonProperty("SiteId")]
		[RequiredField]
		[DatabaseField]
		public int SiteId
		{
			get { return _siteId; }
			set
			{
				if (_siteId == value)
				{
					return;
				}
				_siteId = value;

				// DomainKey and Site derive from the id and are raised with it.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(() => Site );
				NotifyOfPropertyChange(() => SiteId );
			}
		}

		/// <summary>
		/// Site
		/// </summary>
		[JsonIgnore]
		[Norrorel.Framework.Attributes.FieldToken("Field_Site")]
		public ListSite Site => GetListObject<ListSite>(SiteId);

		/// <summary>
		/// Kosten voor de site
		/// </summary>
		[JsonProperty("Cost")]
		[DatabaseField]
		public double? Cost
		{
			get { return _cost; }
			set
			{
				if (_cost == value)
				{
					return;
				}
				_cost = value;
				
				NotifyOfPropertyChange( () => Cost );
			}
		}

		/// <summary>
		/// Kosten voor de site
		/// </summary>
		public double? VisualCost
		{
			get { return _visualCost; }
			set
			{
				if (_visualCost == value)
				{
					return;
				}
				_visualCost = value;
				
				NotifyOfPropertyChange( () => VisualCost );
			}
		}
	}
}

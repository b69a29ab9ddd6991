/*
 * Holds a contract's price data: a currency id resolved to a list unit, a price, a display price
 * and a per-site cost collection. VisualPriceForSite combines VisualPrice with the VisualCost of
 * the site's entry in Costs.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// Prijsgegevens van een contract
	/// </summary>
	public sealed class ContractPriceData : BlobObject
	{
        #region Fields

        private int? _currency;
        private double? _price;
		private double? _visualPrice;
		private ContractSiteCostCollection _costs;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Currency
        /// </summary>
        [JsonProperty("CurId")]
        [DatabaseField]
        public int? CurrencyId
        {
            get { return _currency; }
            set
            {
                if (_currency == value)
                {
                    return;
                }
                _currency = value;

                // Currency is looked up from CurrencyId, so it is announced together with the id.
                NotifyOfPropertyChange(() => Currency);
                NotifyOfPropertyChange(() => CurrencyId);
			}
		}

		/// <summary>
		/// Currency
		/// </summary>
		[JsonIgnore]
		public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);

		/// <summary>
		/// Optimalisatieprijs voor een diervoederblend
		/// </summary>
		[JsonProperty("Price")]
        [DatabaseField]
        public double? Price
        {
            get { return _price; }
            set
            {
                if (_price == value)
                {
                    return;
                }
                _price = value;

                NotifyOfPropertyChange(() => Price);
			}
		}

		/// <summary>
		/// Optimalisatieprijs voor een diervoederblend
		/// </summary>
		public double? VisualPrice
		{
			get { return _visualPrice; }
			set
			{
				if (_visualPrice == value)
				{
					return;
				}
				_visualPrice = value;
				
				NotifyOfPropertyChange( () => VisualPrice );
			}
		}

		/// <summary>
		/// Kosten per service locatie.
		/// </summary>
		[JsonProperty("Costs")]
		[DatabaseField]
		public ContractSiteCostCollection Costs
        {
			get { return _costs; }
			set
			{
				if (_costs == value)
				{
					return;
				}
				_costs = value;
				
				NotifyOfPropertyChange( () => Costs );
			}
		}

        #endregion Properties

        #region Constructor
        public ContractPriceData():base()
        {
            // Costs starts as an empty collection so that a fresh instance works with
            // VisualPriceForSite, which calls Costs.Find without a null check.
            Costs = new ContractSiteCostCollection();
        }

		#endregion Constructor

		/// <summary>
		/// Adds VisualPrice to the site's VisualCost and counts each missing part as 0. VisualPrice
		/// 10 with a site entry whose VisualCost is 2.5 gives 12.5. VisualPrice 10 with Find
		/// returning null for the site gives 10. Both missing gives 0.
		/// </summary>
		public double VisualPriceForSite(int siteId)
		{
			return this.VisualPrice.GetValueOrDefault() + (this.Costs.Find(siteId)?.VisualCost).GetValueOrDefault();
		}
	}
}

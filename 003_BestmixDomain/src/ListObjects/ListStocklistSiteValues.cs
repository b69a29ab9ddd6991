/*
 * Holds the per-site values of one stock list as a list item identified by the pair of stock list
 * id and site id. Both ids resolve to their list objects on demand, and the display text is built
 * from those lookups. For that reason each id setter re-announces the key, its looked-up object
 * and the display text. No security key is computed; each instance reports the framework's none
 * constant.
 */
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListStocklistSiteValues : ListObject<StocklistSiteValues>
    {
        private int _stocklistId;
        private int _siteId;

        /// <summary>
        /// Both ids go into the key, so entries for the same stock list on different sites, or for
        /// different stock lists on one site, get different keys.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(this.StocklistId, this.SiteId);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // Unlike ListStocklist, no folder or customer feeds the security key here.
                return Norrorel.Framework.Constants.SECURITYKEYNONE;
            }
        }

        public int StocklistId
        {
            get
            {
                return this._stocklistId;
            }
            set
            {
                if (this._stocklistId == value)
                {
                    return;
                }

                this._stocklistId = value;

                NotifyOfPropertyChange(nameof(this.DomainKey));
                // Stocklist and DisplayValue are read through this id, so they must refresh with
                // it.
                NotifyOfPropertyChange(nameof(this.Stocklist));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListStocklist Stocklist
        {
            get
            {
                return this.GetListObject<ListStocklist>(this.StocklistId);
            }
        }

        public int SiteId
        {
            get
            {
                return this._siteId;
            }
            set
            {
                if (this._siteId == value)
                {
                    return;
                }

                this._siteId = value;

                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.Site));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListSite Site
        {
            get
            {
                return this.GetListObject<ListSite>(this.SiteId);
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The null-conditional lookups leave a segment empty when an id does not resolve.
                // For example, an unknown site makes the text end with the translated site label
                // and a space.
                return $"{this.Stocklist?.Code} - {this.Stocklist?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {this.Site?.DescriptionOrNoDescription}";
            }
        }
    }
}

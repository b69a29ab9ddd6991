/*
 * Holds one row of a product price report, keyed by a product id and a price list id, with current
 * and historical prices, an inclusion rate, version text and a validity range. Each setter ignores
 * a value equal to the stored one and otherwise raises property-change notifications. The id
 * setters also notify the derived DomainKey and the looked-up Product or IngredientPricelist that
 * depend on them. Both price getters check the current permission set on every read, so the stored
 * prices stay in the row while readers without price rights see null.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Security;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportProductPricesRow : BlobValue
    {
        #region DomainKey

        /// <summary>
        /// Built from ProductId then PricelistId, matching DomainKeyField order 1 and 2, and
        /// recomputed on each read, so it changes whenever either id changes.
        /// </summary>
        public override string DomainKey
        {
            get { return CreateDomainKey(ProductId, PricelistId); }
        }

        #endregion

        #region ProductId

        private int _productId;

        [DomainKeyField(1)]
        public int ProductId
        {
            get { return _productId; }
            set
            {
                if (_productId == value)
                {
                    return;
                }

                _productId = value;
                // DomainKey is derived from this id, so listeners must hear that it changed too,
                // not just ProductId.
                NotifyOfPropertyChange("DomainKey");

                // Product
                NotifyOfPropertyChange("Product");
                NotifyOfPropertyChange("ProductId");
            }
        }

        // not part of the domain key!
        [JsonIgnore]
        public ListProduct Product
        {
            // Resolved from ProductId through GetListObject on every read rather than stored, and
            // left out of JSON, so only the id is serialized; this is why the ProductId setter
            // notifies Product.
            get { return GetListObject<ListProduct>(ProductId, true); }
        }

        #endregion

        #region PricelistId

        private int _pricelistId;

        [DomainKeyField(2)]
        public int PricelistId
        {
            get { return _pricelistId; }
            set
            {
                if (_pricelistId == value)
                {
                    return;
                }

                _pricelistId = value;
                // The key and the looked-up price list both follow this id, so both are notified
                // along with PricelistId.
                NotifyOfPropertyChange("DomainKey");

                // IngredientPricelist
                NotifyOfPropertyChange("IngredientPricelist");
                NotifyOfPropertyChange("PricelistId");
            }
        }

        // not part of the domain key!
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist
        {
            // Like Product, this is looked up from the id on each read and is not serialized.
            get { return GetListObject<ListIngredientPricelist>(PricelistId, true); }
        }

        #endregion
        
        #region ProductPrice

        private double? _productPrice;

        public double? ProductPrice
        {
            // PermissionSet.Current is checked per read, so the same row shows or hides the price
            // depending on who reads it; the backing field is never cleared. Newtonsoft serializes
            // through this getter, so a user without price rights gets null in the JSON.
            get
            {
                // Prices are hidden for users who are not allowed to see prices.
                return PermissionSet.Current.ShowPrices ? _productPrice : null;
            }
            set
            {
                // Compares against the backing field, not the masked getter, so a price can still
                // be set and notified while ShowPrices is false; setting 2.5 when 2.5 is stored
                // raises nothing, and null over null is also treated as equal.
                if (_productPrice == value)
                {
                    return;
                }

                _productPrice = value;
                NotifyOfPropertyChange("ProductPrice");
            }
        }

        #endregion

        #region HistoricalPrice

        private double? _historicalPrice;

        public double? HistoricalPrice
        {
            get
            {
                // Prices are hidden for users who are not allowed to see prices.
                return PermissionSet.Current.ShowPrices ? _historicalPrice : null;
            }
            set
            {
                // Same rule as ProductPrice: compared against the unmasked field, so writes work
                // whatever the reader's price rights.
                if (_historicalPrice == value)
                {
                    return;
                }

                _historicalPrice = value;
                NotifyOfPropertyChange("HistoricalPrice");
            }
        }

        #endregion

        #region InclusionRate

        private double? _inclusionRate;

        public double? InclusionRate
        {
            get { return _inclusionRate; }
            set
            {
                if (_inclusionRate == value)
                {
                    return;
                }

                _inclusionRate = value;
                NotifyOfPropertyChange("InclusionRate");
            }
        }

        #endregion
        
        #region VersionInformation

        private MultiLanguageText _versionInformation;

        public MultiLanguageText VersionInformation
        {
            get { return _versionInformation; }
            set
            {
                if (_versionInformation == value)
                {
                    return;
                }

                _versionInformation = value;
                NotifyOfPropertyChange("VersionInformation");
            }
        }

        #endregion

        #region ValidFrom

        private DateTime? _validFrom;

        public DateTime? ValidFrom
        {
            get { return _validFrom; }
            set
            {
                if (_validFrom == value)
                {
                    return;
                }

                // No check ties ValidFrom to ValidTill; either may be null or set in any order.
                _validFrom = value;
                NotifyOfPropertyChange("ValidFrom");
            }
        }

        #endregion

        #region ValidTill

        private DateTime? _validTill;

        public DateTime? ValidTill
        {
            get { return _validTill; }
            set
            {
                if (_validTill == value)
                {
                    return;
                }

                _validTill = value;
                NotifyOfPropertyChange("ValidTill");
            }
        }

        #endregion
    }
}

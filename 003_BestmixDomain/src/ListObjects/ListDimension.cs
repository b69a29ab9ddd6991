/*
 * Holds a dimension as a list entry. It has three flags that switch composition constraints,
 * analysis constraints and parameters, and nullable ids that point at pricelists, a forecast and
 * stocklists. Each id setter stores a changed value and notifies both the id and its lookup
 * property, and each lookup resolves the referenced list object from the id on every read, so
 * nothing is cached here. The two multiblend display properties differ: they hold object
 * references directly, are left out of JSON and are not tied to any id.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListDimension : ListObjectWithCodeDescFolder<Dimension> {

[JsonIgnore]
        public override string DomainKey {
            get { return CreateDomainKey(Code); }
        }
[JsonIgnore]
        public override string SecurityKey {
            get { return CreateSecurityKey(FolderId); }
        }
        /// <summary>
        /// This is the first of three independent flags; each setter notifies only its own name
        /// because no other member here reads them.
        /// </summary>
        private bool _UseDimensionCompositionConstraints;
        public bool UseDimensionCompositionConstraints
        {
            get { return _UseDimensionCompositionConstraints; }
            set
            {
                // An equal value returns early, so assigning the current flag again raises no
                // notification.
                if (_UseDimensionCompositionConstraints == value)
                    return;

                _UseDimensionCompositionConstraints = value;
                NotifyOfPropertyChange(nameof(this.UseDimensionCompositionConstraints));
            }
        }
        private bool _UseDimensionAnalysisConstraints;
        public bool UseDimensionAnalysisConstraints
        {
            get { return _UseDimensionAnalysisConstraints; }
            set
            {
                if (_UseDimensionAnalysisConstraints == value)
                    return;

                _UseDimensionAnalysisConstraints = value;
                NotifyOfPropertyChange(nameof(this.UseDimensionAnalysisConstraints));
            }
        }
        private bool _UseDimensionParameters;
        public bool UseDimensionParameters
        {
            get { return _UseDimensionParameters; }
            set
            {
                if (_UseDimensionParameters == value)
                    return;

                _UseDimensionParameters = value;
                NotifyOfPropertyChange(nameof(this.UseDimensionParameters));
            }
        }
        private int? _PricelistId;
        public int? PricelistId
        {
            get { return _PricelistId; }
            set
            {
                // For int?, null == null is true, so setting null twice raises nothing, while a
                // change from 5 to null stores and notifies.
                if (_PricelistId == value)
                    return;

                _PricelistId = value;
                // Pricelist is notified before PricelistId; both change together because the
                // lookup reads this id.
                NotifyOfPropertyChange(nameof(this.Pricelist));
                NotifyOfPropertyChange(nameof(this.PricelistId));
            }
        }
        /// <summary>
        /// JsonIgnore keeps the resolved object out of serialized output, so only PricelistId is
        /// written.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist Pricelist
        {
            get { return GetListObject<ListIngredientPricelist>(PricelistId); }
        }
        private int? _ForecastId;
        public int? ForecastId
        {
            get { return _ForecastId; }
            set
            {
                if (_ForecastId == value)
                    return;

                _ForecastId = value;
                NotifyOfPropertyChange(nameof(this.Forecast));
                NotifyOfPropertyChange(nameof(this.ForecastId));
            }
        }
        [JsonIgnore]
        public ListForecastList Forecast
        {
            get { return GetListObject<ListForecastList>(ForecastId); }
        }
        private int? _StocklistId;
        public int? StocklistId
        {
            get { return _StocklistId; }
            set
            {
                if (_StocklistId == value)
                    return;

                _StocklistId = value;
                NotifyOfPropertyChange(nameof(this.Stocklist));
                NotifyOfPropertyChange(nameof(this.StocklistId));
            }
        }
        [JsonIgnore]
        public ListStocklist Stocklist
        {
            get { return GetListObject<ListStocklist>(StocklistId); }
        }
        private int? _StockPricelistId;
        public int? StockPricelistId
        {
            get { return _StockPricelistId; }
            set
            {
                if (_StockPricelistId == value)
                    return;

                _StockPricelistId = value;
                NotifyOfPropertyChange(nameof(this.StockPricelist));
                NotifyOfPropertyChange(nameof(this.StockPricelistId));
            }
        }
        /// <summary>
        /// StockPricelist and Pricelist share the type ListIngredientPricelist but come from
        /// separate ids, so either can change without the other.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist StockPricelist
        {
            get { return GetListObject<ListIngredientPricelist>(StockPricelistId); }
        }
        /// <summary>
        /// The contract pair mirrors Stocklist and StockPricelist, with ids of its own.
        /// </summary>
        private int? _ContractStocklistId;
        public int? ContractStocklistId
        {
            get { return _ContractStocklistId; }
            set
            {
                if (_ContractStocklistId == value)
                    return;

                _ContractStocklistId = value;
                NotifyOfPropertyChange(nameof(this.ContractStocklist));
                NotifyOfPropertyChange(nameof(this.ContractStocklistId));
            }
        }
        [JsonIgnore]
        public ListStocklist ContractStocklist
        {
            get { return GetListObject<ListStocklist>(ContractStocklistId); }
        }
        private int? _ContractStockPricelistId;
        public int? ContractStockPricelistId
        {
            get { return _ContractStockPricelistId; }
            set
            {
                if (_ContractStockPricelistId == value)
                    return;

                _ContractStockPricelistId = value;
                NotifyOfPropertyChange(nameof(this.ContractStockPricelist));
                NotifyOfPropertyChange(nameof(this.ContractStockPricelistId));
            }
        }
        [JsonIgnore]
        public ListIngredientPricelist ContractStockPricelist
        {
            get { return GetListObject<ListIngredientPricelist>(ContractStockPricelistId); }
        }
        /// <summary>
        /// Unlike the id-based pairs above, this field holds the object itself; setting it leaves
        /// StocklistId untouched, and the property is not written to JSON.
        /// </summary>
        private ListStocklist _MultiblendDisplayStocklist;
        [JsonIgnore]
        public ListStocklist MultiblendDisplayStocklist
        {
            get { return _MultiblendDisplayStocklist; }
            set
            {
                // Equals uses the object's own equality override, or reference equality when there
                // is none; an equal value returns early.
                if (Equals(_MultiblendDisplayStocklist, value))
                    return;

                _MultiblendDisplayStocklist = value;
                NotifyOfPropertyChange(nameof(this.MultiblendDisplayStocklist));
            }
        }
        private ListIngredientPricelist _MultiblendDisplayStockPricelist;
        [JsonIgnore]
        public ListIngredientPricelist MultiblendDisplayStockPricelist
        {
            get { return _MultiblendDisplayStockPricelist; }
            set
            {
                if (Equals(_MultiblendDisplayStockPricelist, value))
                    return;

                _MultiblendDisplayStockPricelist = value;
                NotifyOfPropertyChange(nameof(this.MultiblendDisplayStockPricelist));
            }
        }
    }
}

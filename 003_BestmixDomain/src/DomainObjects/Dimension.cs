/*
 * Describes a dimension, a domain object with a code, description and folder. It carries three
 * on/off switches and six optional references, by id, to price lists, a forecast list and stock
 * lists. Each id property has a read-only companion that resolves the referenced list object
 * through GetListObject. The setter for each id notifies both the companion and the id, so bound
 * views refresh the resolved object as well.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects;

public sealed class Dimension : DomainObjectWithCodeDescFolder
{
    /// <summary>
    /// Computed keys kept out of JSON: the domain key comes from Code and the security key from
    /// FolderId.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    /// <summary>
    /// The three flags are plain stored switches, and nothing in this class reads them.
    /// </summary>
    private bool _useDimensionCompositionConstraints;
    private bool _useDimensionAnalysisConstraints;
    private bool _useDimensionParameters;
    /// <summary>
    /// Nullable ids: null means no list is referenced. Stock and contract-stock price lists share
    /// the ListIngredientPricelist type with PricelistId, but each is resolved independently.
    /// </summary>
    private int? _pricelistId;
    private int? _forecastId;
    private int? _stocklistId;
    private int? _stockPricelistId;
    private int? _contractStocklistId;
    private int? _contractStockPricelistId;

    #region Domain properties
    [DatabaseField]
    [AlwaysAvailableField]
    public bool UseDimensionCompositionConstraints
    {
        get => _useDimensionCompositionConstraints;
        set
        {
            if (_useDimensionCompositionConstraints == value)
            {
                return;
            }

            _useDimensionCompositionConstraints = value;
            NotifyOfPropertyChange(nameof(UseDimensionCompositionConstraints));
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public bool UseDimensionAnalysisConstraints
    {
        get => _useDimensionAnalysisConstraints;
        set
        {
            if (_useDimensionAnalysisConstraints == value)
            {
                return;
            }

            _useDimensionAnalysisConstraints = value;
            NotifyOfPropertyChange(nameof(UseDimensionAnalysisConstraints));
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public bool UseDimensionParameters
    {
        get => _useDimensionParameters;
        set
        {
            if (_useDimensionParameters == value)
            {
                return;
            }

            _useDimensionParameters = value;
            NotifyOfPropertyChange(nameof(UseDimensionParameters));
        }
    }

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_Pricelist))]
    public int? PricelistId
    {
        get => _pricelistId;
        set
        {
            // Nullable Equals treats null and null as equal, so clearing an already-empty
            // reference is a no-op.
            if (_pricelistId.Equals(value))
            {
                return;
            }

            _pricelistId = value;
            // Pricelist is computed from this id, so it is announced as changed along with
            // PricelistId.
            NotifyOfPropertyChange(nameof(Pricelist));
            NotifyOfPropertyChange(nameof(PricelistId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Pricelist))]
    public ListIngredientPricelist Pricelist => GetListObject<ListIngredientPricelist>(PricelistId);

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ForecastList))]
    public int? ForecastId
    {
        get => _forecastId;
        set
        {
            if (_forecastId.Equals(value))
            {
                return;
            }

            _forecastId = value;
            NotifyOfPropertyChange(nameof(Forecast));
            NotifyOfPropertyChange(nameof(ForecastId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ForecastList))]
    public ListForecastList Forecast => GetListObject<ListForecastList>(ForecastId);

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_StockList))]
    public int? StocklistId
    {
        get => _stocklistId;
        set
        {
            if (_stocklistId.Equals(value))
            {
                return;
            }

            _stocklistId = value;
            NotifyOfPropertyChange(nameof(Stocklist));
            NotifyOfPropertyChange(nameof(StocklistId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_StockList))]
    public ListStocklist Stocklist => GetListObject<ListStocklist>(StocklistId);

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_StockPricelist))]
    public int? StockPricelistId
    {
        get => _stockPricelistId;
        set
        {
            if (_stockPricelistId.Equals(value))
            {
                return;
            }

            _stockPricelistId = value;
            NotifyOfPropertyChange(nameof(StockPricelist));
            NotifyOfPropertyChange(nameof(StockPricelistId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_StockPricelist))]
    public ListIngredientPricelist StockPricelist => GetListObject<ListIngredientPricelist>(StockPricelistId);

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ContractStockList))]
    public int? ContractStocklistId
    {
        get => _contractStocklistId;
        set
        {
            if (_contractStocklistId.Equals(value))
            {
                return;
            }

            _contractStocklistId = value;
            NotifyOfPropertyChange(nameof(ContractStocklist));
            NotifyOfPropertyChange(nameof(ContractStocklistId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ContractStockList))]
    public ListStocklist ContractStocklist => GetListObject<ListStocklist>(ContractStocklistId);

    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
    public int? ContractStockPricelistId
    {
        get => _contractStockPricelistId;
        set
        {
            if (_contractStockPricelistId.Equals(value))
            {
                return;
            }

            // As with the other ids, the resolved ContractStockPricelist is notified before the id
            // itself.
            _contractStockPricelistId = value;
            NotifyOfPropertyChange(nameof(ContractStockPricelist));
            NotifyOfPropertyChange(nameof(ContractStockPricelistId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ContractStockPricelist))]
    public ListIngredientPricelist ContractStockPricelist => GetListObject<ListIngredientPricelist>(ContractStockPricelistId);
    #endregion
}

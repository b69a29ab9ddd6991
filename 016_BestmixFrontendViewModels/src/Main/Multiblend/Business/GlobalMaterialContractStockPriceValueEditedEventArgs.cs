/*
 * Immutable snapshot of an edited contract stock price for a material at a site and dimension. It
 * carries an optional mapped dimension, the displayed price, default and overlay flags, and
 * customer and site price sources given both as ids and as strings. It builds no domain key; all
 * twelve arguments are stored unchecked as given.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class GlobalMaterialContractStockPriceValueEditedEventArgs : EventArgs
{
    public GlobalMaterialContractStockPriceValueEditedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        int dimensionId,
        int? mappedDimensionId,
        double? visualPrice,
        bool isPriceDefault,
        bool isPriceOverlay,
        int priceCustomerId,
        string ingredientPriceCustomer,
        int priceSiteId,
        string ingredientPriceSite)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        DimensionId = dimensionId;
        // Nullable, so a price edit may carry no mapped dimension. Handlers must treat null
        // separately from any id.
        MappedDimensionId = mappedDimensionId;
        // Nullable double, so a cleared price arrives as null rather than zero.
        VisualPrice = visualPrice;
        IsPriceDefault = isPriceDefault;
        IsPriceOverlay = isPriceOverlay;
        PriceCustomerId = priceCustomerId;
        IngredientPriceCustomer = ingredientPriceCustomer;
        PriceSiteId = priceSiteId;
        IngredientPriceSite = ingredientPriceSite;
    }

    public NorrorelTypedId MaterialTypedId { get; }

    public bool IsConcentrate { get; }

    public int SiteId { get; }

    public int DimensionId { get; }

    public int? MappedDimensionId { get; }

    public double? VisualPrice { get; }

    public bool IsPriceDefault { get; }

    public bool IsPriceOverlay { get; }

    public int PriceCustomerId { get; }

    public string IngredientPriceCustomer { get; }

    public int PriceSiteId { get; }

    public string IngredientPriceSite { get; }
}

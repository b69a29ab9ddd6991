/*
 * Carries a newly edited material stock price to subscribers as read-only values fixed at
 * construction. It identifies the stock by material, site and dimension, plus an optional mapped
 * dimension. It describes the price by a nullable visual price, default and overlay flags, and the
 * customer and site the price belongs to, each given as an id and as text. Unlike the constraint
 * event arguments, it computes no domain key.
 */
using Norrorel.Framework.Core;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when a new price has been added to any material stock.
/// </summary>
public class GlobalMaterialStockPriceValueEditedEventArgs : EventArgs
{
  public GlobalMaterialStockPriceValueEditedEventArgs(NorrorelTypedId materialTypedId, bool isConcentrate, int siteId, int dimensionId, int? mappedDimensionId, double? visualPrice, bool isPriceDefault, bool isPriceOverlay, int priceCustomerId, string ingredientPriceCustomer, int priceSiteId, 
    string ingredientPriceSite)
  {
    MaterialTypedId = materialTypedId;
    IsConcentrate = isConcentrate;
    SiteId = siteId;
    DimensionId = dimensionId;
    MappedDimensionId = mappedDimensionId;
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
  /// <summary>
  /// This is nullable, so an absent price arrives as null rather than as a number.
  /// </summary>
  public double? VisualPrice { get; }
  public bool IsPriceDefault { get; }
  public bool IsPriceOverlay { get; }
  public int PriceCustomerId { get; }
  public string IngredientPriceCustomer { get; }
  public int PriceSiteId { get; }
  public string IngredientPriceSite { get; }
}

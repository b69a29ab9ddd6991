/*
 * Chooses between base and group-box layouts for pricelist overlay prices.
 */
namespace Bestmix.Frontend.ViewModels.EntityProcessing;

public enum EEntityProcessingIngredientPricelistOverlayPricesView
{
    BaseView,
    GroupBoxView
}

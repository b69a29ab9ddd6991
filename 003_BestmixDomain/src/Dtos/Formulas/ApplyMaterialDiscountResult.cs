/*
 * Immutable outcome of applying a material discount: three nullable prices, on product, on DM and
 * on percent DM, fixed in the constructor, plus a flag for whether a discount was applied.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class ApplyMaterialDiscountResult
    {
        public ApplyMaterialDiscountResult(double? priceOnProduct, double? priceOnDM, double? priceOnPercentDM, bool isDiscountApplied)
        {
            PriceOnProduct = priceOnProduct;
            PriceOnDM = priceOnDM;
            PriceOnPercentDM = priceOnPercentDM;
            IsDiscountApplied = isDiscountApplied;
        }

        public double? PriceOnProduct{ get; }

        public double? PriceOnDM{ get; }

        public double? PriceOnPercentDM{ get; }

        public bool IsDiscountApplied { get; }
    }
}

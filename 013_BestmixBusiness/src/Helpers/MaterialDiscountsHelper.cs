/*
 * Fetches material discounts per customer through one typed API function and applies one
 * ingredient's discount to its displayed prices. Both fetch methods call the same API function
 * with a customer id list: one turns the returned pairs into a dictionary, the other sends a
 * one-element list and unwraps the single pair. ApplyDiscount first checks that the formula may
 * take discounts, then looks up the ingredient's discount, converts it with a caller-supplied
 * delegate and subtracts it on the price base the ingredient uses.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
    public static class MaterialDiscountsHelper
    {
        public static async Task<Dictionary<int, MaterialDiscountsCollection>> GetMaterialDiscountsByCustomerIds(IReadOnlyCollection<int> customerIds, ISharedBusinessServices services)
        {
            // A null or empty id list returns an empty dictionary without calling the API.
            if (customerIds.IsNullOrEmpty())
            {
                return [];
            }

            List<ValueTuple<int, MaterialDiscountsCollection>> discountResult =
                await services.ExecuteTypedFunction<IReadOnlyCollection<int>, List<(int, MaterialDiscountsCollection)>>(ApiFunction.GetMaterialDiscountsByCustomerIds, new Domain.DomainObjects.Customer(), customerIds);

            // ToDictionary throws ArgumentException if the result holds the same customer id
            // twice.
            return discountResult.ToDictionary(x => x.Item1, x => x.Item2);
        }

        public static async Task<MaterialDiscountsCollection> GetMaterialDiscountsByCustomerId(int customerId, ISharedBusinessServices services)
        {
            List<ValueTuple<int, MaterialDiscountsCollection>> discountResult =
                await services.ExecuteTypedFunction<IReadOnlyCollection<int>, List<(int, MaterialDiscountsCollection)>>(ApiFunction.GetMaterialDiscountsByCustomerIds, new Domain.DomainObjects.Customer(), [customerId]);

            // SingleOrDefault throws if more than one pair comes back; with none, the default
            // tuple's Item2 is null, so an empty collection is returned.
            return discountResult.SingleOrDefault().Item2 ?? [];
        }

        public static bool CanApplyDiscount(Formula mainFormula, Formula formula)
        {
            // A discount applies when the formula shares the main formula's domain key or belongs
            // to the same customer.
            return (formula.DomainKey == mainFormula.DomainKey) || (formula.CustomerId == mainFormula.CustomerId);
        }

        public static ApplyMaterialDiscountResult ApplyDiscount(
            double? visualPriceOnProduct,
            double? visualPriceOnDM,
            double? visualPriceOnPercentDM,
            double? dryMatterValue,
            int ingredientId,
            string ingredientPriceBaseName,
            MaterialDiscountsCollection materialDiscounts,
            Formula mainFormula,
            Formula formula,
            UnitConverter.UnitConverter unitConverter,
            Func<double?, int?, UnitConverter.UnitConverter, double?>
                getPriceConverted)
        {
            // The local function captures the price parameters as variables, so calls made after
            // the subtractions below return the discounted values.
            ApplyMaterialDiscountResult GetResult(bool isDiscountApplied)
            {
                return new ApplyMaterialDiscountResult(visualPriceOnProduct, visualPriceOnDM, visualPriceOnPercentDM, isDiscountApplied);
            }

            if (!CanApplyDiscount(mainFormula, formula))
            {
                return GetResult(false);
            }

            MaterialDiscount materialDiscount = materialDiscounts.Find(ingredientId);

            if (materialDiscount == null)
            {
                return GetResult(false);
            }

            // The delegate converts the discount from its own currency id; prices are nullable, so
            // a null discount makes the subtracted price null.
            double? discount = getPriceConverted(materialDiscount.Discount, materialDiscount.CurrencyId, unitConverter);

            if (ingredientPriceBaseName == BestmixPriceBase.OnDryMatter.Name)
            {
                // With dry-matter pricing, a price of 10 on dry matter minus a discount of 2 gives
                // 8, and with a dry matter value of 0.9 the product price becomes 7.2.
                visualPriceOnDM -= discount;
                visualPriceOnProduct = visualPriceOnDM * dryMatterValue;
            }
            else if (ingredientPriceBaseName == BestmixPriceBase.OnPercentDryMatter.Name)
            {
                visualPriceOnPercentDM -= discount;
                // For a percent-of-dry-matter base, 0.5 minus 0.1 gives 0.4, and 0.4 × 0.9 × 100
                // gives a product price of 36.
                visualPriceOnProduct = (visualPriceOnPercentDM * dryMatterValue) * 100;
            }
            else
            {
                // Any other price base takes the discount directly off the product price and
                // leaves both dry-matter prices unchanged.
                visualPriceOnProduct -= discount;
            }

            return GetResult(true);
        }
    }
}

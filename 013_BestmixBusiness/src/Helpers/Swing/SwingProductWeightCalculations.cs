using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Swing;

/// <summary>
/// Provides helper methods to calculate the weight for a (daily) swing for each of the given
/// <see cref="Product"/>'s in a certain period. The weight of the days in the given period is calculated
/// as the days in which the product was valid, compared to the total number of valid product days in that period.
/// </summary>
public static class SwingProductWeightCalculations
{
	/// <summary>
	/// Returns a weight per product id. Products with a ValidFrom get their share of the valid days
	/// between the oldest swing product and periodEnd, and swing products without a ValidFrom get
	/// 0. Excluded products that have a ValidFrom still get an entry, and the sum is then above 1.
	/// </summary>
	public static Dictionary<int, double> GetProductWeights(DateTime periodStart, DateTime periodEnd, IReadOnlyCollection<Product> products)
	{
		Ensure.That(periodEnd >= periodStart);
		var result = new Dictionary<int, double>();
		// Order the products on ValidFrom, correctly taking leap days into account
		var productsInPeriodOrdered = products.Where(x => x.ValidFrom.HasValue)
			.OrderBy(x => x.ValidFrom!.Value.Date)
			.ThenBy(OrderingOnSameDay)
			.ToList();
		// Take the oldest product, used also to set the min swing date when the oldest product becomes valid.
		var oldestProductInPeriod = productsInPeriodOrdered.FirstOrDefault(x => !x.ExcludeFromSwing);
		if (oldestProductInPeriod != null)
		{
			// The first counted day is the later of periodStart and the oldest swing product's
			// ValidFrom. An earlier product is clipped to start here.
			var minSwingDate = new List<DateTime>() { oldestProductInPeriod.ValidFrom!.Value, periodStart }.Max().Date;
			var currentValidDate = minSwingDate;
			double totalNumberOfValidDaysInPeriod = 0;
			// The first pass only builds the denominator. It uses currentValidDate so that a
			// boundary day is not counted twice when products follow each other.
			for (var i = 0; i < productsInPeriodOrdered.Count; i++)
			{
				var product = productsInPeriodOrdered[i];
				if (product.ExcludeFromSwing)
					continue;
				var nextProduct = i + 1 < productsInPeriodOrdered.Count ? productsInPeriodOrdered[i + 1] : null;
				var validFrom = new List<DateTime>() { product.ValidFrom!.Value, currentValidDate }.Max().Date;
				// A product runs until the day before the next product in the ordered list starts,
				// capped at periodEnd. Example: ValidFrom on the 1st, next on the 11th, gives the
				// 1st to the 10th, so 10 days.
				var validTill = nextProduct == null ? periodEnd : new List<DateTime>() { nextProduct.ValidFrom!.Value.AddDays(-1), periodEnd }.Min().Date;
				// DetailedCompositionByClient or SummarizedCompositionPerClientComparison products always occur on the same day,
				// so we give actual product the weight of ZERO.
				if (validTill > validFrom || CurrentDayHasNotBeenAddedYet(validFrom, validTill, totalNumberOfValidDaysInPeriod, currentValidDate))
				{
					// Inclusive day count, so the same start and end date counts as 1 day.
					var nrOfValidDays = (validTill - validFrom).Days + 1;
					totalNumberOfValidDaysInPeriod += nrOfValidDays;
					currentValidDate = validTill;
				}
			}
			// The second pass clips by minSwingDate, not by currentValidDate. Each product gets
			// its own span divided by the total. Example: 10 days out of 30 gives 0.333.
			for (var i = 0; i < productsInPeriodOrdered.Count; i++)
			{
				var product = productsInPeriodOrdered[i];
				if (product.ExcludeFromSwing)
					continue;
				var nextProduct = i + 1 < productsInPeriodOrdered.Count ? productsInPeriodOrdered[i + 1] : null;
				var validFrom = new List<DateTime>() { product.ValidFrom!.Value, minSwingDate }.Max().Date;
				var validTill = nextProduct == null ? periodEnd : new List<DateTime>() { nextProduct.ValidFrom!.Value.AddDays(-1), periodEnd }.Min().Date;
				// A product that is replaced before it becomes valid ends up with validTill before
				// validFrom and gets weight 0.
				if (validTill >= validFrom)
				{
					var nrOfValidDays = (validTill - validFrom).Days + 1;
					// Dictionary.Add throws if two products share an Id.
					result.Add(product.Id, nrOfValidDays / totalNumberOfValidDaysInPeriod);
				}
				else
				{
					result.Add(product.Id, 0);
				}
			}
		}
		// These products cannot be placed in the period, so they get weight 0 and still appear in
		// the result.
		foreach (var product in products.Where(x => !x.ExcludeFromSwing && !x.ValidFrom.HasValue))
			result.Add(product.Id, 0);
		return result;
	}
	private static int OrderingOnSameDay(Product product)
	{
		var modifier = 0;
		// Give a product that should be excluded from swing a very low ordering on the same day. This can only
		// be a DetailedCompositionByClient or a SummarizedCompositionPerClientComparison type of product.
		if (product.ExcludeFromSwing)
			modifier = -1000000000;
		// Within one day the order is by Version, so the highest version on that day is the last
		// one and takes the days that follow.
		return product.Version + modifier;
	}
	private static bool CurrentDayHasNotBeenAddedYet(DateTime validFrom, DateTime validTill, double totalNumberOfValidDays, DateTime currentValidMaxDate)
	{
		// Checks if the current product has NOT been added yet to the totalNumberOfValidDays, by checking
		// if the dates are equal, that indicates a product of type DetailedCompositionByClient or SummarizedCompositionPerClientComparison
		// this is always the first product in the period. The totalNumberOfValidDays is either 0, and thus has to be the case, or
		// the current currentValidMaxDate is indicating the currentValidMaxDate that is just before the first valid day of the product.
		return validTill == validFrom && (totalNumberOfValidDays == 0 || validFrom > currentValidMaxDate);
	}
}

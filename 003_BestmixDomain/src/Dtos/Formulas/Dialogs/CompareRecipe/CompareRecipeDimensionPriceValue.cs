/*
 * Holds one target's total price in a recipe comparison, together with its absolute and percentage
 * difference from a source price. The two-argument constructor stores the target price and then
 * fills both differences from CompareDifferenceHelper. Each property setter raises a change notice
 * only when its value actually changes.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Helpers;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
  public class CompareRecipeDimensionPriceValue : OverwritableObject
  {
    private double? totalPrice;
    private double? totalPriceDifference;
    private double? totalPriceDifferencePerc;

    public CompareRecipeDimensionPriceValue()
    {
    }

    /// <summary>
    /// The row passes a null source whenever the target price is null, so in that case the helper's
    /// result alone decides what both differences become.
    /// </summary>
    public CompareRecipeDimensionPriceValue(double? sourceTotalPrice, double? targetTotalPrice)
    {
      TotalPrice = targetTotalPrice;
      SetDifferencesPrice(sourceTotalPrice, targetTotalPrice);
    }

    public double? TotalPrice
    {
      get { return totalPrice; }
      set
      {
        // Nullable.Equals treats two nulls as equal and a null against a number as different, so
        // clearing a price to null still raises a notice.
        if (Nullable.Equals(totalPrice, value))
        {
          return;
        }

        totalPrice = value;
        NotifyOfPropertyChange(nameof(TotalPrice));
      }
    }
    public double? TotalPriceDifference
    {
      get { return totalPriceDifference; }
      set
      {
        if (Nullable.Equals(totalPriceDifference, value))
        {
          return;
        }

        totalPriceDifference = value;
        NotifyOfPropertyChange(nameof(TotalPriceDifference));
      }
    }

    public double? TotalPriceDifferencePerc
    {
      get { return totalPriceDifferencePerc; }
      set
      {
        if (Nullable.Equals(totalPriceDifferencePerc, value))
        {
          return;
        }

        totalPriceDifferencePerc = value;
        NotifyOfPropertyChange(nameof(TotalPriceDifferencePerc));
      }
    }

    private void SetDifferencesPrice(double? valueSource, double? valueTarget)
    {
      var (valueDiff, valuePercDiff) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
      TotalPriceDifference = valueDiff;
      TotalPriceDifferencePerc = valuePercDiff;
    }
  }
}

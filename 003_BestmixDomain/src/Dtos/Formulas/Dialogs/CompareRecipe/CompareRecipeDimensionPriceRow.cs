/*
 * Builds one comparison row of total prices: the source formula's price plus, for each target
 * recipe, a price value keyed by its dimension id that holds the target price and its differences
 * from the source. The two flags read those values, so the dictionary setter re-raises change
 * notices for both flags along with its own.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
  public class CompareRecipeDimensionPriceRow : OverwritableObject
  {
    private double? sourceTotalPrice;
    private Dictionary<int, CompareRecipeDimensionPriceValue> targetTotalPrices;

    [JsonIgnore]
    public bool HasAnyTargetTotalPrice => TargetTotalPrices.Values.Any(value => value.TotalPrice != null);

    [JsonIgnore]
    public bool HasAnyDifferenceTotalPrice =>
      TargetTotalPrices.Values.Any(value => value.TotalPriceDifference != null || value.TotalPriceDifferencePerc != null);

    /// <summary>
    /// Parameterless constructor for Json deserialization, which leaves TargetTotalPrices null
    /// until a dictionary is assigned.
    /// </summary>
    [JsonConstructor]
    public CompareRecipeDimensionPriceRow()
    {
    }

    public CompareRecipeDimensionPriceRow(Formula sourceFormula, List<Formula> targetFormulas)
    {
      // A missing source total price counts as 0, so every difference is computed against a number
      // rather than null. A target whose total price is missing keeps its price and differences null.
      SourceTotalPrice = sourceFormula.VisualTotalPrice ?? 0;

      TargetTotalPrices = new Dictionary<int, CompareRecipeDimensionPriceValue>();
      // Each target is cast to Recipe to reach its dimension, and Add throws if two targets share
      // a DimensionId. Example: a missing source price and a target at 12.5 give an entry built
      // from (0, 12.5).
      foreach (Recipe targetWrapper in targetFormulas)
      {
        TargetTotalPrices.Add(targetWrapper.RecipeDimension.DimensionId,
        new CompareRecipeDimensionPriceValue(targetWrapper.VisualTotalPrice == null ? null : SourceTotalPrice, targetWrapper.VisualTotalPrice));
      }
    }

    public double? SourceTotalPrice
    {
      get { return sourceTotalPrice; }
      set
      {
        if (Nullable.Equals(sourceTotalPrice, value))
        {
          return;
        }

        sourceTotalPrice = value;
        NotifyOfPropertyChange(nameof(SourceTotalPrice));
      }
    }
    public Dictionary<int, CompareRecipeDimensionPriceValue> TargetTotalPrices
    {
      get { return targetTotalPrices; }
      set
      {
        // Compares by reference only, so changing entries inside the same dictionary raises no
        // notices and leaves the flags stale for bound views.
        if (targetTotalPrices == value)
        {
          return;
        }

        targetTotalPrices = value;
        NotifyOfPropertyChange(nameof(HasAnyTargetTotalPrice));
        NotifyOfPropertyChange(nameof(HasAnyDifferenceTotalPrice));
        NotifyOfPropertyChange(nameof(TargetTotalPrices));
      }
    }
  }
}

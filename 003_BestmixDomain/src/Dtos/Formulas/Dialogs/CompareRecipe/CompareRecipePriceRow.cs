/*
 * Holds one price comparison between two formulas: the total price on each side and their absolute
 * and percentage difference. The constructor reads both prices through GetFormulaTotalPrice. It
 * then passes them to CompareDifferenceHelper.CalculateDifferences and stores the returned pair.
 * Each property setter ignores an equal value and otherwise raises a change notification. The
 * parameterless constructor is the one marked for Json.NET, so a deserialized row takes its values
 * from the serialized properties and does not recompute them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipePriceRow : OverwritableObject
    {
        private double sourceTotalPrice;
        private double targetTotalPrice;
        private double? difference;
        private double? differencePerc;

        [Newtonsoft.Json.JsonConstructor]
        public CompareRecipePriceRow() { }
        /// <summary>
        /// The price lookup runs twice with the arguments swapped, so the percentual-recipe check
        /// sees both formulas and both sides are priced the same way.
        /// </summary>
        public CompareRecipePriceRow(Formula? sourceFormula, Formula? targetFormula)
        {
            SourceTotalPrice = GetFormulaTotalPrice(sourceFormula, targetFormula);
            TargetTotalPrice = GetFormulaTotalPrice(targetFormula, sourceFormula);
            SetDifferencesPrice(SourceTotalPrice, TargetTotalPrice);
        }

        /// <summary>
        /// Setting a total price after construction does not recompute Difference or
        /// DifferencePerc; only the constructor derives them.
        /// </summary>
        public double SourceTotalPrice
        {
            get => sourceTotalPrice;
            set
            {
                if (sourceTotalPrice == value)
                    return;

                sourceTotalPrice = value;
                NotifyOfPropertyChange(nameof(SourceTotalPrice));
            }
        }

        public double TargetTotalPrice
        {
            get => targetTotalPrice;
            set
            {
                if (targetTotalPrice == value)
                    return;

                targetTotalPrice = value;
                NotifyOfPropertyChange(nameof(TargetTotalPrice));
            }
        }

        public double? Difference
        {
            get => difference;
            set
            {
                if (Nullable.Equals(difference, value))
                    return;

                difference = value;
                NotifyOfPropertyChange(nameof(Difference));
            }
        }

        public double? DifferencePerc
        {
            get => differencePerc;
            set
            {
                if (Nullable.Equals(differencePerc, value))
                    return;

                differencePerc = value;
                NotifyOfPropertyChange(nameof(DifferencePerc));
            }
        }

        private void SetDifferencesPrice(double? valueSource, double? valueTarget)
        {
            var (difference, differencePerc) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);

            Difference = difference;
            DifferencePerc = differencePerc;
        }

        /// <summary>
        /// Uses VisualTotalPriceOnProduct only when both formulas are percentual recipes; otherwise
        /// it uses VisualTotalPrice of the first argument. For example, a percentual source
        /// compared with a non-percentual target is priced by VisualTotalPrice on both sides. A
        /// missing price becomes 0.
        /// </summary>
        private static double GetFormulaTotalPrice(Formula? sourceFormula, Formula? targetFormula)
        {
            if (sourceFormula.DomainSubTypeName == NorrorelEnums.BestmixRecipeSubType.PercentualRecipe.Name &&
                targetFormula.DomainSubTypeName == NorrorelEnums.BestmixRecipeSubType.PercentualRecipe.Name)
            {
                return sourceFormula.VisualTotalPriceOnProduct ?? 0;
            }
            return sourceFormula.VisualTotalPrice ?? 0;
        }
    }
}

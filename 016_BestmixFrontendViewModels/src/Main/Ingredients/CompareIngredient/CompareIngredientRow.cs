/*
 * Holds one nutrient row of the comparison: its source value, target value, their difference and
 * percentage difference. The row is fixed to one nutrient on one value type. SetValues is the only
 * way the four values change, and it raises PropertyChanged for each of them so bound views
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients.CompareIngredient
{
    public class CompareIngredientRow : INotifyPropertyChanged
    {
        private const double Tolerance = 1e-6;

        public CompareIngredientRow(
            ListNutrient nutrient,
            NutrientDisplayFormatter nutrientDisplayFormatter,
            BestmixFormulaNutrientValueType analysisBase)
        {
            Nutrient = nutrient;
            AnalysisBase = analysisBase;
            NutrientDisplayFormatter = nutrientDisplayFormatter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Recomputed from the nutrient id and the analysis base on every read; no change is raised
        /// for it, because both inputs are get-only.
        /// </summary>
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(Nutrient.Id, AnalysisBase);

        public ListNutrient Nutrient { get; }

        public NutrientDisplayFormatter NutrientDisplayFormatter { get; }

        public BestmixFormulaNutrientValueType AnalysisBase { get; }

        public double? VisualSourceValue { get; private set; }

        public double? VisualTargetValue { get; private set; }

        public double? VisualDifference { get; private set; }

        public double? VisualDifferencePerc { get; private set; }

        /// <summary>
        /// The difference is computed first, and the percentage is then derived from it.
        /// Notifications are raised only after all four properties are assigned, so a handler never
        /// reads a partly updated row.
        /// </summary>
        public void SetValues(double? visualSourceValue, double? visualTargetValue)
        {
            VisualSourceValue = visualSourceValue;
            VisualTargetValue = visualTargetValue;

            var visualDifference = CompareDifferenceHelper.CalculateDifference(visualSourceValue, visualTargetValue);
            VisualDifference = visualDifference;
            VisualDifferencePerc = CompareDifferenceHelper.CalculateNumericDifferencePercentage(visualSourceValue, visualTargetValue, visualDifference);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisualSourceValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisualTargetValue)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisualDifference)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisualDifferencePerc)));
        }
    }
}

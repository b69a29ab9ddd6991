using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public class FormulaDataCalculateProductionPropertiesHelper
    {
        private const double Tol = 0.0000001;
        private readonly FormulaData _mainFormula;
        private readonly FormulaData _formula;

        private readonly FormulaDataProductionPropertiesHelper _formulaDataProductionPropertiesHelper;
        private readonly FormulaDataVisualValuesHelper _visualValuesHelper;

        public FormulaDataCalculateProductionPropertiesHelper(FormulaData mainFormula, FormulaData formula,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, FormulaDataVisualValuesHelper visualValuesHelper)
        {
            _mainFormula = mainFormula;
            _formula = formula;
            _formulaDataProductionPropertiesHelper =
                new FormulaDataProductionPropertiesHelper(globalFormulaRelatedData);
            _visualValuesHelper = visualValuesHelper;
        }

        public async Task CalculateRoundedWeights(bool roundProduct = false)
        {
            // Products are only rounded when roundProduct is passed; everything else is always
            // rounded.
            var round = roundProduct || !_mainFormula.IsProduct;

            var unitConverterComposition = await _visualValuesHelper.GetUnitConverterComposition();

            // A null batch weight is treated as 0, so every fractional weight becomes 0.
            var batchSize = _mainFormula.BatchWeight ?? 0.0;

            // Get totalAbsoluteAmount from _mainFormula
            var totalAbsoluteAmount = _mainFormula.Composition.Sum(x => x.AmountAbsolute ?? 0.0);

            // Set floater if floater is selected
            var floaterId = _mainFormula.Model.FloaterId is null ? null : new CompositionValue(_mainFormula.Model.FloaterTypeName, _mainFormula.Model.FloaterId.Value, false).DomainKey;

            CompositionValue floaterCompositionValue = null;
            CompositionValue compositionValueWithHighestPercentage = null;
            var highestPercentage = 0.0;
            var checkSum = 0.0;
            
            foreach (var compositionValue in _mainFormula.Composition)
            {
                // Fractional composition weight
                var percentage = compositionValue.AmountAbsolute / totalAbsoluteAmount * 1.0;
                var fractionalCompositionWeight =
                    percentage *
                    batchSize; // We now have the weight in the base unit, whether it is t, kg, g, L or mL
                var roundedCompositionWeight = fractionalCompositionWeight.GetValueOrDefault();

                // The floater is never rounded on its own; it is kept to absorb the rounding
                // difference after the loop.
                if (compositionValue.DomainKey == floaterId)
                {
                    floaterCompositionValue = compositionValue;
                }
                else if (round && Math.Abs(roundedCompositionWeight) > Tol)
                {
                    var materialInfo = GetMaterialInfo(compositionValue.MaterialTypeName, compositionValue.Id,compositionValue.IsConcentrate);
                    
                    var roundingFactor = _formulaDataProductionPropertiesHelper.GetRoundingFactor(compositionValue.MaterialTypeName, compositionValue.Id,
                        _formula.SiteId, compositionValue.IsConcentrate, materialInfo, true);
                    var threshold =
                        _formulaDataProductionPropertiesHelper.GetThreshold(compositionValue.MaterialTypeName, compositionValue.Id,
                            _formula.SiteId, compositionValue.IsConcentrate, materialInfo, true);
                    var capacity =
                        _formulaDataProductionPropertiesHelper.GetCapacity(compositionValue.MaterialTypeName, compositionValue.Id,
                            _formula.SiteId, compositionValue.IsConcentrate, materialInfo, true);
                    roundedCompositionWeight = RoundWeight(roundedCompositionWeight, roundingFactor, threshold, capacity);
                }
                else if (round && Math.Abs(roundedCompositionWeight) <= Tol)
                {
                    // We round this up to precisely 0 even though it might significantly underestimate the total batch size in some cases
                    // We do this because it is unlikely that we will lose precision in the estimated batch size in other cases - after all, we are increasing it in most cases
                    roundedCompositionWeight = 0;
                }
                
                // The first value is always taken, so a candidate for adjustment exists whenever
                // the composition is not empty.
                if (compositionValueWithHighestPercentage == null || roundedCompositionWeight > highestPercentage)
                {
                    highestPercentage = roundedCompositionWeight;
                    compositionValueWithHighestPercentage = compositionValue;
                }

                // Weights are computed in the base unit and converted only for display. The check
                // sum therefore stays in base units.
                compositionValue.VisualRoundedWeight =  unitConverterComposition.ConvertValueFromBaseToUnitSystem(roundedCompositionWeight);
                if (!round)
                {
                    compositionValue.VisualRoundedWeight = compositionValue.VisualRoundedWeight?.Round(6);
                }
                
                checkSum += roundedCompositionWeight;
            }

            // If rounding has made our batch size estimation too small or too big, adjust one of the elements in the composition as we cannot have a batchWeight before rounding as batchWeight cannot be set
            if (round && Math.Abs(batchSize - checkSum) > Tol)
            {
                var compositionValueToAdjust = floaterCompositionValue ?? compositionValueWithHighestPercentage;

                if (compositionValueToAdjust != null)
                {
                    compositionValueToAdjust.VisualRoundedWeight = compositionValueToAdjust.VisualRoundedWeight + unitConverterComposition.ConvertValueFromBaseToUnitSystem(batchSize - checkSum);
                }
            }
        }

        /// <summary>
        /// Material infos are used only when this helper works on the main formula itself and the
        /// main formula has any; otherwise null is passed on.
        /// </summary>
        private MaterialInfo GetMaterialInfo(string materialTypeName, int id, bool isConcentrate) => 
            _formula == _mainFormula && _mainFormula.MaterialInfos.Any() ? _mainFormula.MaterialInfos.GetByDomainKey(new MaterialInfo(id, materialTypeName, isConcentrate).DomainKey) : null;
        public string GetRoundingFactor(string materialTypeName, int id, bool isConcentrate, bool applyStepValue) => _formulaDataProductionPropertiesHelper.GetRoundingFactor(materialTypeName, id, _formula.SiteId, isConcentrate, GetMaterialInfo(materialTypeName, id, isConcentrate), applyStepValue);

        public double? GetThreshold(string materialTypeName, int id, bool isConcentrate, bool applyProductionMinimum) => 
            _formulaDataProductionPropertiesHelper.GetThreshold(materialTypeName, id, _formula.SiteId, isConcentrate, GetMaterialInfo(materialTypeName, id, isConcentrate), applyProductionMinimum);

        public double? GetCapacity(string materialTypeName, int id, bool isConcentrate, bool applyProductionMinimum) => 
            _formulaDataProductionPropertiesHelper.GetCapacity(materialTypeName, id, _formula.SiteId, isConcentrate, GetMaterialInfo(materialTypeName, id, isConcentrate), applyProductionMinimum);

        public bool IsAvailable(string materialTypeName, int id) => 
            _formulaDataProductionPropertiesHelper.IsAvailable(materialTypeName, id, _formula.SiteId);

        /// <summary>
        /// Rounding is applied first, then the threshold, then the capacity. A weight pushed under
        /// the threshold becomes 0, and capacity always caps the result.
        /// </summary>
        public double RoundWeight(double? calculatedWeight, string signedRoundingFactor, double? threshold,
            double? capacity)
        {
            var weightAfterRounding = calculatedWeight.GetValueOrDefault();

            // Round according to the rule, if not null or 0
            var roundingFactorNumber = RoundingFactorConverter.GetRoundingNumericValue(signedRoundingFactor);
            if (roundingFactorNumber != null && roundingFactorNumber != 0)
            {
                var sign = RoundingFactorConverter.GetRoundingMethodSign(signedRoundingFactor);

                // The weight is expressed in multiples of the step size. For example a weight of
                // 23 with step 5 gives a ratio of 4.6.
                var ratio = weightAfterRounding / Math.Abs(roundingFactorNumber.Value);
                double roundedRatio;

                switch (sign)
                {
                    case "+":
                        // "+" rounds up, but ratios within Tol above an integer fall back to that
                        // integer, so 4.00000001 stays 4.
                        if (ratio - Math.Floor(ratio) < Tol)
                            roundedRatio = Math.Floor(ratio); // Only round if far from an integer
                        else
                            roundedRatio = Math.Ceiling(ratio);
                        break;
                    case "-":
                        // "-" rounds down, but ratios within Tol below an integer go up to it, so
                        // 3.99999999 becomes 4.
                        if (Math.Ceiling(ratio) - ratio < Tol)
                            roundedRatio = Math.Ceiling(ratio); // Only round if far from an integer
                        else
                            roundedRatio = Math.Floor(ratio);
                        break;
                    default:
                        var fraction = ratio - Math.Floor(ratio);
                        // A fraction just under .5 (within Tol) is nudged up by 0.1, so that a
                        // value like 2.4999999 rounds to 3 as 2.5 would.
                        if (fraction < 0.5 && 0.5 - fraction < Tol) ratio = ratio + 0.1;
                        roundedRatio = NumericExtensions.Round(ratio); // Excel-style rounding
                        break;
                }

                // The result is scaled back by the absolute step value, since the ratio was divided by
                // it. For example ratio 4.6 rounded up gives 5 × 5 = 25.
                weightAfterRounding = roundedRatio * Math.Abs(roundingFactorNumber.Value);
            }


            // Make sure that the value is above the threshold unless it is 0
            if (threshold != null && weightAfterRounding < threshold - Tol) weightAfterRounding = 0;

            // Make sure that the value is below the capacity, always
            if (capacity != null && weightAfterRounding > capacity - Tol) weightAfterRounding = capacity.Value;


            return weightAfterRounding;
        }
    }
}

/*
 * Prepares a recipe's nutrient cost constraints for display. Two public entry points, one for a
 * Formula and one for a FormulaData, return early unless they have a recipe with constraints.
 * Otherwise they rewrite each constraint's minimal and maximal cost into the working dataset's
 * currency through a shared private loop. A second pair builds an analysis calculator and a factor
 * for the recipe, then fills each constraint's Visual* fields from the stored deviations and
 * costs. The static overload of that pair can be called directly with a calculator that was
 * already built.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Formulas
{
    public sealed class FormulaCalculateVisualNutrientCostConstraintsHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;

        public FormulaCalculateVisualNutrientCostConstraintsHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        public void EnsureCurrencyFromWorkingDataset(
            Formula formula,
            UnitConverter.UnitConverter priceWeightUnitConverter)
        {
            // Only a Recipe whose constraint values are not null or empty is converted; anything
            // else returns unchanged.
            if (formula is not Recipe recipe ||
                recipe.NutrientCostConstraintValues.IsNullOrEmpty())
            {
                return;
            }

            EnsureCurrencyFromWorkingDataset(
                recipe.NutrientCostConstraintValues,
                priceWeightUnitConverter,
                _businessServices.WorkingDataSet.CurrencyId);
        }

        public void EnsureCurrencyFromWorkingDataset(
            FormulaData formulaData,
            UnitConverter.UnitConverter priceWeightUnitConverter)
        {
            // Same guard as the Formula overload, except that the recipe test reads the IsRecipe
            // flag instead of testing the type.
            if (!formulaData.IsRecipe ||
                formulaData.NutrientCostConstraints.IsNullOrEmpty())
            {
                return;
            }

            EnsureCurrencyFromWorkingDataset(
                formulaData.NutrientCostConstraints,
                priceWeightUnitConverter,
                _businessServices.WorkingDataSet.CurrencyId);
        }

        /// <summary>
        /// Changes the constraints in place. A constraint already in the target currency is
        /// skipped, including the case where both ids are null.
        /// </summary>
        private static void EnsureCurrencyFromWorkingDataset(
            NutrientCostConstraintCollection nutrientCostConstraints,
            UnitConverter.UnitConverter priceWeightUnitConverter,
            int? wdsCurrencyId)
        {
            foreach (var nutrientCostConstraint in nutrientCostConstraints)
            {
                if (nutrientCostConstraint.CurrencyId == wdsCurrencyId)
                    continue;

                // Each amount goes through the converter's base value: first out of the
                // constraint's current currency, then into the working dataset's currency.
                var convertedMin = priceWeightUnitConverter.ConvertValueFromUnitToBase(
                    nutrientCostConstraint.MaximalCostMinimum,
                    nutrientCostConstraint.CurrencyId);
                nutrientCostConstraint.MaximalCostMinimum = priceWeightUnitConverter.ConvertValueFromBaseToUnit(
                    convertedMin,
                    wdsCurrencyId);

                var convertedMax = priceWeightUnitConverter.ConvertValueFromUnitToBase(
                    nutrientCostConstraint.MaximalCostMaximum,
                    nutrientCostConstraint.CurrencyId);
                nutrientCostConstraint.MaximalCostMaximum = priceWeightUnitConverter.ConvertValueFromBaseToUnit(
                    convertedMax,
                    wdsCurrencyId);

                // The id is updated only after both amounts are converted, because the conversions
                // above read the old id.
                nutrientCostConstraint.CurrencyId = wdsCurrencyId;
            }
        }

        /// <summary>
        /// Returns before building the calculator when there are no constraints to compute.
        /// </summary>
        public async Task CalculateVisualNutrientCostConstraints(Formula formula, UnitConverter.UnitConverter unitConverterPriceWeight)
        {
            if (formula is not Recipe recipe || recipe.NutrientCostConstraintValues.IsNullOrEmpty())
                return;

            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(
                formula,
                _businessServices,
                formula.PerBaseForAnalysisUnit);

            var formulaHelper = new FormulaHelper(_businessServices);

            // The last argument is true for absolute compositions or non-percentual recipes; the
            // result is read with .Value, so a null result would throw.
            var applyFactor100 = formulaHelper.ApplyFactor100(recipe, recipe, 1, recipe.HasAbsoluteComposition || !recipe.IsPercentual)!.Value;

            var wds = _businessServices.WorkingDataSet;

            CalculateVisualNutrientCostConstraints(recipe.NutrientCostConstraintValues, analysisCalculator, applyFactor100, unitConverterPriceWeight, wds);
        }

        public static void CalculateVisualNutrientCostConstraints(NutrientCostConstraintCollection nutrientCostConstraints,
                                                                  AnalysisCalculator calculator,
                                                                  double applyFactor100,
                                                                  UnitConverter.UnitConverter priceWeightUnitConverter,
                                                                  Domain.Helpers.WorkingDataSet wds)
        {
            foreach (var nutrientCostConstraint in nutrientCostConstraints)
            {
                // Converting 1 gives this nutrient's per-unit display factor for the constraint
                // type, and a null result becomes 0.
                var factor = calculator.ConvertValueToDisplayValue(
                    1D,
                    nutrientCostConstraint.NutrientId,
                    nutrientCostConstraint.ConstraintType.Name)!.GetValueOrDefault();

                // Dividing by factor/applyFactor100 is the same as multiplying by
                // applyFactor100/factor. With factor 10 and applyFactor100 100 the divisor is 0.1,
                // so a base cost of 5 shows as 50.
                var divisor = factor / applyFactor100;

                nutrientCostConstraint.VisualDeviationMinimum = nutrientCostConstraint.DeviationMinimum * factor;
                nutrientCostConstraint.VisualDeviationMaximum = nutrientCostConstraint.DeviationMaximum * factor;

                // The stored cost is read in the working dataset's price-weight unit, not in the
                // constraint's CurrencyId.
                var minBase = priceWeightUnitConverter.ConvertValueFromUnitToBase(nutrientCostConstraint.MaximalCostMinimum, wds.PriceWeightUnitId);
                nutrientCostConstraint.VisualMaximalCostMinimum = minBase / divisor;

                var maxBase = priceWeightUnitConverter.ConvertValueFromUnitToBase(nutrientCostConstraint.MaximalCostMaximum, wds.PriceWeightUnitId);
                nutrientCostConstraint.VisualMaximalCostMaximum = maxBase / divisor;
            }
        }
    }
}

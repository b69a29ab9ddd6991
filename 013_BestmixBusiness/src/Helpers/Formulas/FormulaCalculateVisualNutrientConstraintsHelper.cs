/*
 * Fills in the display ("visual") fields of a formula's nutrient constraints by multiplying each
 * stored bound by one multiplier per constraint. The multiplier comes from asking an
 * AnalysisCalculator to convert the value 1 for the constraint's nutrient and constraint type, so
 * the unit conversion collapses into a single factor. When values are shown on the end product,
 * that multiplier is also scaled by the formula's inclusion rate, but only for constraints that
 * ShouldApplyFactorOnPremixOrOnEndProduct selects. Nutrient lookups use a dictionary and an id set
 * built once in the constructor from the list-object cache, together with the dry matter and
 * moisture ids from application settings. Concentrate ratio constraints are always converted as
 * on-product values and are also given the working data set's unit system id.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.Multiblend;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using System;
using System.Collections.Generic;


namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaCalculateVisualNutrientConstraintsHelper
    {
        /// <summary>
        /// Nutrients keyed by Id. ToDictionary throws on duplicate ids, and indexing this
        /// dictionary with an unknown id throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, ListNutrient> _nutrients;
        /// <summary>
        /// Ids of nutrients flagged RecalculateInEndProduct. This is a snapshot taken at
        /// construction, so later cache changes are not seen by this instance.
        /// </summary>
        private readonly HashSet<int> _nutrientsWithRecalculateOnEndProduct;
        private readonly int _dryMatterNutrientId;
        private readonly int _moistureNutrientId;
        private readonly IBestmixSharedBusinessServices _businessServices;

        public FormulaCalculateVisualNutrientConstraintsHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;

            _nutrients = _businessServices.ListObjectCache.Get<ListNutrient>()
                .ToDictionary(n => n.Id);
            _nutrientsWithRecalculateOnEndProduct = new HashSet<int>(_nutrients.Where(x => x.Value.RecalculateInEndProduct).Select(x => x.Key));
            // A missing setting becomes 0. Id 0 then only matches a nutrient whose Id really is 0.
            _dryMatterNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
            _moistureNutrientId = _businessServices.ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
        }

        /// <summary>
        /// The factor stays 1, which means no end-product scaling, unless the formula implements
        /// IHasPremixOption with CalculateAnalysisOnEndProduct set.
        /// </summary>
        public async Task CalculateVisualNutrientConstraints(Formula formula)
        {
            var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);
            double factorForOnPremixOrOnEndProduct = 1;
            var applyValuesOnEndProductOnRef = false;
            if (formula is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct)
            {
                // A missing inclusion rate gives 1, which makes the scaling test in the
                // per-constraint loops fail, so nothing is scaled.
                factorForOnPremixOrOnEndProduct = hasPremixOption.InclusionRate.GetValueOrDefault(1);
                // OnRef constraints are scaled only when the formula has a valid reference
                // nutrient that is not itself recalculated in the end product.
                applyValuesOnEndProductOnRef = ShouldApplyHasPremixOptionOnRef(formula.HasValidReferenceNutrientAndValue, formula.ReferenceNutrientId);
            }

            CalculateVisualNutrientConstraints(formula.NutrientConstraints, calculator, factorForOnPremixOrOnEndProduct, applyValuesOnEndProductOnRef);
            CalculateVisualNutrientConstraints(formula.IngoingNutrientConstraints, calculator, factorForOnPremixOrOnEndProduct, applyValuesOnEndProductOnRef);
            // Basis and concentrate constraints use the default factor of 1 and are never scaled
            // by inclusion rate.
            CalculateVisualNutrientConstraints(formula.BasisNutrientConstraints, calculator);
            CalculateVisualNutrientConstraints(formula.ConcentrateNutrientConstraints, calculator);
            CalculateVisualConcentrateRatioConstraints(formula.ConcentrateRatioConstraints, calculator);
        }

        /// <summary>
        /// Batch variant. The caller's flag, not IHasPremixOption, decides whether the inclusion
        /// rate is used. The OnRef decision is computed either way but only matters when the factor
        /// differs from 1.
        /// </summary>
        public async Task CalculateVisualNutrientConstraintsForBatchProcessing(Formula originalFormula, NutrientConstraintCollection nutrientConstraints, bool showValuesOnEndProduct)
        {
            var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(originalFormula, _businessServices, originalFormula.PerBaseForAnalysisUnit);
            
            var factorForOnPremixOrOnEndProduct = showValuesOnEndProduct ? originalFormula.InclusionRate.GetValueOrDefault(1) : 1;
            var applyValuesOnEndProductOnRef = ShouldApplyHasPremixOptionOnRef(originalFormula.HasValidReferenceNutrientAndValue, originalFormula.ReferenceNutrientId);

            CalculateVisualNutrientConstraints(nutrientConstraints, calculator, factorForOnPremixOrOnEndProduct, applyValuesOnEndProductOnRef);
        }

        /// <summary>
        /// Same flow as the overload above, for FormulaData and a plain list of constraints.
        /// </summary>
        public async Task CalculateVisualNutrientConstraintsForBatchProcessing(FormulaData originalFormula, List<NutrientConstraint> nutrientConstraints, bool showValuesOnEndProduct)
        {
            var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(originalFormula, _businessServices, originalFormula.PerBaseForAnalysisUnit);
            
            var factorForOnPremixOrOnEndProduct = showValuesOnEndProduct ? originalFormula.InclusionRate.GetValueOrDefault(1) : 1;
            var applyValuesOnEndProductOnRef = ShouldApplyHasPremixOptionOnRef(originalFormula.HasValidReferenceNutrientAndValue, originalFormula.ReferenceNutrientId);

            CalculateVisualNutrientConstraints(nutrientConstraints, calculator, factorForOnPremixOrOnEndProduct, applyValuesOnEndProductOnRef);
        }

        /// <summary>
        /// Returns true only for nutrients that are recalculated in the end product or are sums,
        /// and then only for OnProduct/Absolute, for OnDM under the dry-matter rule below, or for
        /// OnRef when applyValuesOnEndProductOnRef is set. The single | evaluates both operands.
        /// Example: an OnProduct constraint on a sum nutrient returns true at the first check.
        /// </summary>
        public bool ShouldApplyFactorOnPremixOrOnEndProduct(int nutrientId, string constraintTypeName, bool applyValuesOnEndProductOnRef)
        {
            // Throws KeyNotFoundException if the nutrient is not in the cached list.
            var nutrient = _nutrients[nutrientId];
            var nutrientIsSum = nutrient.IsSum;

            if (constraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name || constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                if (_nutrientsWithRecalculateOnEndProduct.Contains(nutrientId) | nutrientIsSum)
                {
                    return true;
                }
            }
            // OnDM values are scaled only for the dry matter and moisture nutrients themselves, or
            // for any nutrient when dry matter is not recalculated in the end product; an absent
            // dry matter setting (id 0) counts as not recalculated.
            if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId || _nutrients.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
            {
                if (constraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name && (_nutrientsWithRecalculateOnEndProduct.Contains(nutrientId) | nutrientIsSum))
                {
                    return true;
                }
            }

            // OnRef scaling depends on the caller's reference-nutrient decision from
            // ShouldApplyHasPremixOptionOnRef.
            if (applyValuesOnEndProductOnRef && constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name && (_nutrientsWithRecalculateOnEndProduct.Contains(nutrientId) | nutrientIsSum))
            {
                return true;
            }

            return false;
        }

        public bool ShouldApplyHasPremixOptionOnRef(bool hasValidReferenceNutrientAndValue, int? referenceNutrientId)
        {
            // The && short-circuits, so referenceNutrientId.Value is read only when the reference
            // is reported valid. A null id at that point throws InvalidOperationException.
            return hasValidReferenceNutrientAndValue && (!_nutrients[referenceNutrientId.Value].RecalculateInEndProduct);
        }


        /// <summary>
        /// Example: if the calculator turns 1 into 10 and the factor is 0.05 on a selected
        /// constraint, the multiplier is 0.5, so Minimum 4 becomes VisualMinimum 2.
        /// </summary>
        private void CalculateVisualNutrientConstraints(NutrientConstraintCollection nutrientConstraints, AnalysisCalculator calculator, double factorForOnPremixOrOnEndProduct = 1, bool applyValuesOnEndProductOnRef = false)
        {
            nutrientConstraints.ForEach(x =>
            {
                // Converting 1 yields the conversion factor, which is then applied to every bound
                // of this constraint alike.
                var multiplier = calculator.ConvertValueToDisplayValue(1, x.NutrientId, x.ConstraintType.Name);
                // Factors within 0.00001 of 1 are treated as 1, which skips the rule lookup
                // entirely.
                if (Math.Abs(factorForOnPremixOrOnEndProduct - 1) > 0.00001 && ShouldApplyFactorOnPremixOrOnEndProduct(x.NutrientId, x.ConstraintTypeName, applyValuesOnEndProductOnRef))
                {
                    multiplier = multiplier * factorForOnPremixOrOnEndProduct;
                }

                x.VisualMinimum = x.Minimum * multiplier;
                x.VisualMaximum = x.Maximum * multiplier;
                x.VisualTarget = x.Target * multiplier;
                x.VisualLowerLimit = x.LowerLimit * multiplier;
                x.VisualUpperLimit = x.UpperLimit * multiplier;
                x.VisualRootMinimum = x.RootMinimum * multiplier;
                x.VisualRootMaximum = x.RootMaximum * multiplier;
                x.VisualMinimumGuaranteed = x.MinimumGuaranteed * multiplier;
                x.VisualMaximumGuaranteed = x.MaximumGuaranteed * multiplier;
            });
        }

        /// <summary>
        /// Unlike the collection overload above, this one accepts null and then does nothing. Only
        /// the target has a visual value here.
        /// </summary>
        private void CalculateVisualNutrientConstraints(IngoingNutrientConstraintCollection nutrientConstraints, AnalysisCalculator calculator, double factorForOnPremixOrOnEndProduct = 1, bool applyValuesOnEndProductOnRef = false)
        {
            if (nutrientConstraints != null)
            {
                nutrientConstraints.ForEach(x =>
                {
                    var multiplier = calculator.ConvertValueToDisplayValue(1, x.NutrientId, x.ConstraintType.Name);
                    if (Math.Abs(factorForOnPremixOrOnEndProduct - 1) > 0.00001 && ShouldApplyFactorOnPremixOrOnEndProduct(x.NutrientId, x.ConstraintTypeName, applyValuesOnEndProductOnRef))
                    {
                        multiplier = multiplier * factorForOnPremixOrOnEndProduct;
                    }

                    x.VisualTarget = x.Target * multiplier;
                });
            }
        }


        /// <summary>
        /// Used by the FormulaData batch path. The arithmetic matches the
        /// NutrientConstraintCollection overload.
        /// </summary>
        private void CalculateVisualNutrientConstraints(List<NutrientConstraint> nutrientConstraints, AnalysisCalculator calculator, double factorForOnPremixOrOnEndProduct = 1, bool applyValuesOnEndProductOnRef = false)
        {
            nutrientConstraints.ForEach(x =>
            {
                var multiplier = calculator.ConvertValueToDisplayValue(1, x.NutrientId, x.ConstraintType.Name);
                if (Math.Abs(factorForOnPremixOrOnEndProduct - 1) > 0.00001 && ShouldApplyFactorOnPremixOrOnEndProduct(x.NutrientId, x.ConstraintTypeName, applyValuesOnEndProductOnRef))
                {
                    multiplier = multiplier * factorForOnPremixOrOnEndProduct;
                }

                x.VisualMinimum = x.Minimum * multiplier;
                x.VisualMaximum = x.Maximum * multiplier;
                x.VisualTarget = x.Target * multiplier;
                x.VisualLowerLimit = x.LowerLimit * multiplier;
                x.VisualUpperLimit = x.UpperLimit * multiplier;
                x.VisualRootMinimum = x.RootMinimum * multiplier;
                x.VisualRootMaximum = x.RootMaximum * multiplier;
                x.VisualMinimumGuaranteed = x.MinimumGuaranteed * multiplier;
                x.VisualMaximumGuaranteed = x.MaximumGuaranteed * multiplier;
            });
        }

        /// <summary>
        /// Ratio constraints never receive the inclusion-rate factor.
        /// </summary>
        private void CalculateVisualConcentrateRatioConstraints(ConcentrateRatioConstraintCollection concentrateRatioConstraints, AnalysisCalculator calculator)
        {
            if (concentrateRatioConstraints != null)
            {
                var wds = _businessServices.WorkingDataSet;
                // Checked once before the loop, so it throws even when the collection is empty but
                // the unit system is unset.
                Ensure.That(wds.UnitSystemId.HasValue, "UnitSystem in WorkingDataset not set");

                concentrateRatioConstraints.ForEach(x =>
                {
                    //ConcentrateRatio is always OnProduct
                    var multiplier = calculator.ConvertValueToDisplayValue(1, x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name);
                    // Each constraint records the unit system its visual values were computed in.
                    x.UnitSystemId = wds.UnitSystemId.Value;
                    x.VisualMinimum = x.Minimum * multiplier;
                    x.VisualMaximum = x.Maximum * multiplier;
                    x.VisualLowerLimit = x.LowerLimit * multiplier;
                    x.VisualUpperLimit = x.UpperLimit * multiplier;
                });
            }
        }

        /// <summary>
        /// Public counterpart for calculated min/max ratios. The caller supplies the calculator,
        /// and only Minimum and Maximum are converted.
        /// </summary>
        public void CalculateVisualCalculatedMinMaxConcentrateRatioConstraints(CalculatedMinMaxConcentrateRatioConstraintCollection concentrateRatioConstraints, AnalysisCalculator calculator)
        {
            if (concentrateRatioConstraints != null)
            {
                var wds = _businessServices.WorkingDataSet;
                Ensure.That(wds.UnitSystemId.HasValue, "UnitSystem in WorkingDataset not set");

                concentrateRatioConstraints.ForEach(x =>
                {
                    //ConcentrateRatio is always OnProduct
                    var multiplier = calculator.ConvertValueToDisplayValue(1, x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name);
                    x.UnitSystemId = wds.UnitSystemId.Value;
                    x.VisualMinimum = x.Minimum * multiplier;
                    x.VisualMaximum = x.Maximum * multiplier;
                });
            }
        }
    }
}

/*
 * Computes absolute and on-base composition amounts for a formula tree and records the current
 * visual values as reference values. The private absolute pass copies each AmountOnBase into
 * AmountAbsolute. It recurses into recipe-base components to collect weighted dry-matter and
 * reference-nutrient totals, which divide amounts stated on those bases, then scales by a ration's
 * total weight and converts to visual units. CalculateAmounts goes the other way, from absolute or
 * visual main-formula amounts back to AmountOnBase. SetCompositionReferenceValues snapshots visual
 * values and then calls CalculateReferenceAmountsFormulaAndSubRecipes.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Nutrients;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas
{
    public partial class FormulaCalculateCompositionAmountsHelper
    {
        /// <summary>
        /// Only a main formula that is not a product and has a related template gets an iterator
        /// built from the template's selection values, filtered by the context permissions. Every
        /// other case gets a default-constructed iterator. The template is cast directly, so a
        /// related template of another type throws InvalidCastException.
        /// </summary>
        private static DynamicNutrientIterator GetDynamicNutrients(Formula formula, bool isMainFormula, IBestmixSharedBusinessServices businessServices)
        {
            if (isMainFormula && !formula.GetTypedId().IsProduct() && formula.FormulaRelatedData.FormulaRelatedTemplate != null)
            {
                var template = (FormulaTemplate)formula.FormulaRelatedData.FormulaRelatedTemplate;
                return new DynamicNutrientIterator(DynamicNutrientIterator.FilterNutrientSelectionValues(template.NutrientSelectionValues, businessServices.Context.Permissions), template.NutrientSelectionType);
            }

            return new DynamicNutrientIterator();
        }

        /// <summary>
        /// Converts the material's stored value with the supplied delegate. When the analysis base
        /// is dry matter and the nutrient is flagged for recalculation, it divides by the
        /// material's dry matter, e.g. 12 / 0.88 ≈ 13.64. A null dry matter gives null through
        /// nullable arithmetic.
        /// </summary>
        private static double? GetVisualValueForDynamicNutrientId(int nutrientId, Dictionary<int, double?> analysisValuesMaterial, double? drymatterValueMaterial, Func<int, double?, double?> convertNutrientValueFromBase, DynamicNutrientIterator dynamicNutrients)
        {
            var value = analysisValuesMaterial.GetValueForKey(nutrientId);
            var visualValue = convertNutrientValueFromBase(nutrientId, value);
            if (dynamicNutrients.AnalysisBase.Name == BestmixAnalysisBase.OnDryMatter.Name && dynamicNutrients.RecalculateDryMatter(nutrientId))
            {
                visualValue = visualValue / drymatterValueMaterial;
            }

            return visualValue;
        }

        /// <summary>
        /// An existing collection is cleared instead of replaced, so anything holding or observing
        /// that instance keeps seeing the same object.
        /// </summary>
        private static void EnsureEmptyDynamicNutrientValuesCollection(CompositionValue compositionValue)
        {
            if (compositionValue.DynamicNutrientValues == null)
            {
                compositionValue.DynamicNutrientValues = new ObservableCollection<double?>();
                return;
            }

            compositionValue.DynamicNutrientValues.Clear();
        }

        // berekent absolute hoeveelheden
        public async Task CalculateAmountsAbsolute(Formula mainFormula)
        {
            await CalculateAmountsAbsolute(new List<Formula> {mainFormula} );
        }

        /// <summary>
        /// Each main formula is computed against itself with calculateDMRef false, so the returned
        /// totals stay zero and are discarded.
        /// </summary>
        public async Task CalculateAmountsAbsolute(IReadOnlyCollection<Formula> mainFormulas)
        {
            foreach (var mainFormula in mainFormulas)
            {
                await CalculateAmountsAbsolute(mainFormula, mainFormula, false);
            }
        }

        /// <summary>
        /// Recomputes only the listed formulas; each id is resolved through GetSubFormula on the
        /// main formula.
        /// </summary>
        public async Task CalculateAmountsAbsolute(Formula mainFormula, IEnumerable<NorrorelTypedId> formulaTypedIds)
        {
            foreach (var id in formulaTypedIds)
            {
                var subFormula = mainFormula.GetSubFormula(id);
                await CalculateAmountsAbsolute(mainFormula, subFormula, false);
            }
        }

        /// <summary>
        /// Products take their amounts straight from AmountOnBase. Ensure.That guards that no
        /// component uses the dry-matter or reference-nutrient absolute base, which would need a
        /// divider. Included sub-products are handled recursively.
        /// </summary>
        public static void CalculateAmountsAbsolute(Product product)
        {
            foreach (var compositionValue in product.Composition)
            {
                Ensure.That(compositionValue.AmountBaseName != BestmixAmountBase.AbsoluteOnDryMatter.Name && compositionValue.AmountBaseName != BestmixAmountBase.AbsoluteOnReferenceNutrient.Name, "");
                compositionValue.AmountAbsolute = compositionValue.AmountOnBase;
            }

            foreach (var includedSubProduct in product.IncludedSubProducts)
                CalculateAmountsAbsolute(includedSubProduct);
        }

        /// <summary>
        /// Returns (dry-matter total, reference total), each the sum of AmountAbsolute times the
        /// component's value. The sums are built only when calculateDMRef is set, and a parent
        /// recipe-base component uses them as its divider.
        /// </summary>
        private async Task<Tuple<double, double>> CalculateAmountsAbsolute(Formula mainFormula, Formula formula, bool calculateDMRef)
        {
            double dryMatterValue = 0.0;
            double referenceValue = 0.0;

            var isMainFormula = FormulaHelper.IsMainFormula(mainFormula, formula);

            // The inner join pairs each component with the material constraint sharing its
            // DomainKey, so a component without a constraint keeps its ConstraintTypeName. In a
            // sub-formula, a main-formula constraint keyed by material and sub-formula overrides
            // the sub-formula's own constraint type.
            formula.Composition.Join(formula.MaterialConstraints, compositionValue => compositionValue.DomainKey, materialConstraint => materialConstraint.DomainKey,
                (compositionValue, materialConstraint) => new {compositionValue, materialConstraint}).ForEach(
                x =>
                {
                    var constraintOnTop = isMainFormula ? null : mainFormula.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(x.materialConstraint.MaterialTypeName, x.materialConstraint.Id, x.materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey);
                    if (constraintOnTop != null)
                        x.compositionValue.ConstraintTypeName = constraintOnTop.ConstraintTypeName;
                    else
                        x.compositionValue.ConstraintTypeName = x.materialConstraint.ConstraintType?.Name;
                });

            // Only the main level of a percentual Ration is scaled, by TotalWeight or 1 when null.
            // Example: 0.25 with TotalWeight 40 becomes 10; every other case uses 1.
            var totalWeight = (mainFormula is Ration && mainFormula.IsPercentual && FormulaHelper.IsMainFormula(mainFormula, formula) ?(mainFormula.TotalWeight ?? 1): 1);

            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            foreach (var compositionValue in formula.Composition)
            {
                compositionValue.AmountAbsolute = compositionValue.AmountOnBase;

                var dryMatterValue1 = 0.0;
                var referenceValue1 = 0.0;

                // True when this component itself is stated on dry matter or on the reference
                // nutrient and must be divided.
                bool calculateDMRef1 = compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name || compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name;

                // Values are gathered when either this component needs a divider or the caller
                // wants totals. Null or zero amounts are skipped: they contribute nothing and
                // leave the divider at 0.
                bool calculateDMRef2 = (calculateDMRef || calculateDMRef1) && compositionValue.AmountAbsolute != null && compositionValue.AmountAbsolute != 0;

                // A recipe-base component takes its dry-matter and reference values from its
                // sub-formula's weighted totals. That recursion also computes the sub-formula's
                // own amounts.
                if (compositionValue.IsRecipeBase)
                {
                    var subFormula = mainFormula.GetSubFormula(compositionValue.MaterialTypedId);
                    var (dm, rv) = await CalculateAmountsAbsolute(mainFormula, subFormula, calculateDMRef2);
                    dryMatterValue1 = dm;
                    referenceValue1 = rv;
                }
                else if (calculateDMRef2)
                {
                    // The ingredient analysis of the whole main formula is fetched and matched by
                    // component id and formula. No match leaves both values at 0.
                    var ingredientAnalysisValues = (await GetIngredientAnalysisFromComposition(mainFormula, mainFormula.FormulaRelatedData.FormulaCache, true, false, false)).FirstOrDefault(x => x.Match(compositionValue.Id, formula));
                    if (ingredientAnalysisValues != null)
                    {
                        // Dry matter is read only when a system dry-matter nutrient is configured.
                        // A missing analysis value or a null persisted value gives 0.
                        if (_systemNutrientDryMatterId.HasValue)
                        {
                            var analysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                            if (analysisValue != null)
                                dryMatterValue1 = analysisValue.PersistedValue ?? 0d;
                        }
                        if (mainFormula.HasValidReferenceNutrientAndValue)
                        {
                            var analysisValue = ingredientAnalysisValues.Analysis.GetByNutrientId(mainFormula.ReferenceNutrientId.Value);
                            if (analysisValue != null)
                                referenceValue1 = analysisValue.PersistedValue ?? 0d;
                        }
                    }
                }

                // Picks dry matter or the reference value as divider. A zero divider sets the
                // amount to 0 instead of dividing; that includes a null amount, whose values were
                // never gathered. Example: 0.5 on dry matter with DM 0.88 gives about 0.568.
                if (calculateDMRef1)
                {
                    var divider = compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name ?  dryMatterValue1 : referenceValue1;
                    if (divider == 0)
                    {
                        compositionValue.AmountAbsolute = 0;
                    }
                    else
                    {
                        compositionValue.AmountAbsolute = compositionValue.AmountAbsolute / divider;
                    }
                }

                // Ration scaling is applied after the base division, so dividers work on unscaled
                // amounts.
                compositionValue.AmountAbsolute = compositionValue.AmountAbsolute * totalWeight;

                // Only the visual amount gets ApplyFactor100 and unit conversion; AmountAbsolute
                // stays in base units.
                compositionValue.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_formulaHelper.ApplyFactor100(mainFormula, formula, compositionValue.AmountAbsolute, true));

                // calculateDMRef2 required a non-null amount, and the steps since keep it
                // non-null. Example: 0.6 with DM 0.9 and 0.4 with DM 0.5 add up to a dry-matter
                // total of 0.74.
                if (calculateDMRef && calculateDMRef2)
                {
                    dryMatterValue += compositionValue.AmountAbsolute.Value * dryMatterValue1;
                    referenceValue += compositionValue.AmountAbsolute.Value * referenceValue1;
                }
            }

            return new Tuple<double, double>(dryMatterValue, referenceValue);
        }

        // berekent percentages
        public async Task CalculateAmounts(Formula mainFormula)
        {
            // Converts absolute amounts back to AmountOnBase, starting at the main formula and
            // working down.
            await CalculateAmounts(mainFormula, mainFormula);
        }

        private async Task CalculateAmounts(Formula mainFormula, Formula formula)
        {
            var isMainFormula = FormulaHelper.IsMainFormula(mainFormula, formula);

            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            // Lazy keeps the reference-nutrient conversion, taken as the converted value of 1,
            // from running unless a component uses the reference base. All such components await
            // one shared task.
            var convertReferenceValueFromBaseFactor = new Lazy<Task<double?>>(async () => (await ConvertReferenceValueFromBase(mainFormula)).Invoke(1d));
            // Divisor that removes the main formula's ApplyFactor100 scaling from visual
            // dry-matter amounts.
            var factor = _formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1, true);

            // Percentual formulas with absolute composition divide by their absolute total, e.g.
            // 30 and 70 give 0.3 and 0.7. Otherwise the total is 1 and amounts are copied
            // unchanged.
            double total = formula.HasAbsoluteComposition && formula.IsPercentual ? CalculateAmountAbsoluteTotal(mainFormula, formula) : 1;

            // A zero total would divide by zero, so it falls back to 1 and the amounts pass
            // through unchanged.
            if (total == 0)
            {
                total = 1;
            }


            foreach (var compositionValue in formula.Composition)
            {
                // At the main level, dry-matter and reference-based components come from the
                // visual main amounts converted back. Every other component is derived from
                // AmountAbsolute.
                if (isMainFormula && compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name)
                    compositionValue.AmountOnBase = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.VisualAmountAbsoluteDMMain) / factor;
                else if (isMainFormula && compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name)
                    compositionValue.AmountOnBase = compositionValue.VisualAmountAbsoluteRefMain / await convertReferenceValueFromBaseFactor.Value;
                else
                    compositionValue.AmountOnBase = compositionValue.AmountAbsolute / total;
            }
            // Sub-formulas are handled after this level, each with its own total.
            foreach (var subFormula in formula.IncludedSubFormulas)
            {
                await CalculateAmounts(mainFormula, subFormula);
            }
        }

        /// <summary>
        /// Only the main formula and the formulas in its IncludedSubFormulas are visited; this loop
        /// itself does not recurse deeper.
        /// </summary>
        public async Task SetCompositionReferenceValues(Formula mainFormula)
        {
            foreach (var open in new List<Formula> { mainFormula }.Concat(mainFormula.IncludedSubFormulas))
            {
                foreach (var hit in open.Composition)
                {
                    hit.ReferenceVisualAmountAbsoluteMain = hit.VisualAmountAbsoluteMain;
                    hit.ReferenceVisualAmountAbsoluteDMMain = hit.VisualAmountAbsoluteDMMain;
                    hit.ReferenceVisualAmountAbsoluteRefMain = hit.VisualAmountAbsoluteRefMain;
                    hit.ReferenceVisualAmountPercentageMain = hit.VisualAmountPercentageMain;
                    hit.ReferenceVisualAmountPercentageDMMain = hit.VisualAmountPercentageDMMain;
                    hit.ReferenceVisualAmountPercentageRefMain = hit.VisualAmountPercentageRefMain;

                    hit.ReferenceVisualAmountPercentage = hit.VisualAmountPercentage;
                    hit.ReferenceVisualAmountPercentageDM = hit.VisualAmountPercentageDM;
                    hit.ReferenceVisualAmountPercentageRef = hit.VisualAmountPercentageRef;

                    // Ingoing-weight and concentrate references come from the FE and concentrate
                    // visual amounts.
                    hit.ReferenceVisualIngoingWeightSubRecipe = hit.VisualAmountAbsoluteFE;
                    hit.ReferenceVisualIngoingWeightConcentrate = hit.VisualAmountAbsoluteConcentrate;
                    hit.ReferenceVisualPercentConcentrate = hit.VisualAmountPercentageConcentrate;
                    hit.ReferenceVisualFeedingRate = hit.VisualFeedingRate;
                    hit.ReferenceVisualFeedingRateDM = hit.VisualFeedingRateDM;
                }
            }

            // Each chained assignment parses the serialized on-top value once and stores it both
            // on the visual item and in ReferenceValuesOnTop.
            mainFormula.VisualTotalAmountOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualTotalAmount = mainFormula.VisualTotalAmountOnTop.SerializedVisualValue.ToNullableDouble();
            mainFormula.VisualBasisAmountOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualBasisAmount = mainFormula.VisualBasisAmountOnTop.SerializedVisualValue.ToNullableDouble();
            mainFormula.VisualConcentrateAmountOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualConcentrateAmount = mainFormula.VisualConcentrateAmountOnTop.SerializedVisualValue.ToNullableDouble();
            mainFormula.VisualTotalWeightOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualTotalWeight = mainFormula.VisualTotalWeightOnTop.SerializedVisualValue.ToNullableDouble();

            // Total weight on dry matter is recorded only for rations.
            if (mainFormula is Ration n)
            {
                n.VisualTotalWeightDMOnTop.ReferenceVisualValue = n.ReferenceValuesOnTop.ReferenceVisualTotalWeightDM = n.VisualTotalWeightDMOnTop.SerializedVisualValue.ToNullableDouble();
            }

            mainFormula.VisualBasisWeightOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualBasisWeight = mainFormula.VisualBasisWeightOnTop.SerializedVisualValue.ToNullableDouble();
            mainFormula.VisualConcentrateWeightOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualConcentrateWeight = mainFormula.VisualConcentrateWeightOnTop.SerializedVisualValue.ToNullableDouble();
            mainFormula.VisualNetWeightOnTop.ReferenceVisualValue = mainFormula.ReferenceValuesOnTop.ReferenceVisualNetWeight = mainFormula.VisualNetWeightOnTop.SerializedVisualValue.ToNullableDouble();

            // For recipes, feeding-rate visual references are set only on the visual items, while
            // ReferenceValuesOnTop keeps the raw type name and value.
            if (mainFormula is Recipe m)
            {
                m.VisualFeedingRateOnTop.ReferenceVisualValue = m.VisualFeedingRateOnTop.SerializedVisualValue.ToNullableDouble();
                m.VisualFeedingRateDMOnTop.ReferenceVisualValue = m.VisualFeedingRateDMOnTop.SerializedVisualValue.ToNullableDouble();
                m.ReferenceValuesOnTop.ReferenceFeedingRateTypeName = m.FeedingRateTypeName;
                m.ReferenceValuesOnTop.ReferenceFeedingRateValue = m.FeedingRateValue;
            }

            // Runs last so the derived reference amounts are built from the snapshot above.
            await CalculateReferenceAmountsFormulaAndSubRecipes(mainFormula);
        }
    }
}

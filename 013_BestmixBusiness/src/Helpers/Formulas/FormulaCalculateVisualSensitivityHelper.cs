/*
 * Turns the optimizer's sensitivity results on each constraint of a formula (cost per unit and the
 * cost range from/till) into display values by scaling them with unit-system and composition
 * factors. The public entry builds a unit converter and the composition-amount helpers once, then
 * walks the material, general, consolidated, internal, external, declaration and nutrient
 * constraints in a fixed order. For recipe-base materials it recurses into sub-formulas, while all
 * factors stay tied to the main formula. Each category derives two factors: one divides CostUnit,
 * the other multiplies CostFrom and CostTill. The shared private CalculateVisualSensitivity at the
 * end writes both. The nutrient cache and the dry-matter and moisture ids are read once in the
 * constructor and reused by every call.
 */
#nullable enable
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Formulas
{
    public sealed class FormulaCalculateVisualSensitivityHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;

        /// <summary>
        /// Every cached nutrient keyed by Id; ToDictionary throws if two cached nutrients share an
        /// Id.
        /// </summary>
        private readonly Dictionary<int, ListNutrient> _nutrients;
        /// <summary>
        /// Ids of nutrients flagged RecalculateInEndProduct, used by the premix scaling rules in
        /// the nutrient pass.
        /// </summary>
        private readonly HashSet<int> _nutrientsWithRecalculateOnEndProduct;
        /// <summary>
        /// GetValueOrDefault yields 0 when the setting is unset, so the id comparisons in the
        /// nutrient pass then match only a nutrient whose Id is 0.
        /// </summary>
        private readonly int _dryMatterNutrientId;
        private readonly int _moistureNutrientId;


        /// <summary>
        /// Snapshots the nutrient cache at construction, so nutrients added to the cache later are
        /// not seen by this instance.
        /// </summary>
        public FormulaCalculateVisualSensitivityHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;

            _nutrients = _businessServices.ListObjectCache.Get<ListNutrient>().ToDictionary(n => n.Id);
            _nutrientsWithRecalculateOnEndProduct = new HashSet<int>(_nutrients.Where(x => x.Value.RecalculateInEndProduct).Select(x => x.Key));
            _dryMatterNutrientId = _businessServices.ApplicationSettings.SystemNutrientDryMatterId.GetValueOrDefault();
            _moistureNutrientId = _businessServices.ApplicationSettings.SystemNutrientMoistureId.GetValueOrDefault();
        }

        /// <summary>
        /// Passes the main formula as both the main and the current formula; recursion later swaps
        /// only the current one. The converter and helpers are rebuilt per call, so they reflect
        /// settings at call time.
        /// </summary>
        public async Task CalculateVisualSensitivity(Formula mainFormula)
        {
            var formulaHelper = new FormulaHelper(_businessServices);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper);
            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(mainFormula);

            await CalculateVisualSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, mainFormula, formulaHelper);
        }
        /// <summary>
        /// Material constraints run first and recurse depth-first into recipe-base sub-formulas, so
        /// each sub-formula gets every category before the parent continues. Nutrients run last
        /// because they need an analysis calculator built per formula.
        /// </summary>
        private async Task CalculateVisualSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            await CalculateVisualMaterialSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, formula, formulaHelper);
            CalculateVisualGeneralConstraintsSensitivity(unitConverterComposition, mainFormula, formula, formulaHelper);
            CalculateVisualConsolidatedMaterialSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, formula, formulaHelper);
            CalculateVisualInternalMaterialSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, formula, formulaHelper);
            CalculateVisualExternalMaterialSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, formula, formulaHelper);
            CalculateVisualDeclarationSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, formula, formulaHelper);
            await CalculateVisualNutrientSensitivity(mainFormula, formula, formulaHelper);
        }

        private async Task CalculateVisualMaterialSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            var isMainFormula = FormulaHelper.IsMainFormula(mainFormula, formula);
            // This factor depends only on the main formula, so it is computed once and reused for
            // every VisualFromValue in the loop.
            var mainFormulaCompositionFactor = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, mainFormula.HasAbsoluteComposition || !mainFormula.IsPercentual).Value;
            // Master constraints are looked up only for sub-formulas; a constraint on the main
            // formula always uses its own constraint type.
            var hasMainMaterialConstraints = !isMainFormula && mainFormula.MainMaterialConstraints.Any();
            foreach (var materialConstraint in formula.MaterialConstraints)
            {
                MainMaterialConstraint? materialConstraintMaster = null;
                if (hasMainMaterialConstraints)
                {
                    // The key combines the material's identity with the owning sub-formula's
                    // identity, so the same material in two sub-formulas resolves to different
                    // masters.
                    materialConstraintMaster = mainFormula.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id).DomainKey);
                }

                // When no master was found the sub-formula's own constraint supplies the type;
                // otherwise the master's type overrides it for all factors below.
                var materialConstraintType = ((IHasMaterialConstraint?)materialConstraintMaster ?? materialConstraint).ConstraintType;
                var materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, formula, materialConstraintType, convertReferenceValueFromBase, unitConverterComposition);
                var materialVisualCostPerUnitFactor = CalculateMaterialVisualCostPerUnitFactor(formulaHelper, mainFormula, formula, materialConstraintType, materialConstraintFactorWithoutFactor100);
                // The flag here is the plain IsAbsOrDmConstraint result, whereas
                // CalculateMaterialVisualCostPerUnitFactor uses its negation, so the range and
                // cost-unit factors take opposite branches of ApplyFactor100.
                var formulaCompositionFactor = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, materialConstraintType.IsAbsOrDmConstraint()).Value;

                CalculateVisualSensitivity(materialConstraint, materialVisualCostPerUnitFactor, materialConstraintFactorWithoutFactor100 * formulaCompositionFactor);

                if (materialConstraint.FromValue == null)
                {
                    materialConstraint.VisualFromValue = null;
                }
                else
                {
                    // VisualFromValue ignores the constraint's own type and converts as Absolute
                    // or Amount depending only on whether the main formula has an absolute
                    // composition. This overwrites the factor used above, which is why the
                    // sensitivity call comes first.
                    materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, formula, mainFormula.HasAbsoluteComposition ? BestmixFormulaMaterialConstraintType.Absolute : BestmixFormulaMaterialConstraintType.Amount, convertReferenceValueFromBase, unitConverterComposition);
                    materialConstraint.VisualFromValue = materialConstraint.FromValue * materialConstraintFactorWithoutFactor100 * mainFormulaCompositionFactor;
                }

                // Recursion happens before the prices are copied, but the prices of this
                // constraint do not depend on the sub-formula result.
                if (materialConstraint.IsRecipeBase)
                {
                    var subFormula = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
                    await CalculateVisualSensitivity(unitConverterComposition, formulaCalculateCompositionAmountsHelper, convertReferenceValueFromBase, mainFormula, subFormula, formulaHelper);
                }

                // Prices are copied to their visual fields unscaled.
                materialConstraint.VisualLowerPrice = materialConstraint.LowerPrice;
                materialConstraint.VisualUpperPrice = materialConstraint.UpperPrice;
            }
        }
        /// <summary>
        /// Derives the cost-unit divisor in two steps. The first call gives f1 for the constraint
        /// type. The second is applied to 1/f1 for the current formula's percentual state, and its
        /// reciprocal becomes the divisor. For example, if f1 were 100 and the second call passed
        /// 1/100 through unchanged, the divisor is 100, and a material factor of 2 yields 0.02.
        /// </summary>
        public static double CalculateMaterialVisualCostPerUnitFactor(FormulaHelper formulaHelper, Formula mainFormula, Formula formula, BestmixFormulaMaterialConstraintType materialConstraintType, double materialConstraintFactorWithoutFactor100)
        {
            var compositionFactor = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, !materialConstraintType.IsAbsOrDmConstraint()).Value;
            compositionFactor = 1 / formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D / compositionFactor, !formula.HasAbsoluteComposition && formula.IsPercentual).Value;

            return materialConstraintFactorWithoutFactor100 / compositionFactor;
        }

        private static void CalculateVisualGeneralConstraintsSensitivity(UnitConverterComposition unitConverterComposition, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            // General constraints exist only on rations; any other formula type is skipped.
            if (formula is not Ration ration)
            {
                return;
            }

            var compositionDenominatorFactor = formulaHelper.ApplyCompositionDisplayFactor(ration, ration);

            foreach (var generalConstraint in ration.GeneralConstraints)
            {
                // Picks the cost-unit factor: amount constraints use the base-to-unit-system
                // conversion of 1, the two concentrate percentage types use a fixed 100, other
                // percent constraints use the ration's composition display factor, and everything
                // else uses 1. The null-forgiving Value throws if the converter returns null.
                var factorCostUnit = generalConstraint.IsAmountConstraint ? unitConverterComposition.ConvertValueFromBaseToUnitSystem(1)!.Value :
                    generalConstraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name || generalConstraint.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name ? 100D :
                    generalConstraint.IsPercentConstraint ? compositionDenominatorFactor : 1D;

                // Display and calculation factors use complementary flags, so a given constraint
                // gets the factor-100 adjustment on exactly one side.
                var factorMainFormulaDisplay = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, !generalConstraint.IsAbsOrDmConstraint()).Value;
                var factorMainFormulaCalculation = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, generalConstraint.IsAbsOrDmConstraint()).Value;

                // Cost per unit is divided by the unit factor over the display factor, while the
                // ranges are multiplied by the unit factor and the calculation factor.
                CalculateVisualSensitivity(generalConstraint, factorCostUnit / factorMainFormulaDisplay, factorCostUnit * factorMainFormulaCalculation);
            }
        }

        private static void CalculateVisualConsolidatedMaterialSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            foreach (var consolidatedMaterialConstraint in formula.ConsolidatedMaterialConstraints)
            {
                var constraintType = consolidatedMaterialConstraint.ConstraintType;
                // Consolidated constraints take their material factor from the main formula alone,
                // unlike plain material constraints, which pass the current formula.
                var materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, mainFormula, constraintType, convertReferenceValueFromBase, unitConverterComposition);

                var factorDisplay = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, !constraintType.IsAbsOrDmConstraint()).Value;
                // The second ApplyFactor100 receives the current formula as its second argument,
                // and the flag follows the current formula's percentual state.
                factorDisplay = 1 / formulaHelper.ApplyFactor100(mainFormula, formula, 1D / factorDisplay, !formula.HasAbsoluteComposition && formula.IsPercentual).Value;

                var factorRanges = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, constraintType.IsAbsOrDmConstraint()).Value;

                CalculateVisualSensitivity(consolidatedMaterialConstraint, materialConstraintFactorWithoutFactor100 / factorDisplay, materialConstraintFactorWithoutFactor100 * factorRanges);
            }
        }

        private static void CalculateVisualInternalMaterialSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            foreach (var internalMaterialConstraint in formula.InternalMaterialConstraints)
            {
                var constraintType = internalMaterialConstraint.ConstraintType;
                // This overload also takes the constraint's DomainSubTypeName, so the factor can
                // differ per internal sub-type.
                var materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, mainFormula, internalMaterialConstraint.DomainSubTypeName, constraintType, convertReferenceValueFromBase, unitConverterComposition);

                var factorDisplay = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, !constraintType.IsAbsOrDmConstraint()).Value;
                factorDisplay = 1 / formulaHelper.ApplyFactor100(mainFormula, formula, 1D / factorDisplay, !formula.HasAbsoluteComposition && formula.IsPercentual).Value;

                var factorRanges = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, constraintType.IsAbsOrDmConstraint()).Value;

                CalculateVisualSensitivity(internalMaterialConstraint, materialConstraintFactorWithoutFactor100 / factorDisplay, materialConstraintFactorWithoutFactor100 * factorRanges);
            }
        }

        private static void CalculateVisualExternalMaterialSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            foreach (var externalMaterialConstraint in formula.ExternalMaterialConstraints)
            {
                var constraintType = externalMaterialConstraint.ConstraintType;
                var materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, mainFormula, externalMaterialConstraint.ExtraConstraintTypeName, constraintType, convertReferenceValueFromBase, unitConverterComposition);

                // Ratio constraints always take the display adjustment, whatever their constraint
                // type.
                var factorDisplay = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, externalMaterialConstraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name || !constraintType.IsAbsOrDmConstraint()).Value;
                factorDisplay = 1 / formulaHelper.ApplyFactor100(mainFormula, formula, 1D / factorDisplay, !formula.HasAbsoluteComposition && formula.IsPercentual).Value;

                // Only Sum constraints scale their ranges by the composition factor; every other
                // external type keeps factor 1, so its ranges use the material factor alone.
                var factorRanges = externalMaterialConstraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name ? formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, constraintType.IsAbsOrDmConstraint()).Value : 1;

                CalculateVisualSensitivity(externalMaterialConstraint, materialConstraintFactorWithoutFactor100 / factorDisplay, materialConstraintFactorWithoutFactor100 * factorRanges);
            }
        }

        private static void CalculateVisualDeclarationSensitivity(UnitConverterComposition unitConverterComposition, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, Func<double?, double?> convertReferenceValueFromBase, Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            // A null or empty set list skips the pass, and nothing is computed.
            if (formula.DeclarationConstraintSets != null && formula.DeclarationConstraintSets.Any())
            {
                // Declaration constraints always use the Amount type, so one pair of factors is
                // computed and shared by every constraint in every set.
                var constraintType = BestmixFormulaMaterialConstraintType.Amount;
                var materialConstraintFactorWithoutFactor100 = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(mainFormula, formula, constraintType, convertReferenceValueFromBase, unitConverterComposition);

                var factorDisplay = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, !constraintType.IsAbsOrDmConstraint()).Value;
                factorDisplay = 1 / formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D / factorDisplay, !formula.HasAbsoluteComposition && formula.IsPercentual).Value;

                foreach (var declarationConstraintSet in formula.DeclarationConstraintSets)
                    foreach (var declarationConstraint in declarationConstraintSet.LabelingListOfIngredientDetailExtraConstraints)
                    {
                        // The ranges here are multiplied by the material factor only, without any
                        // composition factor.
                        CalculateVisualSensitivity(declarationConstraint, materialConstraintFactorWithoutFactor100 / factorDisplay, materialConstraintFactorWithoutFactor100);
                    }
            }
        }

        private async Task CalculateVisualNutrientSensitivity(Formula mainFormula, Formula formula, FormulaHelper formulaHelper)
        {
            // The calculator is built per formula with that formula's analysis base unit, so
            // sub-formulas convert nutrients on their own basis.
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, formula.PerBaseForAnalysisUnit);

            var factorForIHasPremix = 1D;
            // Premix scaling applies only to the main formula's own constraints, detected by equal
            // domain keys, and only when it calculates its analysis on the end product. A missing
            // inclusion rate defaults to 1, which leaves values unscaled.
            if (mainFormula is IHasPremixOption mainFormulaPremix && mainFormulaPremix.CalculateAnalysisOnEndProduct && mainFormula.DomainKey == formula.DomainKey)
            {
                factorForIHasPremix = mainFormulaPremix.InclusionRate.GetValueOrDefault(1);
            }
            CalculateVisualNutrientSensitivity(mainFormula, formula.NutrientConstraints, analysisCalculator, formulaHelper, factorForIHasPremix);
            // Basis and concentrate nutrient constraints are never premix-scaled and use the
            // default factor of 1.
            CalculateVisualNutrientSensitivity(mainFormula, formula.BasisNutrientConstraints, analysisCalculator, formulaHelper);
            CalculateVisualNutrientSensitivity(mainFormula, formula.ConcentrateNutrientConstraints, analysisCalculator, formulaHelper);
            CalculateVisualConcentrateRatioSensitivity(mainFormula, formula, analysisCalculator, formulaHelper);
        }

        /// <summary>
        /// Entry for a recipe base with a caller-supplied calculator. The recipe base acts as its
        /// own main formula, there is no domain-key check, and only its NutrientConstraints are
        /// processed.
        /// </summary>
        public void CalculateVisualNutrientSensitivity(RecipeBase formula, AnalysisCalculator analysisCalculator)
        {
            var formulaHelper = new FormulaHelper(_businessServices);
            var factorForIHasPremix = 1D;
            if (formula.CalculateAnalysisOnEndProduct)
            {
                factorForIHasPremix = formula.InclusionRate.GetValueOrDefault(1);
            }

            CalculateVisualNutrientSensitivity(formula, formula.NutrientConstraints, analysisCalculator, formulaHelper, factorForIHasPremix);
        }

        private void CalculateVisualNutrientSensitivity(Formula mainFormula, NutrientConstraintCollection nutrientConstraints, AnalysisCalculator calculator, FormulaHelper formulaHelper, double factorForIHasPremix = 1.0, bool applyHasPremixOptionOnRef = false)
        {
            // Computed once per collection from the main formula and used as the cost-unit divisor
            // for every constraint in it.
            double formulaCompositionFactor = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, mainFormula.HasAbsoluteComposition || !mainFormula.IsPercentual).Value;

            foreach (var constraint in nutrientConstraints)
            {
                // The dictionary indexer throws if a constraint references a nutrient missing from
                // the cache snapshot.
                bool isSumNutrient = _nutrients[constraint.NutrientId].IsSum;
                // Converts one base unit to the display unit for this nutrient and constraint
                // type; a null result becomes 0.
                double constraintValue = calculator.ConvertValueToDisplayValue(1, constraint.NutrientId, constraint.ConstraintTypeName) ?? 0;
                // The tolerance skips all premix scaling when the inclusion rate is effectively 1.
                if ((Math.Abs(factorForIHasPremix - 1D) > 0.00001))
                {
                    // On-product and absolute constraints are scaled when the nutrient is
                    // recalculated in the end product or is a sum nutrient. The non-short-circuit
                    // | gives the same result as ||. For example, a rate of 0.05 turns a display
                    // value of 10 into 0.5.
                    if (((constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name) ||
                    (constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name)) &&
                    (_nutrientsWithRecalculateOnEndProduct.Contains(constraint.NutrientId) | isSumNutrient))
                    {
                        constraintValue *= factorForIHasPremix;
                    }
                    else if ((constraint.NutrientId == _dryMatterNutrientId || constraint.NutrientId == _moistureNutrientId ||
                    _nutrients.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true) &&
                    constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name &&
                    (_nutrientsWithRecalculateOnEndProduct.Contains(constraint.NutrientId) | isSumNutrient))
                    {
                        constraintValue *= factorForIHasPremix;
                    }
                    else if (applyHasPremixOptionOnRef &&
                    constraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnRef.Name &&
                    (_nutrientsWithRecalculateOnEndProduct.Contains(constraint.NutrientId) | isSumNutrient))
                    {
                        constraintValue *= factorForIHasPremix;
                    }
                }
                // Cost per unit is divided by the display value over the composition factor, and
                // the ranges are multiplied by the display value.
                CalculateVisualSensitivity(constraint, constraintValue / formulaCompositionFactor, constraintValue);
            }

        }

        private static void CalculateVisualConcentrateRatioSensitivity(Formula mainFormula, Formula formula, AnalysisCalculator calculator, FormulaHelper formulaHelper)
        {
            if (formula.ConcentrateRatioConstraints is not null)
            {
                double formulaCompositionFactor = formulaHelper.ApplyFactor100(mainFormula, mainFormula, 1D, mainFormula.HasAbsoluteComposition || !mainFormula.IsPercentual).Value;

                foreach (var constraint in formula.ConcentrateRatioConstraints)
                {
                    // Concentrate ratios always convert as on-product, whatever the constraint's
                    // own type.
                    double constraintValue = calculator.ConvertValueToDisplayValue(1, constraint.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name) ?? 0;

                    CalculateVisualSensitivity(constraint, constraintValue / formulaCompositionFactor, constraintValue);
                }
            }
        }

        /// <summary>
        /// Central writer: dividing CostUnit and multiplying CostFrom and CostTill keeps cost per
        /// unit times amount consistent. For example, with both factors at 100, a CostUnit of 5
        /// becomes 0.05 and a CostFrom of 0.2 becomes 20.
        /// </summary>
        private static void CalculateVisualSensitivity(IHasRestrictionSensitivity constraint, double factorCostUnit, double factorRanges)
        {
            constraint.VisualCostUnit = constraint.CostUnit / factorCostUnit;
            constraint.VisualCostFrom = constraint.CostFrom * factorRanges;
            constraint.VisualCostTill = constraint.CostTill * factorRanges;
        }
    }
}

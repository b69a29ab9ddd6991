/*
 * For each value argument in the JSON payload, sets a nutrient constraint's target on Entity and
 * on its related formulas. The display value is converted to a stored target by an analysis
 * calculator built once per call. For premix formulas that calculate on the end product, the
 * target is then divided by the inclusion rate, and the result is written to the matching ingoing
 * nutrient constraint. Every related formula that gets past the skip checks is marked as no longer
 * optimal.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaFoodSetNutrientValue", false)]
    public class FormulaFoodSetNutrientValue : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // One calculator is shared by all value arguments in this call.
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);
            var formulaSetNutrientValueArg = args.Json.FromJson<FormulaFoodSetNutrientValueArg>();
            foreach (var valueArg in formulaSetNutrientValueArg.ValueArgs)
            {
                // A missing constraint skips only that related formula; the remaining arguments
                // still run.
                Execute(analysisCalculator, formulaSetNutrientValueArg, valueArg);
            }
            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Applies a single value argument to every formula returned by DetermineRelatedFormulas
        /// for Entity.
        /// </summary>
        private void Execute(AnalysisCalculator calculator, FormulaFoodSetNutrientValueArg formulaSetNutrientValueArg, FormulaFoodSetNutrientValueArg.ValueArg valueArg)
        {
            var nutrientId = valueArg.NutrientId;
            var fieldName = formulaSetNutrientValueArg.FieldName;
            var updateClones = formulaSetNutrientValueArg.UpdateClones;
            var typedId = Entity.GetTypedId();
            var constraintTypeName = valueArg.ConstraintTypeName;
            double? visualTarget = null;
            double? target = null;
            var formulaTypedIds = CreateRelatedFormulasHelper.Create(BusinessServices).DetermineRelatedFormulas(Entity, typedId,
                false, true, updateClones);

            var formulaHelper = new FormulaHelper(BusinessServices);
            var calculateVisualNutrientConstraintsHelper = new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices);
            foreach (var (typedIdRelatedFormula, applyToLastModified, useResultValueAsNewTargetValue) in formulaTypedIds)
            {
                typedId = typedIdRelatedFormula;
                var selfOrSubFormula = Entity.GetSelfOrSubFormula(typedId);

                // A null NewValue leaves both targets null, so the constraint's target is cleared
                // instead of set.
                visualTarget = valueArg.NewValue != null ? System.Convert.ToDouble(valueArg.NewValue) : null;

                // The conversion depends on both the nutrient and the constraint type.
                target = calculator.ConvertDisplayValueToValue(visualTarget, nutrientId, constraintTypeName);
                bool shouldApplyHasPremixOptionOnRef = calculateVisualNutrientConstraintsHelper.ShouldApplyHasPremixOptionOnRef(selfOrSubFormula.HasValidReferenceNutrientAndValue, selfOrSubFormula.ReferenceNutrientId);
                bool shouldApplyFactorOnPremixOrOnEndProduct = calculateVisualNutrientConstraintsHelper.ShouldApplyFactorOnPremixOrOnEndProduct(nutrientId, constraintTypeName, shouldApplyHasPremixOptionOnRef);

                if (selfOrSubFormula is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct && shouldApplyFactorOnPremixOrOnEndProduct)
                {
                    // For example, a target of 2.0 with an inclusion rate of 0.04 becomes 50. A
                    // null target stays null.
                    target = target / hasPremixOption.InclusionRate;
                }

                var ingoingNutrientConstraints = selfOrSubFormula.IngoingNutrientConstraints;
                var ingoingNutrientConstraint = ingoingNutrientConstraints.FirstOrDefault(x => x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);
                // A constraint is created only for OnProduct with a non-null value; any other
                // missing constraint skips this formula.
                if (ingoingNutrientConstraint == null)
                {
                    //when OnProduct(ornaming) nutrients is not present, and in Mixapp an OnProduct nutrient has been added also add it here
                    if (constraintTypeName != BestmixFormulaNutrientValueType.OnProduct.Name || valueArg.NewValue == null)
                    {
                        // Skips only this related formula; later related formulas are still
                        // updated.
                        continue;
                    }
                    // New constraints are switched on through Use so they take part in optimizing.
                    ingoingNutrientConstraint = new IngoingNutrientConstraint
                    {
                        NutrientId = nutrientId,
                        ConstraintTypeName = constraintTypeName,
                        Use = true
                    };
                    ingoingNutrientConstraints.Add(ingoingNutrientConstraint);
                }
                // Only the VisualTarget field name writes values; other field names change nothing
                // here.
                if (fieldName == nameof(IngoingNutrientConstraint.VisualTarget))
                {
                    ingoingNutrientConstraint.VisualTarget = visualTarget;
                    ingoingNutrientConstraint.Target = target;
                    //do not set other values like VisualMin IngoingNutrientConstraints.SetValue()
                }

                // This runs for each formula that reaches this point, even when no value was
                // written.
                formulaHelper.SetOptimizationInvalid(selfOrSubFormula);
            }
        }
    }
}

/*
 * Clears the stored reference values of the current formula so that later comparisons start from
 * no reference. Composition references are reset first through one helper. Analysis references are
 * reset next through an awaited calculator, then concentrate ratio references when constraints
 * exist, then parameter references. After that the price, weight and amount references on top,
 * with the visual copies shown beside them, are set to null, plus extra fields for rations and
 * recipes. Finally the ids of all included sub formulas are passed to SetChangedSubFormulas.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaResetReference", false)]
public class FormulaResetReference : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // One helper instance serves both composition resets, and the consolidated composition
        // references are reset after the plain ones.
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);

        formulaCalculateCompositionAmountsHelper.ResetCompositionReferenceValues(Entity);

        formulaCalculateCompositionAmountsHelper.ResetConsolidatedCompositionReferenceValues(Entity);

        // The calculator is built asynchronously for this formula with its PerBaseForAnalysisUnit,
        // which is why Execute is async; the null-forgiving operator asserts BusinessServices is
        // set here.
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices!, Entity.PerBaseForAnalysisUnit);

        // The parameterless overload runs for every formula, while the overload taking the basis
        // and concentrate analyses runs only for formulas formulated as a concentrate.
        analysisCalculator.ResetAnalysisReferenceValues();

        if (Entity.FormulateAsConcentrate)
        {
            analysisCalculator.ResetAnalysisReferenceValues(Entity.BasisAnalysis, Entity.ConcentrateAnalysis);
        }

        // The null check and Any() together guard the ratio reset, so a formula without
        // concentrate ratio constraints never builds a ConcentrateRatiosCalculator.
        if (Entity.ConcentrateRatioConstraints is not null && Entity.ConcentrateRatioConstraints.Any())
        {
            var concentrateRatiosCalculator = new ConcentrateRatiosCalculator(BusinessServices);

            concentrateRatiosCalculator.ResetConcentrateRatioReferenceValues(Entity);
        }

        // Parameter references live in the formula's ParameterValues and are cleared by a helper
        // built without services.
        var parameterReferenceHelper = new ParameterReferenceHelper();

        parameterReferenceHelper.ResetParameterReferenceValues(Entity.ParameterValues);

        // Each chained assignment runs right to left: the raw reference is nulled first, then its
        // visual reference, then the reference shown by the visual element, so all three stay in
        // step. The (double?)null cast gives the chain a nullable double type, so every target
        // receives the same null.
        Entity.VisualTotalPriceOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualTotalPrice = Entity.ReferencePricesOnTop.ReferenceTotalPrice = (double?)null;

        Entity.VisualBasisPriceOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualBasisPrice = Entity.ReferencePricesOnTop.ReferenceBasisPrice = (double?)null;

        Entity.VisualConcentratePriceOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualConcentratePrice = Entity.ReferencePricesOnTop.ReferenceConcentratePrice = (double?)null;

        Entity.VisualTotalPriceOnProductOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct = Entity.ReferencePricesOnTop.ReferenceTotalPriceOnProduct = (double?)null;

        Entity.VisualBasisPriceOnProductOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualBasisPriceOnProduct = Entity.ReferencePricesOnTop.ReferenceBasisPriceOnProduct = (double?)null;

        Entity.VisualConcentratePriceOnProductOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualConcentratePriceOnProduct = Entity.ReferencePricesOnTop.ReferenceConcentratePriceOnProduct = (double?)null;

        Entity.VisualPricePerReferenceNutrientOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualPricePerReferenceNutrient = Entity.ReferencePricesOnTop.ReferencePricePerReferenceNutrient = (double?)null;

        Entity.VisualTotalPricePerReferenceNutrientOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualTotalPricePerReferenceNutrient = Entity.ReferencePricesOnTop.ReferenceTotalPricePerReferenceNutrient = (double?)null;

        Entity.VisualBasisPricePerReferenceNutrientOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualBasisPricePerReferenceNutrient = Entity.ReferencePricesOnTop.ReferenceBasisPricePerReferenceNutrient = (double?)null;

        Entity.VisualConcentratePricePerReferenceNutrientOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualConcentratePricePerReferenceNutrient = Entity.ReferencePricesOnTop.ReferenceConcentratePricePerReferenceNutrient = (double?)null;

        Entity.VisualOverlayPriceOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualOverlayPrice = Entity.ReferencePricesOnTop.ReferenceOverlayPrice = (double?)null;

        // For the active product prices the visual element's ReferenceValue is the property
        // cleared, together with the visual and raw active product price references.
        Entity.VisualProductPriceOnTop.ReferenceValue = Entity.ReferencePricesOnTop.ReferenceVisualActiveProductPrice = Entity.ReferencePricesOnTop.ReferenceActiveProductPrice = (double?)null;

        // The concentrate active product price clears its visual and raw references the same way.
        Entity.VisualConcentrateProductPriceOnTop.ReferenceValue = Entity.ReferencePricesOnTop.ReferenceVisualConcentrateActiveProductPrice = Entity.ReferencePricesOnTop.ReferenceConcentrateActiveProductPrice = (double?)null;

        Entity.VisualProductionCostOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualProductionCost = Entity.ReferencePricesOnTop.ReferenceProductionCost = (double?)null;

        Entity.VisualMarginOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualMargin = Entity.ReferencePricesOnTop.ReferenceMargin = (double?)null;

        Entity.VisualAddedCostOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualAddedCost = Entity.ReferencePricesOnTop.ReferenceAddedCost = (double?)null;
        Entity.VisualAddedCostConcentrateOnTop.ReferenceVisualValue = Entity.ReferencePricesOnTop.ReferenceVisualAddedCostConcentrate = Entity.ReferencePricesOnTop.ReferenceAddedCostConcentrate = (double?)null;

        // Weights and amounts come from ReferenceValuesOnTop rather than ReferencePricesOnTop but
        // are cleared with the same three-target chain.
        Entity.VisualTotalWeightOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualTotalWeight = Entity.ReferenceValuesOnTop.ReferenceTotalWeight = (double?)null;

        // Only Ration exposes the dry matter weight reference, so the pattern match limits that
        // reset to rations.
        if (Entity is Ration ration)
        {
            ration.VisualTotalWeightDMOnTop.ReferenceVisualValue = ration.ReferenceValuesOnTop.ReferenceVisualTotalWeightDM = ration.ReferenceValuesOnTop.ReferenceTotalWeightDM = (double?)null;

            // The concentrate percentages have only two targets each: the visual reference value
            // and one stored reference, with no separate visual reference field.
            if (ration.FormulateAsConcentrate)
            {
                ration.VisualPercentageConcentrateOnProduct.ReferenceVisualValue = ration.ReferenceValuesOnTop.ReferencePercentageConcentrateOnProduct = (double?)null;
                ration.VisualPercentageConcentrateInDm.ReferenceVisualValue = ration.ReferenceValuesOnTop.ReferencePercentageConcentrateInDM = (double?)null;
            }
        }

        Entity.VisualBasisWeightOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualBasisWeight = Entity.ReferenceValuesOnTop.ReferenceBasisWeight = (double?)null;

        Entity.VisualConcentrateWeightOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualConcentrateWeight = Entity.ReferenceValuesOnTop.ReferenceConcentrateWeight = (double?)null;

        Entity.VisualTotalAmountOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualTotalAmount = Entity.ReferenceValuesOnTop.ReferenceTotalAmount = (double?)null;

        Entity.VisualBasisAmountOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualBasisAmount = Entity.ReferenceValuesOnTop.ReferenceBasisAmount = (double?)null;

        Entity.VisualConcentrateAmountOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualConcentrateAmount = Entity.ReferenceValuesOnTop.ReferenceConcentrateAmount = (double?)null;

        Entity.VisualNetWeightOnTop.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferenceVisualNetWeight = Entity.ReferenceValuesOnTop.ReferenceNetWeight = (double?)null;

        // Recipes also hold a feeding rate reference, which is cleared as both its type name and
        // its value, along with the two visual feeding rate elements.
        if (Entity is Recipe recipe)
        {
            recipe.ReferenceValuesOnTop.ReferenceFeedingRateTypeName = null;
            recipe.ReferenceValuesOnTop.ReferenceFeedingRateValue = null;

            recipe.VisualFeedingRateOnTop.ReferenceVisualValue = null;
            recipe.VisualFeedingRateDMOnTop.ReferenceVisualValue = null;
        }

        // Select is deferred, so the typed ids are produced only when SetChangedSubFormulas
        // enumerates the sequence.
        var IncludedSubFormulas = Entity.IncludedSubFormulas.Select(x => x.GetTypedId());

        // Hands the ids of all included sub formulas to SetChangedSubFormulas once every reference
        // above has been cleared.
        Entity.SetChangedSubFormulas(IncludedSubFormulas);
        
        // Because the method is async, the plain FunctionResponse.Ok result is returned and
        // wrapped in the task.
        return FunctionResponse.Ok();
    }
}

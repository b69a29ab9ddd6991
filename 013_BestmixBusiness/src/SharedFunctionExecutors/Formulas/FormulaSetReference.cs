/*
 * Captures the formula's current results as reference values: composition amounts, analysis (and,
 * when formulating as a concentrate, the basis-to-concentrate analysis), concentrate ratios,
 * parameter values and prices. For a Ration formulated as a concentrate, it also copies the two
 * concentrate-percentage general constraints into the reference fields. Finally, it refreshes dry
 * matter and on-product and on-DM values for each included sub-formula, then records those
 * sub-formulas as changed.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetReference))]
    public class FormulaSetReference : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var formulaCalculateCompositionHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
            await formulaCalculateCompositionHelper.SetCompositionReferenceValues(Entity);

            // This calculator is built once and later passed to the concentrate ratio step, so the
            // ratios are taken from the same calculator whose analysis references were just set.
            var analysisHelper = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices, Entity.PerBaseForAnalysisUnit);
            analysisHelper.SetAnalysisReferenceValues();
            if (Entity.FormulateAsConcentrate)
            {
                // The second call stores references for the basis analysis against the concentrate
                // analysis, which exist only in concentrate formulation.
                analysisHelper.SetAnalysisReferenceValues(Entity.BasisAnalysis, Entity.ConcentrateAnalysis);
            }

            // A null or empty constraint collection skips both the ratio calculator and its
            // reference step.
            if (Entity.ConcentrateRatioConstraints != null && Entity.ConcentrateRatioConstraints.Any())
            {
                var concentrateRatiosCalculator = new ConcentrateRatiosCalculator(BusinessServices);
                await concentrateRatiosCalculator.SetConcentrateRatioReferenceValues(Entity, analysisHelper);
            }

            var parameterReferenceHelper = new ParameterReferenceHelper();
            parameterReferenceHelper.SetParameterReferenceValues(Entity.ParameterValues);

            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
            await formulaCalculatePricesHelper.SetReferencePricesOnTop(Entity);

            if (Entity is Ration ration && ration.FormulateAsConcentrate)
            {
                // Both the PercentageConcentrate and PercentageDMConcentrate general constraints
                // must be present here, since each lookup is dereferenced directly. Each value is
                // stored twice: as the visual string and, through ToNullableDouble, as the on-top
                // reference number.
                ration.VisualPercentageConcentrateOnProduct.ReferenceVisualValue = ration.GeneralConstraints.GetByDomainKey(Domain.NorrorelEnums.BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name).VisualValue.VisualValue;
                ration.FormulaReferenceValuesOnTop.ReferencePercentageConcentrateOnProduct = ration.GeneralConstraints.GetByDomainKey(Domain.NorrorelEnums.BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name).VisualValue.VisualValue.ToNullableDouble();
                ration.VisualPercentageConcentrateInDm.ReferenceVisualValue = ration.GeneralConstraints.GetByDomainKey(Domain.NorrorelEnums.BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name).VisualValue.VisualValue;
                ration.FormulaReferenceValuesOnTop.ReferencePercentageConcentrateInDM = ration.GeneralConstraints.GetByDomainKey(Domain.NorrorelEnums.BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name).VisualValue.VisualValue.ToNullableDouble();
            }

      // Update reference values of sub-recipes (only present for MultiRations)
      foreach (var recipeBase in Entity.IncludedSubFormulas)
      {
        // Each sub-formula gets its own calculator with its own PerBaseForAnalysisUnit. With no
        // included sub-formulas, the loop does nothing.
        var subFormulaUpdateReferenceCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(recipeBase, BusinessServices,
    recipeBase.PerBaseForAnalysisUnit);
        subFormulaUpdateReferenceCalculator.UpdateDryMatter();
        subFormulaUpdateReferenceCalculator.ConvertBaseValueToOnProductAndOnDMValues();
      }

      // Select is deferred, so the typed ids are read when SetChangedSubFormulas enumerates them.
      var updatedSubformulas = Entity.IncludedSubFormulas.Select(x => x.GetTypedId());

      Entity.SetChangedSubFormulas(updatedSubformulas, false); // Prevent infinite loop

      return FunctionResponse.Ok();
        }
    }
}

/*
 * Fills a ration's general constraints with summary figures and mirrors some of them onto the
 * ration. One composition calculator gives the absolute quantity, the percentage amount and the
 * dry-matter quantity for the basis, concentrate and total analysis sets. Each figure is written
 * to its matching constraint when that constraint exists. The computed values are then reused to
 * derive dry-matter percentages and the concentrate's share of the total, both on product and in
 * dry matter. Those two shares are copied to the ration's visual fields with NaN replaced by 0.
 * Last, the silo constraints are set to the number of composition rows whose percentage reaches a
 * minimum.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(RationCalculateGeneralConstraintValues), false)]
    public class RationCalculateGeneralConstraintValues : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            await Task.FromResult(true);
            var formulaHelper = new FormulaHelper(BusinessServices);
            // The factor scales percentage-type results below: the DM percentages and the silo
            // threshold are multiplied by it.
            var displayFactor = formulaHelper.ApplyCompositionDisplayFactor(Entity, Entity);

            // The silo threshold follows the display factor; a factor of 100 gives a minimum of
            // 0.001.
            double minAmount = 0.00001 * displayFactor;

            var calculator = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

            // set quantity generalconstraint
            var quantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.QuantityBasis.Name);
            // The quantity is computed even when the constraint is missing, because the percentage
            // ratios further down divide by it.
            double calcQuantityBasis = calculator.CalculateVisualAmountAbsoluteTotal(Entity, BestmixAnalysisSet.Basis);

            if (quantityGC != null)
                quantityGC.VisualValue.VisualValue = calcQuantityBasis;


            quantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.QuantityConcentrate.Name);
            double calcQuantityConcentrate = calculator.CalculateVisualAmountAbsoluteTotal(Entity, BestmixAnalysisSet.Concentrate);
            if (quantityGC != null)
                quantityGC.VisualValue.VisualValue = calcQuantityConcentrate;

            quantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.QuantityTotal.Name);
            double calcQuantityTotal = calculator.CalculateVisualAmountAbsoluteTotal(Entity, BestmixAnalysisSet.Total);
            if (quantityGC != null)
                quantityGC.VisualValue.VisualValue = calcQuantityTotal;

            // set amount generalconstraint
            var amountGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.AmountBasis.Name);
            double calcAmountBasis = calculator.CalculateVisualAmountPercentageTotal(Entity, BestmixAnalysisSet.Basis);
            if (amountGC != null)
                amountGC.VisualValue.VisualValue = calcAmountBasis;

            amountGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.AmountConcentrate.Name);
            double calcAmountConcentrate = calculator.CalculateVisualAmountPercentageTotal(Entity, BestmixAnalysisSet.Concentrate);
            if (amountGC != null)
                amountGC.VisualValue.VisualValue = calcAmountConcentrate;

            // set DM quantity generalconstraint
            var dmQuantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMQuantityBasis.Name);
            double dmQuantityBasis = calculator.CalculateVisualAmountAbsoluteDMTotal(Entity, BestmixAnalysisSet.Basis);
            if (dmQuantityGC != null)
                dmQuantityGC.VisualValue.VisualValue = dmQuantityBasis;

            dmQuantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMQuantityConcentrate.Name);
            double dmQuantityConcentrate = calculator.CalculateVisualAmountAbsoluteDMTotal(Entity, BestmixAnalysisSet.Concentrate);
            if (dmQuantityGC != null)
                dmQuantityGC.VisualValue.VisualValue = dmQuantityConcentrate;

            dmQuantityGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMQuantityTotal.Name);
            double dmQuantityTotal = calculator.CalculateVisualAmountAbsoluteDMTotal(Entity, BestmixAnalysisSet.Total);
            if (dmQuantityGC != null)
                dmQuantityGC.VisualValue.VisualValue = dmQuantityTotal;

            // set dm amount generalconstraint
            var dmPercentageGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name);
            // The DM share is DM quantity over product quantity, scaled for display: 800 DM in
            // 1000 with factor 100 gives 80.
            dmPercentageGC.VisualValue.VisualValue = dmQuantityBasis / calcQuantityBasis * displayFactor;

            dmPercentageGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name);
            dmPercentageGC.VisualValue.VisualValue = dmQuantityConcentrate / calcQuantityConcentrate * displayFactor;

            dmPercentageGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name);
            dmPercentageGC.VisualValue.VisualValue = dmQuantityTotal / calcQuantityTotal * displayFactor;

            // calculate percentage concentrate on total
            var percentageGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name);
            // This is a fixed percentage: 250 concentrate in a 1000 total gives 25, whatever the
            // display factor.
            percentageGC.VisualValue.VisualValue = calcQuantityConcentrate / calcQuantityTotal * 100; // no displayfactor here

            // calculate percentage concentrate on total in DM situation
            var percentageDMGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name);
            percentageDMGC.VisualValue.VisualValue = dmQuantityConcentrate / dmQuantityTotal * 100; // no displayfactor here

            // set VisualPercentageConcentrateOnProduct
            Entity.VisualPercentageConcentrateOnProduct.VisualValue = double.IsNaN((double)Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name).VisualValue.VisualValue) ? 0 : Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageConcentrate.Name).VisualValue.VisualValue;
            // The reference value is copied unchanged from ReferenceValuesOnTop, with no NaN
            // substitution.
            Entity.VisualPercentageConcentrateOnProduct.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferencePercentageConcentrateOnProduct;

            // set VisualPercentageConcentrateInDm
            Entity.VisualPercentageConcentrateInDm.VisualValue = double.IsNaN((double)Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name).VisualValue.VisualValue) ? 0 : Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.PercentageDMConcentrate.Name).VisualValue.VisualValue;
            Entity.VisualPercentageConcentrateInDm.ReferenceVisualValue = Entity.ReferenceValuesOnTop.ReferencePercentageConcentrateInDM;

            var silosBasisGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.SilosBasis.Name);
            var compositionCalc = calculator.GetComposition(Entity, BestmixAnalysisSet.Basis);
            // A row counts as a silo when its percentage is at least minAmount, less a 1e-8
            // tolerance. With minAmount 0.001, a row at 0.0009999995 counts and a row at 0.0005
            // does not.
            silosBasisGC.VisualValue.VisualValue = compositionCalc.Count(x => x.VisualAmountPercentage - minAmount > -0.00000001);
            var silosCompGC = Entity.GeneralConstraints.GetByDomainKey(BestmixFormulaGeneralConstraintType.SilosConcentrate.Name);
            // Only the first included sub-formula flagged as concentrate is counted, using its
            // Total set. If there is none, the concentrate silo constraint keeps its previous
            // value.
            var compositionConcentrate = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
            if (compositionConcentrate != null)
            {
                compositionCalc = calculator.GetComposition(compositionConcentrate, BestmixAnalysisSet.Total);
                silosCompGC.VisualValue.VisualValue = compositionCalc.Count(x => x.VisualAmountPercentage - minAmount > -0.00000001);
            }
            return FunctionResponse.Ok();
        }
    }
}

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Calculates the basis analysis of a ration only when the ration's flag is not set.
    /// </summary>
    [ExecutesSharedFunction("RationCalculateBasisAnalysis")]
    public class RationCalculateBasisAnalysis : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // if the basis analysis has not been calculated yet, it will be used to calculate the formula Analysis
            if (!Entity.CalculateBasisAnalysis)
            {
                var formulaHelper = new FormulaHelper(BusinessServices);
                // This uses the formula cache held on the ration's FormulaRelatedData, which must
                // be present.
                await formulaHelper.CalculateAnalysis(Entity, Entity.FormulaRelatedData.FormulaCache,FormulaHelper.CalculateAnalysisMode.Basis,true,false);
            }
            return FunctionResponse.Ok();
        }
    }
}

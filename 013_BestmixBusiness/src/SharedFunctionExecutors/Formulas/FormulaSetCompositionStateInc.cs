/*
 * Applies the SetCompositionStateInc shared function to every formula related to each given recipe
 * base, marking each touched sub formula as changed. It then invalidates the optimization once for
 * the whole entity.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Attributes;

[ExecutesSharedFunction("FormulaSetCompositionStateInc")]
public class FormulaSetCompositionStateInc : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var recipeBaseTypedIdList = args.TypedIdList;
        // Every typed id must be a recipe base, and a null list fails here.
        this.RequireCondition(recipeBaseTypedIdList != null && recipeBaseTypedIdList.All(x => x.IsRecipeBase()), "Must provide formula typedId");

        RelatedFormulasHelper helper = CreateRelatedFormulasHelper.Create(this.BusinessServices);
        List<NorrorelTypedId> formulaTypedIdList = new();
        foreach (var recipeBaseTypedId in recipeBaseTypedIdList!)
        {
            // Only the first item of each tuple is kept; there is no de-duplication, so a formula
            // related to several recipe bases is processed once per occurrence.
            formulaTypedIdList.AddRange(helper.DetermineRelatedFormulas(this.Entity, recipeBaseTypedId, false, true, true).Select(x => x.Item1));
        }

        foreach (NorrorelTypedId formulaTypedId in formulaTypedIdList)
        {
            Formula targetFormula = this.Entity.GetSelfOrSubFormula(formulaTypedId);
            // The shared function's response is not inspected, and the method returns Ok once the
            // loop finishes.
            await this.ExecuteSharedFunction(SharedFunction.SetCompositionStateInc, targetFormula, args);
            this.Entity.SetChangedSubFormula(formulaTypedId);
        }

        FormulaHelper formulaHelper = new(this.BusinessServices);
        formulaHelper.SetOptimizationInvalid(this.Entity);
        return FunctionResponse.Ok();
    }
}

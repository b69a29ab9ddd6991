/*
 * Saves the formula's included sub-recipes through a helper that is created with the executor's
 * business services and permissions.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSaveIncludedSubRecipes")]
public class FormulaSaveIncludedSubRecipes : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var helper = FormulaSaveIncludedSubRecipesHelper.CreateInstance(base.BusinessServices, base.Permissions);
        await helper.SaveIncludedRecipes(Entity);
        return FunctionResponse.Ok();
    }
}

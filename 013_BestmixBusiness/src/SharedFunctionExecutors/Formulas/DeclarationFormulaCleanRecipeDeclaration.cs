/*
 * Runs RecipeDeclarationCleaner on the declaration main formula entity and returns a successful
 * response; the function argument is not read.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("DeclarationFormulaCleanRecipeDeclaration")]
    public class DeclarationFormulaCleanRecipeDeclaration : BestmixSharedFunctionExecutor<Domain.DomainObjectInterfaces.IDeclarationMainFormula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            RecipeDeclarationCleaner.CleanRecipeDeclaration(Entity);

            return await FunctionResponse.OkTask();
        }
    }
}

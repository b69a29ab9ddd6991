/*
 * Sets the recipe's material price list foreign key from the integer argument by delegating to the
 * base SetForeignKey, and returns that call's response unchanged.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeSetMaterialPriceList))]
public class RecipeSetMaterialPriceList : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var result = await SetForeignKey(r => r.MaterialPriceListId, args.Int);
        return result;
    }
}

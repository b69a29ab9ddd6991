/*
 * Stores the multiblend optimization type named by the enum argument on the recipe and finishes
 * synchronously with a completed success task.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(Bestmix.Domain.SharedFunctions.SharedFunction.RecipeSetWhenUsedInMultiblend))]
public class RecipeSetWhenUsedInMultiblend : BestmixSharedFunctionExecutor<Recipe>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args) {
        var newValue = BestmixMultiblendOptimizationType.GetByName(args.EnumName);
        // When GetByName returns null, the null-conditional stores null as the name.
        Entity.WhenUsedInMultiblendName = newValue?.Name;
        return FunctionResponse.OkTask();
    }
}

/*
 * Returns the alternative solutions that MultiblendOptimizer produces for the entity. It uses the
 * client-side RecipeMultiblendSharedState passed in as the pass-through object. The executor
 * itself only checks its preconditions, builds the optimizer and wraps the result in an Ok
 * response.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendGetAlternativeSolutions")]
    public class RecipeMultiblendGetAlternativeSolutions : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetAlternativeSolutions requires RecipeMultiblendSharedState");

            // The optimizer gets the business services, the entity and the shared state. The
            // alternative solutions are computed from these inputs.
            var pickIngredients = new MultiblendOptimizer(BusinessServices, Entity, (RecipeMultiblendSharedState)args.PassThroughObject);
            return FunctionResponse.Ok(await pickIngredients.GetAlternativeSolutions());
        }
    }
}

/*
 * Asks the related-formulas helper to change all clones of the entity to base, passing the Bool
 * argument through as a flag.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	[ExecutesSharedFunction(nameof(FormulaChangeAllClonesToBase))]
	public class FormulaChangeAllClonesToBase : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // A null argument or a null Bool both give false.
            CreateRelatedFormulasHelper.Create(BusinessServices).ChangeAllClonesToBase(Entity, Entity, args?.Bool ?? false);

            // This satisfies the async signature, since the helper call above is synchronous.
            await Task.CompletedTask;
            return FunctionResponse.Ok();
        }
    }
}

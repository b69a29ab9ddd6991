/*
 * Identifies, by typed id, the contract whose per-site detail rows are built. The id is fixed at
 * construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBuildContractDetailPerSiteRowsArg : CustomFunctionArgument
    {
        public RecipeMultiblendBuildContractDetailPerSiteRowsArg(NorrorelTypedId contractTypedId)
        {
            ContractTypedId = contractTypedId;
        }

        public NorrorelTypedId ContractTypedId { get; }
    }
}

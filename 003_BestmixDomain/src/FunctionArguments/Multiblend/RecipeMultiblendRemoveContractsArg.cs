/*
 * Passes the contract ids to remove; as a HashSet it cannot hold the same id twice.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendRemoveContractsArg : CustomFunctionArgument
{
    public RecipeMultiblendRemoveContractsArg(HashSet<int> contractIds)
    {
        ContractIds = contractIds;
    }

    public HashSet<int> ContractIds { get; }
}

/*
 * Carries the ids of the contracts to add to a multiblend recipe. The property reference is fixed,
 * but the list's items can still change.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendAddContractsArg : CustomFunctionArgument
    {
        public RecipeMultiblendAddContractsArg(List<int> contractIds)
        {
            ContractIds = contractIds;
        }

        public List<int> ContractIds { get; }
    }
}

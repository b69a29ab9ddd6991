/*
 * Requests contract rows for optimization by a list of contract ids, stored by reference and
 * read-only afterwards.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetContractForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetContractForOptimizeArg(List<int> contractIds)
        {
            ContractIds = contractIds;
        }

        public List<int> ContractIds { get; }
    }
}

/*
 * Returns contract row models loaded for optimization; the IList is stored as given, so whether it
 * can be changed depends on what the caller passed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetContractForOptimizeResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetContractForOptimizeResult(IList<RecipeMultiblendContractRowModel> contracts)
        {
            Contracts = contracts;
        }

        public IList<RecipeMultiblendContractRowModel> Contracts { get; }
    }
}

/*
 * Returns load-results row models; the IList is kept by reference exactly as the caller passed it.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetDataForLoadResultsResult : CustomFunctionArgument
    {
        public RecipeMultiblendGetDataForLoadResultsResult(IList<RecipeMultiblendLoadResultsRowModel> loadResults)
        {
            LoadResults = loadResults;
        }

        public IList<RecipeMultiblendLoadResultsRowModel> LoadResults { get; }
    }
}

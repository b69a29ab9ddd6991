/*
 * Returns the formula errors collected while loading stored results. The parameterless constructor
 * starts with an empty list that callers can add to. The JSON constructor stores the deserialized
 * list as it is, without a null check.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendLoadStoredResultsResult:CustomFunctionArgument
    {
        public RecipeMultiblendLoadStoredResultsResult()
        {
            FormulaErrors = new List<FormulaMessageRow>();
        }
        [JsonConstructor]
        public RecipeMultiblendLoadStoredResultsResult(List<FormulaMessageRow> formulaErrors)
        {
            FormulaErrors = formulaErrors;
        }

        public List<FormulaMessageRow> FormulaErrors { get; }
    }
}

/*
 * Returns formula message rows gathered while validating a multiblend recipe for save.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendExecuteValidationForSaveResult : CustomFunctionArgument
    {
        /// <summary>
        /// Starts with an empty list, so callers can add rows without a null check.
        /// </summary>
        public RecipeMultiblendExecuteValidationForSaveResult()
        {
            FormulaErrors = new List<FormulaMessageRow>();
        }

        /// <summary>
        /// Used by Newtonsoft.Json; the list is stored as given, so a null in JSON leaves
        /// FormulaErrors null.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendExecuteValidationForSaveResult(List<FormulaMessageRow> formulaErrors)
        {
            FormulaErrors = formulaErrors;
        }

        public List<FormulaMessageRow> FormulaErrors { get; }
    }
}

/*
 * Holds the formula error rows produced by validation. The parameterless constructor starts with
 * an empty list, while Newtonsoft.Json goes through the marked constructor, which keeps whatever
 * list it is given.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendValidateFormulasResult : CustomFunctionArgument
    {
        public RecipeMultiblendValidateFormulasResult()
        {
            FormulaErrors = new List<FormulaMessageRow>();
        }
        [JsonConstructor]
        public RecipeMultiblendValidateFormulasResult(List<FormulaMessageRow> formulaErrors)
        {
            FormulaErrors = formulaErrors;
        }

        public List<FormulaMessageRow> FormulaErrors { get; }
    }
}

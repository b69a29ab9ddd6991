/*
 * Wrapper for a formula data equation run that records which formula it concerns and whether
 * supply values changed. The parameterless constructor is marked for JSON deserialization;
 * FormulaTypedId has no setter and is assigned only in the other constructor.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Equations
{
    public class FormulaDataEquationResultWrapper : EquationResultWrapper
    {
        public NorrorelTypedId FormulaTypedId { get; }
        public bool ChangedSupplyValues { get; set; }

        [JsonConstructor]
        public FormulaDataEquationResultWrapper()
        {
        }

        public FormulaDataEquationResultWrapper(EquationResult equationResult, NorrorelTypedId formulaTypedId = null)
        {
            FormulaTypedId = formulaTypedId;
            SetEquationResult(equationResult);
        }
    }
}

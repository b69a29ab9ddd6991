/*
 * Holds the selected formula ids, an optional equation id and a domain type name for an equation
 * run; the get-only properties are fixed by the only constructor, which keeps the list by
 * reference.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteFormulasEquationArg : CustomFunctionArgument
    {
        public ExecuteFormulasEquationArg(List<int> selectedFormulaIds, int? selectedEquationId, string domainTypeName)
        {
            SelectedFormulaIds = selectedFormulaIds;
            SelectedEquationId = selectedEquationId;
            DomainTypeName = domainTypeName;
        }

        public List<int> SelectedFormulaIds { get; }
        public int? SelectedEquationId { get; }
        public string DomainTypeName { get; }
    }
}

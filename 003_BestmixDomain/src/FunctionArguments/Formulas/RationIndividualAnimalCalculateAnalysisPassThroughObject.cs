/*
 * Wraps the per-ration rows used for individual animal analysis calculations; unlike most
 * arguments here, it does not derive from CustomFunctionArgument. The list is set only in the
 * constructor.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationIndividualAnimalCalculateAnalysisPassThroughObject
    {
        public RationIndividualAnimalCalculateAnalysisPassThroughObject(
            List<RationIndividualAnimalCalculateAnalysisRationRow> rationIndividualAnimalCalculateAnalysisRationRows)
        {
            RationIndividualAnimalCalculateAnalysisRationRows = rationIndividualAnimalCalculateAnalysisRationRows;
        }

        public List<RationIndividualAnimalCalculateAnalysisRationRow> RationIndividualAnimalCalculateAnalysisRationRows
        {
            get;
        }
    }
}

/*
 * Groups one ration with its individual animal analysis rows, forming one entry of the list held
 * by RationIndividualAnimalCalculateAnalysisPassThroughObject. Both members are read-only, though
 * the list's contents can still change.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationIndividualAnimalCalculateAnalysisRationRow
    {
        public RationIndividualAnimalCalculateAnalysisRationRow(Ration ration, List<RationIndividualAnimalCalculateAnalysisRow> rationIndividualAnimalCalculateAnalysisRationRows)
        {
            Ration = ration;
            RationIndividualAnimalCalculateAnalysisRationRows = rationIndividualAnimalCalculateAnalysisRationRows;
        }

        public Ration Ration { get; }
        public List<RationIndividualAnimalCalculateAnalysisRow> RationIndividualAnimalCalculateAnalysisRationRows { get; }
    }
}

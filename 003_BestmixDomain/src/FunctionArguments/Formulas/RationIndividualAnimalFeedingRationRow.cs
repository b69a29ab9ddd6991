/*
 * Groups one ration with its individual animal feeding rows, forming one entry of
 * RationIndividualAnimalFeedingPassThroughObject's list; both references are read-only after
 * construction.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationIndividualAnimalFeedingRationRow
    {
        public RationIndividualAnimalFeedingRationRow(Ration ration, List<RationIndividualAnimalFeedingRow> rationIndividualAnimalFeedingRationRows)
        {
            Ration = ration;
            RationIndividualAnimalFeedingRationRows = rationIndividualAnimalFeedingRationRows;
        }

        public Ration Ration { get; }
        public List<RationIndividualAnimalFeedingRow> RationIndividualAnimalFeedingRationRows { get; }
    }
}

/*
 * Carries the data for individual animal feeding: an equation id, the per-ration feeding rows and
 * the livestock nutrients. It does not derive from CustomFunctionArgument, and all three members
 * are fixed once constructed.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationIndividualAnimalFeedingPassThroughObject
    {
        public RationIndividualAnimalFeedingPassThroughObject(
            int equationId,
            List<RationIndividualAnimalFeedingRationRow> rationIndividualAnimalFeedingRationRows,
            List<FeedingLivestockNutrient> feedingLivestockNutrients)
        {
            EquationId = equationId;
            RationIndividualAnimalFeedingRationRows = rationIndividualAnimalFeedingRationRows;
            FeedingLivestockNutrients = feedingLivestockNutrients;
        }

        public int EquationId { get; }

        /// <summary>
        /// Each entry pairs a ration with its feeding rows, as built by
        /// RationIndividualAnimalFeedingRationRow.
        /// </summary>
        public List<RationIndividualAnimalFeedingRationRow> RationIndividualAnimalFeedingRationRows
        {
            get;
        }

        public List<FeedingLivestockNutrient> FeedingLivestockNutrients { get; }
    }
}

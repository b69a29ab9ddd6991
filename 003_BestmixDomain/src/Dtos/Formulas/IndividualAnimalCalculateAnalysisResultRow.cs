/*
 * Holds per-animal analysis results: animal code, ration and livestock stage ids, and one nested
 * row per nutrient with a nullable value. The constructor starts NutrientRows empty so callers can
 * add rows without a null check.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class IndividualAnimalCalculateAnalysisResultRow
    {
        public IndividualAnimalCalculateAnalysisResultRow()
        {
            NutrientRows = new List<IndividualAnimalCalculateAnalysisResultNutrientRow>();
        }
        
        public string AnimalCode { get; set; }
        public int RationId { get; set; }
        
        public List<IndividualAnimalCalculateAnalysisResultNutrientRow> NutrientRows { get; set; }
        public int LivestockStageId { get; set; }

        public class IndividualAnimalCalculateAnalysisResultNutrientRow
        {

            public int NutrientId { get; set; }
            public double? Value { get; set; }
        }
    }
}

/*
 * Wrapper for a production order equation run whose results are get-only: the main order id,
 * changed nutrient ids grouped by lot id, and change management data.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Equations
{
    public class ProductionOrderEquationResultWrapper : EquationResultWrapper
    {
        [JsonConstructor]
        public ProductionOrderEquationResultWrapper()

        {
        }

        public ProductionOrderEquationResultWrapper(EquationResult equationResult, int mainProductionOrderId,
            Dictionary<int, HashSet<int>> changedNutrientIdsByLotId = null,
            ProductionOrderChangeManagement changeManagement = null)
        {
            SetEquationResult(equationResult);

            MainProductionOrderId = mainProductionOrderId;
            // A null map becomes an empty dictionary, so readers can look up lot ids without
            // checking for null, while change management stays null when not given. The JSON
            // constructor assigns none of these.
            ChangedNutrientIdsByLotId = changedNutrientIdsByLotId ?? new Dictionary<int, HashSet<int>>();
            ChangeManagement = changeManagement;
        }

        public int MainProductionOrderId { get; }
        public Dictionary<int, HashSet<int>> ChangedNutrientIdsByLotId { get; }
        public ProductionOrderChangeManagement ChangeManagement { get; }
    }
}

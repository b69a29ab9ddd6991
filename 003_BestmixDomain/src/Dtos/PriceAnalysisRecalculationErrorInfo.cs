/*
 * Gathers logging keys for ingredient analysis, ingredient price list and loop detection problems
 * in three lists that start empty and are filled by callers, plus a recursive-update flag.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class PriceAnalysisRecalculationErrorInfo
    {
        public List<EntityCreationLoggingKeyData> IngredientAnalysisLogData { get; } = new List<EntityCreationLoggingKeyData>();
        public List<EntityCreationLoggingKeyData> IngredientPricelistLogData { get; } = new List<EntityCreationLoggingKeyData>();
        public List<EntityCreationLoggingKeyData> LoopDetectionLogData { get; } = new List<EntityCreationLoggingKeyData>();
        public bool isRecursiveUpdate { get; set; }
    }
}

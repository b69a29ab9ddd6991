/*
 * Holds one recipe analysis value for an audit entry: a nullable flag for whether it is supplied
 * from an equation, and the nullable stored number.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe {
    public class AuditRecipeAnalysisValue {
        public AuditRecipeAnalysisValue() {
        }

        public AuditRecipeAnalysisValue(bool? supplyFromEquation, double? persistedValue) {
            SupplyFromEquation = supplyFromEquation;
            PersistedValue = persistedValue;
        }

        /// <summary>
        /// Serialized under the short JSON name in the attribute, not under the property name.
        /// </summary>
        [JsonProperty("SupplyEq")] public bool? SupplyFromEquation { get; set; }

        [JsonProperty("Val")] public double? PersistedValue { get; set; }
    }
}

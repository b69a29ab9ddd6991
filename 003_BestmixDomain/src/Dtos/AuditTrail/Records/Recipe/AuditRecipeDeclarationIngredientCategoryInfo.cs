/*
 * Captures the declaration settings of one ingredient category for a recipe audit entry: the
 * declare-as name, the material type name, the declaration ingredient id, the overwritten
 * declaration values and the declaration method id. The full constructor fills all five
 * properties. The empty constructor leaves them null.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe {
    public class AuditRecipeDeclarationIngredientCategoryInfo {
        public AuditRecipeDeclarationIngredientCategoryInfo() {
        }

        public AuditRecipeDeclarationIngredientCategoryInfo(int? declarationIngredientId, List<IngredientDeclarationValue> overwrittenDeclarationValues, int?
            declarationMethodId, string materialTypeName, string declareAsName) {
            DeclarationIngredientId = declarationIngredientId;
            OverwrittenDeclarationValues = overwrittenDeclarationValues;
            DeclarationMethodId = declarationMethodId;
            MaterialTypeName = materialTypeName;
            DeclareAsName = declareAsName;
        }

        [JsonProperty("DA")] public string DeclareAsName { get; set; }
        [JsonProperty("MTN")] public string MaterialTypeName { get; set; }
        [JsonProperty("DIId")] public int? DeclarationIngredientId { get; set; }
        /// <summary>
        /// Holds the same list instance passed to the constructor, so later edits to the caller's
        /// list show here.
        /// </summary>
        [JsonProperty("DV")] public List<IngredientDeclarationValue> OverwrittenDeclarationValues { get; set; }
        [JsonProperty("DMID")] public int? DeclarationMethodId { get; set; }
    }
}

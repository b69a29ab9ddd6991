/*
 * Flat audit record of a saved ingredient. Analysis, parameter, allergen, claim and declaration
 * data are kept as JSON strings, and the key is built from the ingredient id alone.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents.Ingredient
{
    using Norrorel.Framework.Core;

    public class AuditEventIngredientSaved : AuditEventEntitySavedBase
    {
        public int IngredientId { get; set; }
        public string AnalysisBaseName { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string ParameterValuesJson { get; set; }

        public string AllergenValuesJson { get; set; }
        public string ClaimValuesJson { get; set; }
        public string DeclarationJson { get; set; }
        public double? RehydrationFactor { get; set; }
        public double? RehydrationFactorNA { get; set; }

        public override int EntityId => this.IngredientId;
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.IngredientId);

        /// <summary>
        /// Copies the declaration JSON and both rehydration factors into a new
        /// AuditIngredientDeclaration on each call. Changing the returned object does not change
        /// this event.
        /// </summary>
        public AuditIngredientDeclaration GetAuditIngredientDeclaration() =>
            new AuditIngredientDeclaration
            {
                DeclarationJson = this.DeclarationJson,
                RehydrationFactor = this.RehydrationFactor,
                RehydrationFactorNA = this.RehydrationFactorNA
            };

        /// <summary>
        /// Holder returned by GetAuditIngredientDeclaration.
        /// </summary>
        public class AuditIngredientDeclaration
        {
            public string DeclarationJson { get; set; }
            public double? RehydrationFactor { get; set; }
            public double? RehydrationFactorNA { get; set; }
        }
    }
}

/*
 * Holds a recipe dimension, a ration dimension and a Dimension, and exposes the first two through
 * one FormulaDimension property that is excluded from JSON.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetDimensionDataResult
    {
        public RecipeDimension RecipeDimension { get; set; }
        public RationDimension RationDimension { get; set; }
        public DomainObjects.Dimension Dimension { get; set; }
        
        [JsonIgnore]
        public DomainObjects.Formulas.FormulaDimension FormulaDimension
        {
            // Prefers RecipeDimension and falls back to RationDimension, returning null when both
            // are null.
            get => RecipeDimension ?? (DomainObjects.Formulas.FormulaDimension)RationDimension;

            // Assigns only the property that matches the runtime type and never clears the other.
            // Null or another subtype changes nothing, and a set RecipeDimension still wins in the
            // getter after a RationDimension is assigned.
            set
            {
                if (value is RecipeDimension)
                {
                    this.RecipeDimension = value as RecipeDimension;
                }
                if (value is RationDimension)
                {
                    this.RationDimension = value as RationDimension;
                }
            }
        }
    }
}

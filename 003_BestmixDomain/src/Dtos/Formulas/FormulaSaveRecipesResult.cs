/*
 * Returns the identity and audit fields of a saved formula together with those of its attached
 * dimension, flattened into one object whose dimension fields carry a RecipeDimension suffix.
 */
using System;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaSaveRecipesResult
    {
        public int Id { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string Ts { get; set; }
        public int? IdRecipeDimension { get; set; }
        public string CreatedByRecipeDimension { get; set; }
        public DateTime? CreatedOnRecipeDimension { get; set; }
        public string ModifiedByRecipeDimension { get; set; }
        public DateTime? ModifiedOnRecipeDimension { get; set; }
        public string TsRecipeDimension { get; set; }

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public FormulaSaveRecipesResult()
        {
        }

        /// <summary>
        /// formula must not be null, but its FormulaDimension may be. In that case the
        /// null-conditional reads leave all six dimension fields null, which is why they are
        /// nullable. For a dimension with Id 8, IdRecipeDimension becomes 8.
        /// </summary>
        public FormulaSaveRecipesResult(Formula formula)
        {
            Id = formula.Id;
            CreatedBy = formula.CreatedBy;
            CreatedOn = formula.CreatedOn;
            ModifiedBy = formula.ModifiedBy;
            ModifiedOn = formula.ModifiedOn;
            Ts = formula.Ts;
            IdRecipeDimension = formula.FormulaDimension?.Id;
            CreatedByRecipeDimension = formula.FormulaDimension?.CreatedBy;
            CreatedOnRecipeDimension = formula.FormulaDimension?.CreatedOn;
            ModifiedByRecipeDimension = formula.FormulaDimension?.ModifiedBy;
            ModifiedOnRecipeDimension = formula.FormulaDimension?.ModifiedOn;
            TsRecipeDimension = formula.FormulaDimension?.Ts;
        }
    }
}

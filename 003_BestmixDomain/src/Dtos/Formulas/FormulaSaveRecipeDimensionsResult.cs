/*
 * Returns the identity and audit fields of a saved formula dimension: its id, the owning formula
 * id, creator, modifier, their times and Ts.
 */
using System;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaSaveRecipeDimensionsResult
    {
        public int Id { get; set; }
        public int FormulaId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string Ts { get; set; }

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public FormulaSaveRecipeDimensionsResult() { }

        /// <summary>
        /// Copies the fields one to one from formulaDimension, which must not be null.
        /// </summary>
        public FormulaSaveRecipeDimensionsResult(FormulaDimension formulaDimension)
        {
            Id = formulaDimension.Id;
            FormulaId = formulaDimension.FormulaId;
            CreatedBy = formulaDimension.CreatedBy;
            CreatedOn = formulaDimension.CreatedOn;
            ModifiedBy = formulaDimension.ModifiedBy;
            ModifiedOn = formulaDimension.ModifiedOn;
            Ts = formulaDimension.Ts;
        }
    }
}

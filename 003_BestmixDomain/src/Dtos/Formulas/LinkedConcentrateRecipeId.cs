/*
 * Plain holder pairing a ration id with a concentrate recipe id.
 */
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class LinkedConcentrateRecipeId
    {
        public int RationId { get; set; }
        public int ConcentrateRecipeId { get; set; }
    }
}

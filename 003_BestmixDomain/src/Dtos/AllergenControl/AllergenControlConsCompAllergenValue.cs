/*
 * Pairs an ingredient id with its allergen values; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.AllergenControl
{
    public class AllergenControlConsCompAllergenValue
    {
        public int IngredientId  { get; set; }
        public List<AllergenControlAllergenValue> Allergens { get; set; } = new List<AllergenControlAllergenValue>();
    }
}

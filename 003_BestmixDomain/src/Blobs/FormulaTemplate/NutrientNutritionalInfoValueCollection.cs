/*
 * Typed blob list of NutrientNutritionalInfoValue items, with no members of its own.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.FormulaTemplate
{
    public class NutrientNutritionalInfoValueCollection : BlobValueCollection<NutrientNutritionalInfoValue>
    {

    }
}

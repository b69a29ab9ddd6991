/*
 * Typed collection of NutrientReferenceValue items adding nothing to its base.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

public class NutrientReferenceValueCollection : BlobValueCollection<NutrientReferenceValue>
{
    public NutrientReferenceValueCollection() { }
}

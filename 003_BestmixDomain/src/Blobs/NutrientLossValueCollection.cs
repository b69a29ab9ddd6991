/*
 * Typed collection of NutrientLossValue items adding nothing to its base.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs;

public class NutrientLossValueCollection : BlobValueCollection<NutrientLossValue>
{
    public NutrientLossValueCollection() { }
}

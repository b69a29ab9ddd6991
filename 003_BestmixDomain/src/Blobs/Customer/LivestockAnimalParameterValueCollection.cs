/*
 * Typed blob collection of per-animal livestock parameter values; the second constructor starts
 * empty through this() and then adds the given values with AddRange.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Customer
{
public class LivestockAnimalParameterValueCollection : BlobValueCollection<Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValue>
{
    public LivestockAnimalParameterValueCollection() : base()
    {
    }

    public LivestockAnimalParameterValueCollection(System.Collections.Generic.IEnumerable<Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValue> values)
        : this()
    {
        AddRange(values);
    }
}
}

/*
 * Typed blob collection of boundary values that adds a filtered copy leaving out rows with no
 * bounds.
 */
using Norrorel.Framework.Blobs;
using System.Linq;

namespace Bestmix.Domain.Blobs.Customer
{
public class LivestockBoundaryParameterValueCollection : BlobValueCollection<Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValue>
{
    public LivestockBoundaryParameterValueCollection() : base()
    {
    }

    public LivestockBoundaryParameterValueCollection(System.Collections.Generic.IEnumerable<Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValue> values)
        : this()
    {
        AddRange(values);
    }

    public override BlobValueCollection<Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValue> WithoutEmpty()
    {
        // Builds a new collection and leaves this one unchanged, using the same test as HasValue;
        // rows (Min 1, Max null) and (null, null) give a collection holding only the first.
        return new Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValueCollection(this.Where(b => b.Minimum != null || b.Maximum != null));
    }
}
}

/*
 * Collection of livestock stage limits whose WithoutEmpty keeps only entries that set at least one
 * limit.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate;

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

public class LivestockStageValueCollection : BlobValueCollection<LivestockStageValue>
{
    public LivestockStageValueCollection() { }

    public LivestockStageValueCollection(IEnumerable<LivestockStageValue> values)
    {
        AddRange(values);
    }

    public override BlobValueCollection<LivestockStageValue> WithoutEmpty()
    {
        // Visual limits are not checked: an entry with only Maximum set stays, one with neither
        // Minimum nor Maximum is dropped.
        return new LivestockStageValueCollection(this.Where(v => v.Minimum.HasValue || v.Maximum.HasValue));
    }
}

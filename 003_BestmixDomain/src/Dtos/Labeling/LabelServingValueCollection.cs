/*
 * Typed OverwritableCollection of LabelServingValue items; the second constructor fills it from
 * any sequence through AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelServingValueCollection : OverwritableCollection<LabelServingValue>
{
    public LabelServingValueCollection()
    {

    }

    public LabelServingValueCollection(IEnumerable<LabelServingValue> servingValues)
    {
        AddRange(servingValues);
    }
}

/*
 * Typed OverwritableCollection of LabelTableParameter items; the second constructor copies a given
 * sequence in through AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelTableParameterCollection : OverwritableCollection<LabelTableParameter>
{
    public LabelTableParameterCollection()
    {

    }

    public LabelTableParameterCollection(IEnumerable<LabelTableParameter> tableParameters)
    {
        AddRange(tableParameters);
    }
}

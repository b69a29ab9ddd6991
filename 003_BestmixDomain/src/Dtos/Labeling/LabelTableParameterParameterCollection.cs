/*
 * Typed OverwritableCollection of LabelTableParameterParameter items, used as
 * LabelTableParameter.Parameters; the second constructor fills it through AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelTableParameterParameterCollection : OverwritableCollection<LabelTableParameterParameter>
{
    public LabelTableParameterParameterCollection()
    {

    }

    public LabelTableParameterParameterCollection(IEnumerable<LabelTableParameterParameter> parameters)
    {
        AddRange(parameters);
    }
}

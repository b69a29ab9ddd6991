/*
 * Typed OverwritableCollection holding LabelTableParameterCell items; it is the type of a
 * LabelTableParameter's Cells.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelTableParameterCellCollection : OverwritableCollection<LabelTableParameterCell>
{
    public LabelTableParameterCellCollection()
    {

    }

    public LabelTableParameterCellCollection(IEnumerable<LabelTableParameter> tableParameters)
    {
        AddRange(tableParameters);
    }
}

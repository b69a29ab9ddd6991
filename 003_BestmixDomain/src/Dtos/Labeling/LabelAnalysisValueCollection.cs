/*
 * A collection of LabelAnalysisValue items that can be filled from a sequence at construction
 * through the base class's AddRange.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LabelAnalysisValueCollection : OverwritableCollection<LabelAnalysisValue>
    {
        public LabelAnalysisValueCollection()
        {
        }
        public LabelAnalysisValueCollection(IEnumerable<LabelAnalysisValue> parameterValues)
        {
            AddRange(parameterValues);
        }
    }
}

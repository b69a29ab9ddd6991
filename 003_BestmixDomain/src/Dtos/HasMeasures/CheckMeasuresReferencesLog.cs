/*
 * One measure's id with the typed ids of entities that block it; the list starts empty.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.HasMeasures
{
    public class CheckMeasuresReferencesLog
    {
        public int MeasureId { get; set; }

        public List<NorrorelTypedId> BlockingEntityTypedIds { get; set; } = new List<NorrorelTypedId>();
    }
}

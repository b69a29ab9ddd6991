/*
 * Outcome of a measure reference check: a success flag plus per-measure logs, starting empty.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.HasMeasures
{
    public class CheckMeasuresReferencesResult
    {
        public bool Success { get; set; }

        public List<CheckMeasuresReferencesLog> Logs { get; set; } = new List<CheckMeasuresReferencesLog>();
    }
}

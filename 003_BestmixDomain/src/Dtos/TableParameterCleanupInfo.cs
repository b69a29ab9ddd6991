/*
 * Collects cleanup rows with total and processed counts, raising change notifications for progress
 * display.
 */
using System.Collections.Generic;
using PropertyChanged;

namespace Bestmix.Domain.Dtos
{
    [AddINotifyPropertyChangedInterface]
    public class TableParameterCleanupInfo
    {
        public List<TableParameterCleanupInfoRow> Rows { get; set; }

        public int TotalRowsToProcess { get; set; }

        public int AlreadyProcessed { get; set; }
    }
}

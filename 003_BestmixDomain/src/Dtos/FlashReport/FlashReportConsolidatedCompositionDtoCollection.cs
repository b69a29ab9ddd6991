/*
 * Typed ReportValueCollection of consolidated composition rows, created either empty or from an
 * existing sequence that is handed to the base constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.FlashReport
{
    public class FlashReportConsolidatedCompositionDtoCollection : ReportValueCollection<FlashReportConsolidatedCompositionDto>
    {
        public FlashReportConsolidatedCompositionDtoCollection()
        {
        }

        public FlashReportConsolidatedCompositionDtoCollection(IEnumerable<FlashReportConsolidatedCompositionDto> blobvalues)
            : base(blobvalues)
        {
        }
    }
}

/*
 * Carries flash report output: per-entity report data, a result log and report parameters; both
 * lists start null until assigned.
 */
using System.Collections.Generic;

using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.Dtos.FlashReport
{
    public class GetFlashReportDataResult
    {
        public GetFlashReportDataResult()
        {
        }

        public List<IFlashReportData> EntityReportData { get; set; }

        public string ResultLog { get; set; }

        public List<FlashReportParameterDto> ReportParameters { get; set; }
    }
}

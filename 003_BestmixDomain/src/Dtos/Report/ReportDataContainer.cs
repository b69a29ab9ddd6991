/*
 * Wraps a list of report data entries in one settable property.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report;

public class ReportDataContainer{
    public List<ReportDataDto> ReportDataList { get; set; }
}

/*
 * A report made of other reports: it is a list of INorrorelReport items and is itself an
 * INorrorelReport, so a composite can be used wherever a single report is expected. It only holds
 * settable state, with PageMode starting as true.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Reporting
{
    public class NorrorelCompositeReport : List<INorrorelReport>, INorrorelReport
    {
        public Action UpdateExternalPreview { get; set; }
        public Action UpdateInternalPreview  { get; set; }
        public Action UpdateDesigner { get; set; }
        public string ReportLayoutXml { get; set; }
        public NorrorelReportDataSource DataSource { get; set; }
        public DataBindableHashSet<String> ExcludedDataSourceCategories { get; set; }
        public int ReportLanguageId { get; set; }

        public bool PageMode { get; set; } = true;
    }
}

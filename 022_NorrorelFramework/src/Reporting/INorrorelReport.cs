/*
 * Report that holds layout XML and a data source, with settable Action callbacks for the external
 * preview, the internal preview and the designer.
 */
using System;

namespace Norrorel.Framework.Reporting
{
    public interface INorrorelReport
    {
        Action UpdateExternalPreview { get; set; }
        Action UpdateInternalPreview { get; set; }
        Action UpdateDesigner { get; set; }

        string ReportLayoutXml { get; set; }

        NorrorelReportDataSource DataSource { get; set; }
    }
}

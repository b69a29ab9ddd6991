using System.ComponentModel;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Reporting.Common;

namespace Bestmix.Reporting.Reports.ReportProperty;

/// <summary>
/// Fallback ReferenceObject property as we can't use that IObject stuff from
/// Reporting but instead need to use IListObject.
/// </summary>
public abstract class NorrorelReportPropertyControl<TVal, TRef> : NorrorelReportPropertyControlBase<TVal, TRef> where TRef : class, IListObject
{
    [Browsable(false)]
    public override TRef ReferenceObject
    {
        get
        {
            // Cast runs before the null check; a data source of another type throws
            // InvalidCastException.
            var dataSource = (NorrorelReportDataSource)Report.DataSource;
            // Null when the report has no data source or no reference id is set.
            return Report.DataSource == null || !ReferenceObjectId.HasValue
                       ? null
                       : dataSource.ListObjectRetriever.Get<TRef>(ReferenceObjectId.Value);
        }
    }
}

/*
 * Offers the binding expressions of the current report data source as a drop-down of table names.
 * Initialize sets the shared data source. Each converter instance builds its list once and caches
 * it, so a later Initialize does not change an instance that has already built its values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;

namespace Bestmix.Reporting.Reports.Table;

public class DataTablesConverter : StringConverter
{
    private StandardValuesCollection _values;

    public static IEnumerable<string> DataTables { get; set; }
    private static NorrorelReportDataSource _dataSource { get; set; }


    public static void Initialize(object dataSource)
    {
        // Any object that is not a NorrorelReportDataSource is stored as null, and no list is
        // offered.
        _dataSource = dataSource as NorrorelReportDataSource;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        if (_dataSource == null) return null;
        return _values ?? (_values = new StandardValuesCollection(ReportControlHelper.CreateBindingExpressions(_dataSource).ToList()));
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return false;
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }
}

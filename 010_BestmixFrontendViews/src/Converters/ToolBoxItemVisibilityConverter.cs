/*
 * Filters designer toolbox tools by the report type given as the binding parameter. The bound
 * value must be a ReadOnlyCollection<ToolViewModel> and the parameter a ReportTypeLabel, or the
 * casts throw. Custom control types that the given report type does not allow are removed from a
 * copied list. Other tools pass through. ConvertBack throws, so bindings using this converter are
 * meant to be one-way.
 */
namespace Bestmix.Frontend.Views.Converters;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Norrorel.Framework.Extensions;
using Bestmix.Frontend.Reporting;
using Bestmix.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.Toolbox;


public class ToolBoxItemVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var controls = ((ReadOnlyCollection<ToolViewModel>)value).ToList();
        var reportTypeLabel = (ReportTypeLabel)parameter;
        var typeOfControlsToRemove = ReportControlRegistrar.GetAllBestmixCustomControls().ToHashSet();
        // Subtracting the report type's allowed controls leaves only the custom types that have to
        // be hidden for this report type.
        typeOfControlsToRemove = typeOfControlsToRemove.Except(ReportControlRegistrar.GetReportingControlsForReportType(reportTypeLabel)).ToHashSet();
        // A tool whose Tool is null yields a null key here rather than throwing.
        controls.Where(x => typeOfControlsToRemove.Contains(x.Tool?.GetType().GetGenericTypeArgumentFor(typeof(XRControlTool<>)))).ToList().ForEach(x => controls.Remove(x));
        return controls;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

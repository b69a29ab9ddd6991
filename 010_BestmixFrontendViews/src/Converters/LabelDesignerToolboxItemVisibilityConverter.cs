/*
 * Narrows the report designer toolbox to what labels may use. Registered custom control types that
 * the labeling set leaves out become a lookup set, and tools whose XRControlTool<> type argument
 * falls in it are removed from a copy of the bound list. Markup-extension support lets XAML use it
 * inline.
 */
namespace Bestmix.Frontend.Views.Converters;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Norrorel.Framework.Extensions;
using Bestmix.Frontend.Reporting;
using DevExpress.Xpf.Reports.UserDesigner.Toolbox;


public class LabelDesignerToolboxItemVisibilityConverter : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var controls = ((IEnumerable<ToolViewModel>)value).ToList();
        var typeOfControlsToRemove = ReportControlRegistrar.GetAllBestmixCustomControls().Except(ReportControlRegistrar.GetReportingControlsForLabeling()).ToHashSet();
        // Materialising the matches before ForEach means Remove never changes the list that Where
        // is still reading.
        controls.Where(x => typeOfControlsToRemove.Contains(x.Tool?.GetType().GetGenericTypeArgumentFor(typeof(XRControlTool<>)))).ToList().ForEach(x => controls.Remove(x));
        return controls;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}

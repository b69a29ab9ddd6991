// Stand-in for the non-WPF DevExpress types (DevExpress.Data, Data.Filtering, Export, Utils.Svg, Utils.Serializing,
// XtraGrid, XtraPrinting export options, XtraRichEdit.Export.Html, Drawing), not served, that only the WPF parts call
// and the net10.0 stand-in (stubs/DevExpress) does not declare. They move there if that stand-in comes to need them.
using System.Collections.Generic;

namespace DevExpress.Data
{
    // Stand-in for DevExpress.Data.ColumnSortOrder.
    public enum ColumnSortOrder { None, Ascending, Descending }

    // Stand-in for DevExpress.Data.UnboundColumnType.
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    // Stand-in for DevExpress.Data.ShellHelper: registering the toast activator with the shell is Windows-only and not done here.
    public static class ShellHelper
    {
        public static void RegisterComServer(Type activatorType)
        {
        }
    }
}

namespace DevExpress.Data.Browsing.Design
{
    // Stand-in for DevExpress.Data.Browsing.Design.TypeSpecifics.
    public enum TypeSpecifics { None, Bool, String, Integer, Float, Date, List }
}

namespace DevExpress.Data.Filtering
{
    // Stand-in for DevExpress.Data.Filtering.FunctionOperatorType.
    public enum FunctionOperatorType { Contains, StartsWith, EndsWith }

    // Stand-in for DevExpress.Data.Filtering.GroupOperatorType.
    public enum GroupOperatorType { And, Or }

    // Stand-in for DevExpress.Data.Filtering.OperandProperty. The criteria here are built as text, and each operator
    // turns into the net10.0 stand-in's CriteriaOperator through its text.
    public class OperandProperty
    {
        public string PropertyName { get; set; }

        public override string ToString() => "[" + PropertyName + "]";

        public static implicit operator CriteriaOperator(OperandProperty operand) => CriteriaOperator.Parse(operand.ToString());
    }

    // Stand-in for DevExpress.Data.Filtering.OperandValue.
    public class OperandValue
    {
        public object Value { get; set; }

        public override string ToString() => Value is string s ? "'" + s.Replace("'", "''") + "'" : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);

        public static implicit operator CriteriaOperator(OperandValue operand) => CriteriaOperator.Parse(operand.ToString());
    }

    // Stand-in for DevExpress.Data.Filtering.FunctionOperator.
    public class FunctionOperator
    {
        public FunctionOperator(FunctionOperatorType operatorType, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = operatorType;
            Operands = new List<CriteriaOperator>(operands);
        }

        public FunctionOperatorType OperatorType { get; set; }

        public List<CriteriaOperator> Operands { get; }

        public override string ToString() => OperatorType + "(" + string.Join(", ", Operands) + ")";

        public static implicit operator CriteriaOperator(FunctionOperator function) => CriteriaOperator.Parse(function.ToString());
    }

    // Stand-in for DevExpress.Data.Filtering.GroupOperator.
    public class GroupOperator
    {
        public GroupOperatorType OperatorType { get; set; }

        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();

        public override string ToString() => string.Join(" " + OperatorType + " ", Operands.Where(o => o != null).Select(o => "(" + o + ")"));

        public static implicit operator CriteriaOperator(GroupOperator group) => CriteriaOperator.Parse(group.ToString());
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    // Stand-in for DevExpress.Data.Filtering.Helpers.ClauseType.
    public enum ClauseType { Equals, DoesNotEqual, Greater, Less, BeginsWith, EndsWith, Contains, Like }
}

namespace DevExpress.Export
{
    // Stand-in for DevExpress.Export.CustomizeCellEventArgs.
    public class CustomizeCellEventArgs : EventArgs
    {
        public DevExpress.Export.Xl.XlFormattingObject Formatting { get; set; } = new DevExpress.Export.Xl.XlFormattingObject();
        public bool Handled { get; set; }
        public object Value { get; set; }
    }

    // Stand-in for DevExpress.Export.FormatType.
    public enum FormatType { None, Numeric, DateTime }

    // Stand-in for DevExpress.Export.CustomizeCellEventHandler.
    public delegate void CustomizeCellEventHandler(CustomizeCellEventArgs e);
}

namespace DevExpress.Export.Xl
{
    // Stand-in for DevExpress.Export.Xl.XlFormattingObject.
    public class XlFormattingObject
    {
        public string FormatString { get; set; }
        public DevExpress.Export.FormatType FormatType { get; set; }
    }
}

namespace DevExpress.Utils.Svg
{
    // Stand-in for DevExpress.Utils.Svg.SvgImage.
    public class SvgImage
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public SvgRoot Root { get; } = new SvgRoot();

        public void SetPropertyValue(string name, object value)
        {
        }
    }

    // Stand-in for DevExpress.Utils.Svg.SvgRoot.
    public class SvgRoot
    {
        public SvgViewBox ViewBox { get; } = new SvgViewBox();
    }

    // Stand-in for DevExpress.Utils.Svg.SvgViewBox.
    public class SvgViewBox
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
    }
}

namespace DevExpress.Utils
{
    // Stand-in for DevExpress.Utils.XtraShouldSerailizeCollectionItemEventArgs.
    public class XtraShouldSerailizeCollectionItemEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public bool ShouldSerailize { get; set; } = true;
        public object Value { get; set; }
    }
}

namespace DevExpress.XtraGrid
{
    // Stand-in for DevExpress.XtraGrid.ColumnSortMode.
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }
}

namespace DevExpress.XtraPrinting
{
    // Stand-in for DevExpress.XtraPrinting.ExportFormat.
    public enum ExportFormat { Pdf, Docx, Xlsx, Image }

    // Stand-in for DevExpress.XtraPrinting.XlsxExportOptionsEx.
    public class XlsxExportOptionsEx : XlsxExportOptions
    {
        public event DevExpress.Export.CustomizeCellEventHandler CustomizeCell;
    }
}

namespace DevExpress.XtraRichEdit.Export.Html
{
    // Stand-in for DevExpress.XtraRichEdit.Export.Html.CssPropertiesExportType.
    public enum CssPropertiesExportType { Style, Link, Inline }

    // Stand-in for DevExpress.XtraRichEdit.Export.Html.ExportRootTag.
    public enum ExportRootTag { Html, Body }
}

namespace DevExpress.Spreadsheet
{
    // Stand-in for DevExpress.Spreadsheet.DocumentFormat: the file formats the spreadsheet control saves and loads.
    public enum DocumentFormat { Undefined, OpenXml, Xlsx, Xls, Csv }
}

namespace DevExpress.Data.Filtering
{
    // Stand-in for DevExpress.Data.Filtering.FilterCondition: how a lookup's typed text matches its items.
    public enum FilterCondition { Contains }
}

// Stand-in for DevExpress.XtraReports (designer attributes and settings, expression and data bindings, script permissions, gallery extensions) and DevExpress.XtraReports.UI.XRChart/XRGauge/XRCheckBox/XRSubreport: only the members the project calls.
using System.Collections.ObjectModel;
using DevExpress.XtraCharts;
using DevExpress.XtraGauges.Core.Customization;
using DevExpress.XtraGauges.Core.Model;

namespace DevExpress.XtraReports
{
    /// <summary>Names the property that the report designer binds data to by default.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultBindablePropertyAttribute : Attribute
    {
        public DefaultBindablePropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    /// <summary>Places a control in the designer toolbox.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XRToolboxSubcategoryAttribute : Attribute
    {
        public XRToolboxSubcategoryAttribute(int toolboxCategory, int subcategory)
        {
            ToolboxCategory = toolboxCategory;
            Subcategory = subcategory;
        }

        public int ToolboxCategory { get; }
        public int Subcategory { get; }
    }
}

namespace DevExpress.XtraReports.Expressions
{
    /// <summary>How the designer offers a property for expression binding.</summary>
    public class ExpressionBindingDescription
    {
        public ExpressionBindingDescription(string[] events, int position, string[] dependencies, string category)
        {
            Events = events;
            Position = position;
            Dependencies = dependencies;
            Category = category;
        }

        public string[] Events { get; }
        public int Position { get; }
        public string[] Dependencies { get; }
        public string Category { get; }
    }

    public static class ExpressionBindingDescriptor
    {
        private static readonly Dictionary<(Type, string), ExpressionBindingDescription> Descriptions = [];

        public static void SetPropertyDescription(Type type, string propertyName, ExpressionBindingDescription description)
        {
            lock (Descriptions)
                Descriptions[(type, propertyName)] = description;
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class ExpressionBinding
    {
        public ExpressionBinding(string eventName, string propertyName, string expression)
        {
            EventName = eventName;
            PropertyName = propertyName;
            Expression = expression;
        }

        public string EventName { get; set; }
        public string PropertyName { get; set; }
        public string Expression { get; set; }
    }

    public class ExpressionBindingCollection : Collection<ExpressionBinding>
    {
    }

    /// <summary>How the designer binds dropped fields: legacy data bindings or expression bindings.</summary>
    public enum DataBindingMode
    {
        Bindings,
        Expressions,
        ExpressionsAdvanced
    }

    public enum PromptBoolean
    {
        Prompt,
        True,
        False
    }

    /// <summary>A legacy data binding: the property takes the value of the data member of the data source.</summary>
    public class XRBinding
    {
        public XRBinding(string propertyName, object dataSource, string dataMember)
        {
            PropertyName = propertyName;
            DataSource = dataSource;
            DataMember = dataMember;
        }

        public string PropertyName { get; }
        public object DataSource { get; }
        public string DataMember { get; }
    }

    public class XRBindingCollection : Collection<XRBinding>
    {
    }

    public class XRCheckBox : XRControl
    {
    }

    /// <summary>Places another report inside a band; the document pass prints the source report's bands in its place.</summary>
    public class XRSubreport : XRControl
    {
        public XtraReport ReportSource { get; set; }

        internal override void Print(List<XRControl> printed)
        {
            var count = printed.Count;
            base.Print(printed);
            if (printed.Count == count || ReportSource == null)
                return;
            foreach (var band in ReportSource.Bands)
                band.Print(printed);
        }
    }

    public class XRChart : XRControl
    {
        public XRChart()
        {
            // An XY series gives the chart its XY diagram, as constant lines need its axes.
            Series.SeriesAdded += (_, series) =>
            {
                if (Diagram == null && series.View is not PieSeriesView)
                    Diagram = new XYDiagram();
            };
        }

        public Diagram Diagram { get; set; }
        public Legend Legend { get; } = new();
        public SeriesCollection Series { get; } = [];
        public ChartTitleCollection Titles { get; } = [];
    }

    public class XRGauge : XRControl
    {
        public DashboardGaugeType ViewType { get; set; }
        public DashboardGaugeStyle ViewStyle { get; set; }
        public float? Minimum { get; set; }
        public float? Maximum { get; set; }
        public float? ActualValue { get; set; }
        public float? TargetValue { get; set; }
        public IGauge Gauge { get; } = new DashboardGauge();
    }
}

namespace DevExpress.XtraReports.Configuration
{
    /// <summary>Process-wide reporting settings.</summary>
    public class Settings
    {
        public static Settings Default { get; } = new();

        public UserDesignerOptions UserDesignerOptions { get; } = new();
    }

    /// <summary>How the report designer binds data.</summary>
    public class UserDesignerOptions
    {
        public DevExpress.XtraReports.UI.DataBindingMode DataBindingMode { get; set; } = DevExpress.XtraReports.UI.DataBindingMode.Bindings;
        public DevExpress.XtraReports.UI.PromptBoolean ConvertBindingsToExpressions { get; set; } = DevExpress.XtraReports.UI.PromptBoolean.Prompt;
    }
}

namespace DevExpress.XtraReports.Extensions
{
    /// <summary>Where the report designer keeps its gallery of reusable report parts; one extension is registered for the whole process.</summary>
    public class ReportGalleryExtension
    {
        private static ReportGalleryExtension _global;

        public static void RegisterExtensionGlobal(ReportGalleryExtension extension) => _global = extension;
    }

    /// <summary>Keeps the report gallery in a folder.</summary>
    public class ReportGalleryDirectoryExtension : ReportGalleryExtension
    {
    }
}

namespace DevExpress.XtraReports.Security
{
    public enum ExecutionMode
    {
        Unrestricted,
        Restricted,
        Deny
    }

    /// <summary>Decides how far report scripts may run. The report stand-in runs no scripts, so the mode is only kept.</summary>
    public class ScriptPermissionManager
    {
        public ScriptPermissionManager(ExecutionMode executionMode)
        {
            ExecutionMode = executionMode;
        }

        public static ScriptPermissionManager GlobalInstance { get; set; }

        public ExecutionMode ExecutionMode { get; }
    }
}

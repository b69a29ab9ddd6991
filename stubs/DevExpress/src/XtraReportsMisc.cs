// Stand-in for DevExpress.XtraReports (designer attributes, expression bindings) and DevExpress.XtraReports.UI.XRChart/XRGauge: only the members the project calls.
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

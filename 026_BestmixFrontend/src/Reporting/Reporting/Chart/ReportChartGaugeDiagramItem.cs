/*
 * Gauge chart item for the report designer: it takes its icon, template and services from
 * ReportChartDiagramItemBase and only supplies the gauge smart tag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using System.Windows.Controls;
using BaseControls = Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Reporting.Reporting.Chart
{
    /// <summary>
    /// This is the gauge diagram item chart components
    /// </summary>
    public class ReportChartGaugeDiagramItem : ReportChartDiagramItemBase
    {
        /// <summary>
        /// All arguments go unchanged to the base constructor, which builds the visual template.
        /// </summary>
        public ReportChartGaugeDiagramItem(IBuilderServices builderServices, 
            IApplicationServices appServices,
            NorrorelImage image,
            NorrorelTranslateToken text)
            : base(builderServices, appServices, image, text)
        {
        }

        /// <summary>
        /// Creates a new ReportChartGaugeSmartTag on each call, handing on the services the base
        /// constructor stored.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ReportChartGaugeSmartTag(reportModel, _builderServices, _appServices);
        }
    }
}

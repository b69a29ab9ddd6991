/*
 * Diagram item for the report designer that opens a ReportParameterBarcodeSmartTag, passing along
 * the builder and application services it was constructed with, and reports a fixed default size.
 */
using System.Windows;
using Norrorel.Framework;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    public class ReportParameterBarcodeDiagramItem : NorrorelDiagramItemBase
    {
        private readonly IBuilderServices _builderServices;
        private readonly IApplicationServices _appServices;

        public ReportParameterBarcodeDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
        {
            _builderServices = builderServices;
            _appServices = appServices;
        }

        /// <summary>
        /// A new smart tag, built with the stored services, is returned for each request.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ReportParameterBarcodeSmartTag(reportModel, _builderServices, _appServices);
        }

        /// <summary>
        /// The size is always 200 by 50, whatever control is passed.
        /// </summary>
        public static Size GetDefaultSize(XRDiagramControl ctrl)
        {
            return new Size(200, 50);
        }
    }
}

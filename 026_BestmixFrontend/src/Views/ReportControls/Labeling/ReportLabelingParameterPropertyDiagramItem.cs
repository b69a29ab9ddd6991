/*
 * Provides the report-designer item for label parameter values: it pairs
 * ReportLabelingParameterControl with LabelParameterValue rows. For each report model it creates a
 * ReportLabelingParameterPropertySmartTag and passes it the builder and application services
 * inherited from the base class.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportLabelingParameterPropertyDiagramItem : NorrorelReportPropertyDiagramItemBase<ReportLabelingParameterControl, LabelParameterValue>
{
    public ReportLabelingParameterPropertyDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : base(builderServices, appServices) { }

    protected override DevExpress.Xpf.Reports.UserDesigner.SmartTags.SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
        new ReportLabelingParameterPropertySmartTag(reportModel, _builderServices, _appServices);
}

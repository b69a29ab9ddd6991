/*
 * Places a labeling serving property, bound to LabelServingValue through a
 * ReportLabelingServingControl, on the report designer, and supplies
 * ReportLabelingServingPropertySmartTag as its smart tag using the builder services held by the
 * base class.
 */
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.Reporting.Common;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class
    ReportLabelingServingPropertyDiagramItem : NorrorelReportPropertyDiagramItemBase<ReportLabelingServingControl,
        LabelServingValue>
{
    public ReportLabelingServingPropertyDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
        : base(builderServices, appServices)
    {
    }
    
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        => new ReportLabelingServingPropertySmartTag(reportModel, _builderServices);
}

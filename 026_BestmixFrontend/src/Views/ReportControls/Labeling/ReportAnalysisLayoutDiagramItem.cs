/*
 * Registers the analysis layout control in the report designer. It uses the shared layout base for
 * icon and services and tags the smart tag with the analysis layout component.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportAnalysisLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.AnalysisLayoutControl)
{
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportAnalysisLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

/// <summary>
/// The component type is the only thing that sets this tag apart from the other layout tags.
/// </summary>
public class ReportAnalysisLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentAnalysis);

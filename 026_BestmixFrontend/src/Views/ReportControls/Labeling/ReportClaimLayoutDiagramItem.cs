/*
 * Registers the claim layout control for the report designer. The diagram item supplies only its
 * image and the smart tag supplies only its layout component type; everything else is inherited.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportClaimLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.ClaimLayoutControl)
{
    /// <summary>
    /// Builds a fresh claim smart tag for the given report model.
    /// </summary>
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportClaimLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

public class ReportClaimLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentClaim);

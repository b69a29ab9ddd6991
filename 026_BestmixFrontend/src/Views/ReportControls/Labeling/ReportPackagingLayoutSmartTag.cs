/*
 * Pins the shared layout smart tag to the packaging component type, so its layout component lookup
 * lists only components whose subtype name matches that type.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.NorrorelEnums;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;
public class ReportPackagingLayoutSmartTag : ReportLayoutControlSmartTagBase
{
    public ReportPackagingLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices,
        IApplicationServices appServices)
        : base(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentPackaging)
    {
    }
}

/*
 * Defines the designer item and smart tag for the text layout component, built like the serving
 * pair but with the text image and LayoutComponentText. Behaviour beyond these two values comes
 * from the layout base classes.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.NorrorelEnums;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

// Diagram item
public class ReportTextLayoutDiagramItem : ReportLayoutControlDiagramItemBase
{
    /// <summary>
    /// Only the text-layout image is supplied to the base.
    /// </summary>
    public ReportTextLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
        : base(builderServices, appServices, BestmixImage.TextLayoutControl)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
            new ReportTextLayoutSmartTag(reportModel, _builderServices, _appServices);
}

// Smart tag
public class ReportTextLayoutSmartTag : ReportLayoutControlSmartTagBase
{
    /// <summary>
    /// LayoutComponentText is the sole value this smart tag contributes.
    /// </summary>
    public ReportTextLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
        : base(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentText)
    {
    }
}

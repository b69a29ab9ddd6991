/*
 * Defines the designer item and smart tag for the serving layout component. Both classes only pass
 * fixed values to their layout base classes: the item passes its image and the smart tag passes
 * the serving component type. All form and layout behaviour comes from those bases.
 */
using Norrorel.Framework;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.Reporting.Common;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.ResourceExtensions;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

// Diagram item
public class ReportServingLayoutDiagramItem : ReportLayoutControlDiagramItemBase
{
    /// <summary>
    /// Passes the serving-layout image to the base; the constructor body is empty.
    /// </summary>
    public ReportServingLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
        : base(builderServices, appServices, BestmixImage.ServingLayoutControl) { }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
            new ReportServingLayoutSmartTag(reportModel, _builderServices, _appServices);
}

// Smart tag
public class ReportServingLayoutSmartTag : ReportLayoutControlSmartTagBase
{
    /// <summary>
    /// Fixes the component type to LayoutComponentServing; nothing else is added here.
    /// </summary>
    public ReportServingLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
        : base(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentServing)
    {
    }
}

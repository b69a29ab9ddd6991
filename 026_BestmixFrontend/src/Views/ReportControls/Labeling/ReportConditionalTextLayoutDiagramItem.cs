/*
 * Registers the conditional text layout control in the report designer. The item hands its image
 * to the shared layout base, and each smart tag it creates is fixed to the conditional text layout
 * component.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportConditionalTextLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.ConditionalTextLayoutControl)
{
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportConditionalTextLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

/// <summary>
/// No body: the base receives the model, both services and the component type.
/// </summary>
public class ReportConditionalTextLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentConditionalText);

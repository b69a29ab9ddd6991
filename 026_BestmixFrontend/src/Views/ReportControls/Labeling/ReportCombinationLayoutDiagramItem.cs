/*
 * Registers the combination layout control in the report designer. It pairs its image with the
 * shared diagram item base and the combination component type with the shared smart-tag base.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportCombinationLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.CombinationLayoutControl)
{
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportCombinationLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

/// <summary>
/// Primary constructor parameters pass straight through to the base; the tag adds no members of its
/// own.
/// </summary>
public class ReportCombinationLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentCombination);

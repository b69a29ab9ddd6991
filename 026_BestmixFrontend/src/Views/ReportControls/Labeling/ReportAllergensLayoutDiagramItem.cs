/*
 * Registers the allergens layout control in the report designer. The diagram item passes its image
 * to the shared layout base, and its smart tag tells the shared smart-tag base which layout
 * component it edits.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

/// <summary>
/// Icon, default size and the stored services all come from the base.
/// </summary>
public class ReportAllergensLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.AllergenLayoutControl)
{
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportAllergensLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

public class ReportAllergensLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentAllergens);

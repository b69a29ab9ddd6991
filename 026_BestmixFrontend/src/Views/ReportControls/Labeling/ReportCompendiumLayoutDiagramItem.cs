/*
 * Registers the compendium layout control in the report designer. The item inherits its 16 px icon
 * handling and 300 by 23 default size from the layout base, and its smart tag targets the
 * compendium component.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportCompendiumLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.CompendiumLayoutControl)
{
    /// <summary>
    /// Passes on the services stored by the base constructor.
    /// </summary>
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportCompendiumLayoutSmartTag(reportModel, _builderServices, _appServices);
    }
}

public class ReportCompendiumLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
    : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentCompendium);

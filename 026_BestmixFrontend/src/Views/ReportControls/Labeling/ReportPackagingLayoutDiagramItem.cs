/*
 * Registers the packaging layout control with the report designer, passing the packaging image to
 * the shared base and supplying the packaging smart tag.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
namespace Bestmix.Frontend.Views.ReportControls.Labeling;
public class ReportPackagingLayoutDiagramItem : ReportLayoutControlDiagramItemBase
{
    public ReportPackagingLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : base(builderServices, appServices, BestmixImage.PackagingLayoutControl)
    {
    }

    /// <summary>
    /// Creates a fresh smart tag from the given report model and the services held by the base
    /// class.
    /// </summary>
    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportPackagingLayoutSmartTag(reportModel, _builderServices, _appServices)
            ;
    }
}

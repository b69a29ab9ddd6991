/*
 * Loading-sheet diagram item that reuses the base template and icon. Its GetSmartTagViewModel
 * creates a ReportLoadingSheetSmartTag over the given report model, passing along the services
 * stored by the base class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public class ReportLoadingSheetDiagramItem : ReportDiagramItemBase
{

    public ReportLoadingSheetDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image, NorrorelTranslateToken text) : base(builderServices, appServices, image, text)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportLoadingSheetSmartTag(reportModel, _builderServices, _appServices);
    }
}

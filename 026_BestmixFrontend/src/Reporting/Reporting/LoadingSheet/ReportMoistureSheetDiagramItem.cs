/*
 * Moisture-sheet diagram item that inherits the template, icon and default size from the base. It
 * overrides GetSmartTagViewModel to create a ReportMoistureSheetSmartTag over the report model
 * with the stored services.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public class ReportMoistureSheetDiagramItem : ReportDiagramItemBase
{
    public ReportMoistureSheetDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image, NorrorelTranslateToken text) : base(builderServices, appServices, image, text)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportMoistureSheetSmartTag(reportModel, _builderServices, _appServices);
    }
}

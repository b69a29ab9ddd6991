/*
 * Transposed loading-sheet diagram item with the same base template and services. Its
 * GetSmartTagViewModel returns a ReportLoadingSheetTransposedSmartTag bound to the given report
 * model and the stored services.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;


public class ReportLoadingSheetTransposedDiagramItem : ReportDiagramItemBase
{

    public ReportLoadingSheetTransposedDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image, NorrorelTranslateToken text) : base(builderServices, appServices, image, text)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new ReportLoadingSheetTransposedSmartTag(reportModel, _builderServices, _appServices);
    }
}

/*
 * Designer diagram item for a parametrics report control. It passes its services, image and text
 * to the base item. When the designer asks for a smart tag, it builds a ReportParametricsSmartTag
 * over the report model, using the inherited builder and application services.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Reporting.LoadingSheet;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.Parametrics;

public class ReportParametricsDiagramItem : ReportDiagramItemBase
{
    public ReportParametricsDiagramItem(IBuilderServices builderServices, IApplicationServices appServices,
        NorrorelImage image, NorrorelTranslateToken text) : base(builderServices, appServices, image, text)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
        new ReportParametricsSmartTag(reportModel, _builderServices, _appServices);
}

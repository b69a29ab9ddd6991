/*
 * Makes the table-parameter item available in the report designer. It passes its services, image
 * and translated text to the base class, and uses ReportTableParameterSmartTag as its smart-tag
 * editor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Reporting.LoadingSheet;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.TableParameter;

public class ReportTableParameterDiagramItem : ReportDiagramItemBase
{
    public ReportTableParameterDiagramItem(
        IBuilderServices builderServices,
        IApplicationServices appServices,
        NorrorelImage image,
        NorrorelTranslateToken text)
        : base(builderServices, appServices, image, text)
    {
    }

    protected override SmartTagViewModelBase GetSmartTagViewModel(
        XtraReportDiagramItem? reportModel)
    {
        // _builderServices and _appServices are inherited from the base class, which fills them in
        // its constructor.
        return new ReportTableParameterSmartTag(reportModel, _builderServices, _appServices);
    }
}

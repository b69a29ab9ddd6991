/*
 * Adds the ration interpolation item to the report designer. It passes the builder and application
 * services to the base item, which keeps them so that GetSmartTagViewModel can create a
 * ReportRationInterpolationSmartTag for a report model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

public class ReportRationInterpolationDiagramItem(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image,
   NorrorelTranslateToken text) : ReportDiagramItemBase(builderServices, appServices, image, text)
{
   protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
      new ReportRationInterpolationSmartTag(reportModel, _builderServices, _appServices);
}

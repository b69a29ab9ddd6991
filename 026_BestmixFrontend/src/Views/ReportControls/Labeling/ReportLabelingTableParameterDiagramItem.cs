/*
 * Supplies the designer diagram item for the labeling table parameter control, passing its
 * services, image and caption to the base item. Each time a smart tag is requested for a report
 * model, a new labeling table parameter smart tag is built with these services.
 */
namespace Bestmix.Frontend.Views.ReportControls.Labeling;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Reporting.LoadingSheet;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

public class ReportLabelingTableParameterDiagramItem : ReportDiagramItemBase
{
  public ReportLabelingTableParameterDiagramItem(IBuilderServices builderServices,
                                          IApplicationServices appServices,
                                          NorrorelImage image, 
                                          NorrorelTranslateToken text)
    : base(builderServices, appServices, image, text)
  {
  }

  /// <summary>
  /// A new smart tag is created on every call; none is cached.
  /// </summary>
  protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    => new ReportLabelingTableParameterSmartTag(reportModel, _builderServices, _appServices);
}

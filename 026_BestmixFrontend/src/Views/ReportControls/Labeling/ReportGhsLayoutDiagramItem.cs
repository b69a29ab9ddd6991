/*
 * Registers the GHS layout control in the report designer. The image goes to the shared diagram
 * item base, and the smart tag is fixed to the GHS layout component.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.NorrorelEnums;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    public class ReportGhsLayoutDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
        : ReportLayoutControlDiagramItemBase(builderServices, appServices, BestmixImage.GhsLayoutControl)
    {
        /// <summary>
        /// Each call returns a new smart tag for the given model.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
        {
            return new ReportGhsLayoutSmartTag(reportModel, _builderServices, _appServices);
        }
    }

    public class ReportGhsLayoutSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
        : ReportLayoutControlSmartTagBase(reportModel, builderServices, appServices, BestmixLayoutComponentType.LayoutComponentGhs);
}

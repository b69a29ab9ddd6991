/*
 * Diagram item for general constraints, built on NorrorelReportPropertyDiagramItemBase with
 * GeneralConstraint as both type arguments; it adds only the smart tag.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.GeneralConstraints
{
    /// <summary>
    /// This is the report diagram item for the general constraint report
    /// </summary>
    public class ReportGeneralConstraintDiagramItem : NorrorelReportPropertyDiagramItemBase<GeneralConstraint, GeneralConstraint>
    {
        public ReportGeneralConstraintDiagramItem(IBuilderServices builderServices, IApplicationServices appServices)
            : base(builderServices, appServices)
        {
        }

        /// <summary>
        /// Passes the base class's service fields to a new ReportGeneralConstraintSmartTag on each
        /// call.
        /// </summary>
        protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
            => new ReportGeneralConstraintSmartTag(reportModel, _builderServices, _appServices);
    }
}

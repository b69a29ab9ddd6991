/*
 * Editor view model for the general constraint report item. It lets the user pick one general
 * constraint, stored by name in ReferenceObjectName, alongside the data source and report property
 * fields added through its base class. The list of constraints is loaded once per instance and
 * cached.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using Bestmix.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Linq.Expressions;

namespace Bestmix.Frontend.Reporting.Reporting.GeneralConstraints
{
    /// <summary>
    /// this is the editor view model for the report diagram item
    /// </summary>
    /// <seealso cref="DevExpress.Xpf.Reports.UserDesigner.SmartTags.SmartTagViewModelBase" />
    public class ReportGeneralConstraintSmartTag : NorrorelReportPropertySmartTagBase<GeneralConstraint, GeneralConstraint>
    {
        /// <summary>
        /// Cache for GetReferenceObjects; null until the first call.
        /// </summary>
        private IList<GeneralConstraint>? _refObjects;

        public override IList<GeneralConstraint> GetReferenceObjects()
        {
            // Loads through ReportControlHelper only on the first call; later calls return the
            // same list.
            if (_refObjects is null)
                _refObjects = ReportControlHelper.GetGeneralConstraints();
            return _refObjects;
        }

        /// <summary>
        /// Only the report model goes to the base. builderServices is used here for the combo box
        /// context, and appServices only for its ClientContext.
        /// </summary>
        public ReportGeneralConstraintSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
        {
            var ctx = new NorrorelFormContext<ReportGeneralConstraintSmartTag>();

            InitializeContext(ctx);

            AddDataSource(reportModel, ctx);

            //ReferenceObjectName
            var generalConstraints = GetReferenceObjects();
            // The constraints come from the cache above; the items are described through ToString
            // and GeneralConstraintTypeName.
            var generalConstraintCtx = builderServices.GridContextBuilder.CreateComboBoxContext(
                 generalConstraints,
                 null,
                 x => x.ToString(),
                 x => x.GeneralConstraintTypeName);

            ctx.AddFieldTitle(BestmixToken.Navigation_GeneralConstraints);
            // The callback's assignment yields the stored name, which the returned task carries
            // back to the form.
            ctx.AddFieldLookupedit(
            BestmixToken.Report_GeneralConstraint,
            x => x.ReferenceObjectName,
            generalConstraintCtx,
            DisplayWidth.Form,
            name => Task.FromResult(ReferenceObjectName = name));

            // If the report has no NorrorelReportDataSource, the domain type name passed on is
            // null.
            AddReportProperties(ctx, (reportModel.DataSource as NorrorelReportDataSource)?.ForDomainTypeName, appServices.ClientContext);

            // Makes this tag the entity whose properties the form's fields read and write.
            ctx.Entity = this;
            FormContext = ctx;
        }

        public string? ReferenceObjectName
        {
            get => GetPropertyValue(nameof(ReferenceObjectName)) as string;
            set => SetPropertyValue(nameof(ReferenceObjectName), value);
        }
    }
}

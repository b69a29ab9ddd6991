/*
 * Defines the product communication overview grid, which has no default code or description
 * fields. AddFields adds labels for the product, the communication route and its status, then the
 * four default audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Grid;
using Microsoft.Extensions.Configuration;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductCommunicationGridContextBuilder : OverviewGridContextBuilderBase<OverviewProductCommunication>
    {
        public override void AddFields()
        {
            // Both description labels bind their properties on OverviewProductCommunication
            // through nameof, so renaming either property fails to compile instead of leaving an
            // unbound column.
            Context.AddFieldLabel(BestmixToken.Field_Product, nameof(OverviewProductCommunication.ProductDescriptionOrNoDescription));
            Context.AddFieldLabel(BestmixToken.Field_CommunicationRoute, nameof(OverviewProductCommunication.CommunicationRouteDescriptionOrNoDescription));
            // The status column binds Status but is given the separate name passed to WithName.
            Context.AddFieldLabel(BestmixToken.Field_CommunicationRouteStatus, nameof(OverviewProductCommunication.Status)).WithName("StatusTranslateTokenTokenTranslatedValue");

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

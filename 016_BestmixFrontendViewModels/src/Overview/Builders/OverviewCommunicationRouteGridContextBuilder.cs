/*
 * Registers the communication route overview grid fields on Context. It adds the standard identity
 * set plus a default type field, followed by the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewCommunicationRouteGridContextBuilder : OverviewGridContextBuilderBase<OverviewCommunicationRoute>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewCommunicationRoute>();
        Context.AddDefaultDescriptionField<OverviewCommunicationRoute>();
        Context.AddDefaultExtendedDescriptionField<OverviewCommunicationRoute>();
        Context.AddDefaultFolderField<OverviewCommunicationRoute>();
        // The type column comes from the framework's AddDefaultTypeField helper instead of a
        // hand-built translated label, as in the contract template builder.
        Context.AddDefaultTypeField<OverviewCommunicationRoute>();

        Context.AddDefaultModifiedByField<OverviewCommunicationRoute>();
        Context.AddDefaultModifiedOnField<OverviewCommunicationRoute>();
        Context.AddDefaultCreatedByField<OverviewCommunicationRoute>();
        Context.AddDefaultCreatedOnField<OverviewCommunicationRoute>();
    }
}

/*
 * Fills the claim set overview grid's Context with the shared field layout. Identity and folder
 * fields come from the default helpers, followed by the audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewClaimSetGridContextBuilder : OverviewGridContextBuilderBase<OverviewClaimSet>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewClaimSet>();
        Context.AddDefaultDescriptionField<OverviewClaimSet>();
        Context.AddDefaultExtendedDescriptionField<OverviewClaimSet>();
        Context.AddDefaultFolderField<OverviewClaimSet>();

        // The audit fields run last modifier and time, then creator and time, in the same sequence
        // as every other builder in this group.
        Context.AddDefaultModifiedByField<OverviewClaimSet>();
        Context.AddDefaultModifiedOnField<OverviewClaimSet>();
        Context.AddDefaultCreatedByField<OverviewClaimSet>();
        Context.AddDefaultCreatedOnField<OverviewClaimSet>();
    }
}

/*
 * Registers the claim overview grid's columns on the Context supplied by the generic base. These
 * are code, description, extended description and folder, followed by the modification and
 * creation audit fields.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewClaimGridContextBuilder : OverviewGridContextBuilderBase<OverviewClaim>
{
    public override void AddFields()
    {
        // Each helper call names OverviewClaim as its type argument, matching the base class's
        // type parameter.
        Context.AddDefaultCodeField<OverviewClaim>();
        Context.AddDefaultDescriptionField<OverviewClaim>();
        Context.AddDefaultExtendedDescriptionField<OverviewClaim>();
        Context.AddDefaultFolderField<OverviewClaim>();

        Context.AddDefaultModifiedByField<OverviewClaim>();
        Context.AddDefaultModifiedOnField<OverviewClaim>();
        Context.AddDefaultCreatedByField<OverviewClaim>();
        Context.AddDefaultCreatedOnField<OverviewClaim>();
    }
}

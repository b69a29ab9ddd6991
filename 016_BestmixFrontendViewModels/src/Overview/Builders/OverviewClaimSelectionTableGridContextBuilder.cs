/*
 * Defines the fields of the claim selection table overview grid. AddFields adds code, description,
 * extended description and folder to Context, then the four audit fields, each through a default
 * helper typed to OverviewClaimSelectionTable. No columns specific to this type are added.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewClaimSelectionTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewClaimSelectionTable>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewClaimSelectionTable>();
        Context.AddDefaultDescriptionField<OverviewClaimSelectionTable>();
        Context.AddDefaultExtendedDescriptionField<OverviewClaimSelectionTable>();
        Context.AddDefaultFolderField<OverviewClaimSelectionTable>();

        // Audit fields are kept as the final block.
        Context.AddDefaultModifiedByField<OverviewClaimSelectionTable>();
        Context.AddDefaultModifiedOnField<OverviewClaimSelectionTable>();
        Context.AddDefaultCreatedByField<OverviewClaimSelectionTable>();
        Context.AddDefaultCreatedOnField<OverviewClaimSelectionTable>();
    }
}

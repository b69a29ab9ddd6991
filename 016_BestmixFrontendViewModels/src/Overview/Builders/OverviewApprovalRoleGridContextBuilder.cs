/*
 * Builds the approval role overview grid fields on Context. It puts the standard identity and
 * audit fields around two translated type columns.
 */
namespace Bestmix.Frontend.ViewModels.Overview.Builders;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewApprovalRoleGridContextBuilder : OverviewGridContextBuilderBase<OverviewApprovalRole>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField<OverviewApprovalRole>();
        Context.AddDefaultDescriptionField<OverviewApprovalRole>();
        Context.AddDefaultExtendedDescriptionField<OverviewApprovalRole>();
        Context.AddDefaultFolderField<OverviewApprovalRole>();

        // Both type columns are bound by string path and then renamed through WithName to names
        // ending in TranslateTokenTokenTranslatedValue. Because these are plain strings, renaming
        // a property on the row type is not caught at compile time.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, "DomainSubType")
                    .WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
        Context.AddFieldLabel(BestmixToken.Field_SubType, "SubType")
                    .WithName("SubTypeTranslateTokenTokenTranslatedValue");

        Context.AddDefaultModifiedByField<OverviewApprovalRole>();
        Context.AddDefaultModifiedOnField<OverviewApprovalRole>();
        Context.AddDefaultCreatedByField<OverviewApprovalRole>();
        Context.AddDefaultCreatedOnField<OverviewApprovalRole>();
    }
}

/*
 * Registers the fields of the internal user settings table overview grid: code, descriptions,
 * folder, a type label, then the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

internal class OverviewUserSettingsTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewUserSettingsTable>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        // The type column binds to DomainSubType by a literal string and takes a separate literal
        // name through WithName. The compiler checks neither string.
        Context
            .AddFieldLabel(NorrorelTranslateToken.Field_Type, "DomainSubType")
            .WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

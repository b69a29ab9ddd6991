/*
 * Registers the product master template overview grid's fields on the inherited Context when
 * AddFields runs. It adds the shared code, description, extended description, folder and type
 * fields, then a user settings table column, then the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductMasterTemplateGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewProductMasterTemplate>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();

            // Added hidden, so the column is present in the context but not shown by default.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_UserSettingsTable, "UserSettingsTableDescriptionOrNoDescription")
                .WithIsVisible(false);
            
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

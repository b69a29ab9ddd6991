/*
 * Registers the query definition overview grid's fields on the inherited Context. It adds the
 * shared code, description, extended description, folder and type fields, then a check box column,
 * then the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewQueryDefinitionGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewQueryDefinition>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();

            // The check box is labelled with the public token and uses the IsPublic member name;
            // the final true goes to the helper unchanged.
            Context.AddDefaultOverviewCheckBox(NorrorelTranslateToken.Field_Public, "IsPublic", true);

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

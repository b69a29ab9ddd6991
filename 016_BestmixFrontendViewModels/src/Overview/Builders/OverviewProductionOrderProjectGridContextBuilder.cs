/*
 * Registers the production order project overview grid's fields on the inherited Context. It adds
 * the common code, description, extended description, folder and type fields, then a template
 * column, then the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductionOrderProjectGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewProductionOrderProject>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();

            // Labels the template column with the shared template token and gives it the member
            // name ProductionOrderProjectTemplateDescriptionOrNoDescription.
            Context.AddFieldLabel(BestmixToken.Field_Template, "ProductionOrderProjectTemplateDescriptionOrNoDescription");
            
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

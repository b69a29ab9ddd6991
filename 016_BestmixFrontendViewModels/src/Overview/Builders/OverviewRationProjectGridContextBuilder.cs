/*
 * Registers the ration project overview grid's fields on the inherited Context. It adds code,
 * description, extended description and folder, then customer and report customer fields, then a
 * template column, then the modified and created audit fields. It adds no type field.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewRationProjectGridContextBuilder :
        OverviewGridContextBuilderBase<OverviewRationProject>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultCustomerField();
            Context.AddDefaultReportCustomerField();

            // Labels the template column with the shared template token and gives it the member
            // name RationProjectTemplateDescriptionOrNoDescription.
            Context.AddFieldLabel(BestmixToken.Field_Template, "RationProjectTemplateDescriptionOrNoDescription");
            
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

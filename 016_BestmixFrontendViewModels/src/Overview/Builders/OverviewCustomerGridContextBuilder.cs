/*
 * Defines the overview grid columns for customers: the shared code, description, extended
 * description and folder fields, then a responsible column and a template column, then the
 * modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewCustomerGridContextBuilder : OverviewGridContextBuilderBase<OverviewCustomer>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        // Both the responsible and template columns bind by property name given as strings, which
        // the compiler does not check against OverviewCustomer.
        Context.AddFieldLabel(BestmixToken.Field_Responsible, "ResponsibleName");
        Context.AddFieldLabel(BestmixToken.Field_Template, "CustomerTemplateDescriptionOrNoDescription");
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

/*
 * Registers the workflow overview grid's fields on the inherited Context in this sequence: code,
 * description, extended description, folder, type and an active checkbox, followed by the modified
 * and created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewWorkflowGridContextBuilder : OverviewGridContextBuilderBase<OverviewWorkflow>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        // The active flag uses AddFieldCheckBox bound to IsActive through nameof, not the
        // AddDefaultOverviewCheckBox used for flags in some sibling grids.
        Context.AddFieldCheckBox(BestmixToken.Field_Active, nameof(OverviewWorkflow.IsActive));
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

/*
 * Defines the overview grid columns for external constraints. It adds onto the base builder's
 * Context the shared code, description, extended description, folder and type fields, then the
 * modified-by, modified-on, created-by and created-on audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewExternalConstraintGridContextBuilder : OverviewGridContextBuilderBase<OverviewExternalConstraint>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

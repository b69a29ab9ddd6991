/*
 * Sets up the overview grid for lookup tables. AddFields overrides the base builder's hook and
 * registers only the shared default fields on the inherited Context: code, description, extended
 * description, folder, and the modified and created audit fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewLookupTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewLookupTable>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}

/*
 * Sets up the columns of the allergen selection table overview. AddFields adds the standard code,
 * description, extended description, folder, modified and created fields to the inherited Context
 * in call order, with no fields of its own.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewAllergenSelectionTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewAllergenSelectionTable>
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
}

/*
 * Builds the allergen set overview grid from the shared defaults alone. The calls run in sequence,
 * so this is the order in which fields reach the Context. Extended description, created-by and
 * created-on are added hidden by their extension methods.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewAllergenSetGridContextBuilder : OverviewGridContextBuilderBase<OverviewAllergenSet>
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

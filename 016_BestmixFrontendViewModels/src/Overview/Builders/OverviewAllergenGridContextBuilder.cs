/*
 * Defines the columns of the allergen overview grid by adding the shared default fields to the
 * inherited Context in call order, plus one unit column of its own.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewAllergenGridContextBuilder : OverviewGridContextBuilderBase<OverviewAllergen>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            // The unit column is bound to UnitDescription and named UnitDescriptionText. It sits
            // between modified-on and created-by, and it stays visible.
            Context.AddFieldLabel(BestmixToken.Field_Unit, "UnitDescription").WithName("UnitDescriptionText");
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

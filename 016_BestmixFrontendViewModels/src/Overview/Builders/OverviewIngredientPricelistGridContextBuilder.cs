/*
 * Declares the ingredient price list grid fields on Context in a fixed sequence. No settings are
 * looked up, so every field here is always added.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewIngredientPricelistGridContextBuilder : OverviewGridContextBuilderBase<OverviewIngredientPricelist>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultCustomerField();
            // The Currency field is bound to the unit description property of each price list
            // entry rather than to a separate currency property.
            Context.AddFieldLabel(BestmixToken.Field_Currency, nameof(OverviewIngredientPricelist.UnitDescriptionOrNoDescription));
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}

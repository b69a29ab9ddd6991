/*
 * Declares the columns of the recipe price list overview grid: the shared default code,
 * description, folder and audit columns plus a single currency column.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipePricelistGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipePricelist>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         // This column binds with a lambda rather than a name string, so the compiler checks
         // UnitDescriptionOrNoDescription against OverviewRecipePricelist.
         Context.AddFieldLabel(BestmixToken.Field_Currency, x => x.UnitDescriptionOrNoDescription);
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

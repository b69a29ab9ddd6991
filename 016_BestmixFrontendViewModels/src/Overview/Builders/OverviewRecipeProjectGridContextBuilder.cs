/*
 * Declares the fixed columns of the recipe project overview grid. It combines the shared default
 * columns with customer, report customer and template columns, and reads no settings.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipeProjectGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipeProject>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddDefaultCustomerField();
         Context.AddDefaultReportCustomerField();
         // The template column binds by a property name string, so renaming that property on
         // OverviewRecipeProject means changing this string too.
         Context.AddFieldLabel(BestmixToken.Field_Template, "RecipeProjectTemplateDescriptionOrNoDescription");
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

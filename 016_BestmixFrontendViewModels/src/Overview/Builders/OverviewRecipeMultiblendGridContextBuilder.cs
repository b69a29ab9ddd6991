/*
 * Declares the fixed column set of the multiblend recipe overview grid. It uses shared default
 * code, description, folder, customer and audit columns, plus a template label and a project type
 * label. No settings are read, so every instance gets the same columns.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipeMultiblendGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipeMultiblend>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddDefaultCustomerField();
         Context.AddDefaultReportCustomerField();
         // Both labels bind by property name strings, which the compiler does not check against
         // OverviewRecipeMultiblend.
         Context.AddFieldLabel(BestmixToken.Field_Template, "RecipeProjectTemplateDescriptionOrNoDescription");
         Context.AddFieldLabel(NorrorelToken.Field_Type, "ProjectType");
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

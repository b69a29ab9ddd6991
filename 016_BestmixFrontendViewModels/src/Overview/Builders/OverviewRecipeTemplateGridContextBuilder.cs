/*
 * Declares the columns of the recipe template overview grid. It adds a model animal group label
 * and a user settings table label, not visible at first, to the shared default and audit columns.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipeTemplateGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipeTemplate>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddDefaultTypeField();
         // WithName gives this column a name that differs from its bound property
         // ModelAnimalGroup.
         Context.AddFieldLabel(BestmixToken.Field_ModelAnimalGroup, "ModelAnimalGroup").WithName("ModelAnimalGroupTranslateTokenTokenTranslatedValue");
         // Added but not visible initially.
         Context.AddFieldLabel(NorrorelToken.Field_UserSettingsTable, "UserSettingsTableDescriptionOrNoDescription").WithIsVisible(false);
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

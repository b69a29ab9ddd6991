/*
 * Declares the columns of the recipe project template overview grid: the shared default columns, a
 * project type label and the audit columns. No settings are involved.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewRecipeProjectTemplateGridContextBuilder : OverviewGridContextBuilderBase<OverviewRecipeProjectTemplate>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         // ProjectType is bound by a name string and is not checked by the compiler.
         Context.AddFieldLabel(NorrorelToken.Field_Type, "ProjectType");
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

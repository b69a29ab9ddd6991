/*
 * Declares the columns of the selection overview grid: shared default columns including type, a
 * checkbox column bound to IsPublic, and the audit columns.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewSelectionGridContextBuilder : OverviewGridContextBuilderBase<OverviewSelection>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddDefaultTypeField();
         // The checkbox reads IsPublic by a name string, through the same helper the recipe
         // builder uses for its ActiveVersion column.
         Context.AddDefaultOverviewCheckBox(NorrorelToken.Field_Public, "IsPublic", true);
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

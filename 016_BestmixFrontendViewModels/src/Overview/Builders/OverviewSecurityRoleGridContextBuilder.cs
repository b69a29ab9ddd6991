/*
 * Declares the columns of the security role overview grid from shared default columns only: code,
 * descriptions, folder and the modified and created audit columns. No settings are read.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewSecurityRoleGridContextBuilder : OverviewGridContextBuilderBase<OverviewSecurityRole>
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

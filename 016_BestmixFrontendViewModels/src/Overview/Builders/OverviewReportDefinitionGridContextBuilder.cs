/*
 * Declares the columns of the report definition overview grid from shared default columns only:
 * code, descriptions, folder, type and the modified and created audit columns.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewReportDefinitionGridContextBuilder : OverviewGridContextBuilderBase<OverviewReportDefinition>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         // Type is the only column here beyond the common code, description, folder and audit set.
         Context.AddDefaultTypeField();
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();

      }
   }
}

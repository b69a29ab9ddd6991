/*
 * Declares the columns of the sample overview grid. After the shared default columns come labels
 * for template ingredient, advisor, lab, lab reference, sample status and memo, plus a sampling
 * date column, followed by the audit columns.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
   public class OverviewSampleGridContextBuilder : OverviewGridContextBuilderBase<OverviewSample>
   {
      public override void AddFields()
      {
         Context.AddDefaultCodeField();
         Context.AddDefaultDescriptionField();
         Context.AddDefaultExtendedDescriptionField();
         Context.AddDefaultFolderField();
         Context.AddFieldLabel(BestmixToken.Field_TemplateIngredient, "IngredientDescriptionOrNoDescription");
         Context.AddDefaultCustomerField();
         Context.AddFieldLabel(BestmixToken.Field_Advisor, "AdvisorName");
         Context.AddFieldLabel(BestmixToken.Field_Lab, "LabDescription");
         Context.AddFieldLabel(BestmixToken.Field_LabReference, "LabReference");
         // showFullDateTime is false here, unlike the other date columns, so this column is set up
         // without the full date and time.
         Context.AddFieldDate(BestmixToken.Field_SamplingDate, "SamplingDate", showFullDateTime: false);
         // The status column binds to Status but carries the name
         // StatusTranslateTokenTokenTranslatedValue through WithName.
         Context.AddFieldLabel(BestmixToken.Field_SampleStatus, "Status").WithName("StatusTranslateTokenTokenTranslatedValue");
         Context.AddFieldLabel(BestmixToken.Field_Memo, "MemoFirstLine");
         Context.AddDefaultModifiedByField();
         Context.AddDefaultModifiedOnField();
         Context.AddDefaultCreatedByField();
         Context.AddDefaultCreatedOnField();
      }
   }
}

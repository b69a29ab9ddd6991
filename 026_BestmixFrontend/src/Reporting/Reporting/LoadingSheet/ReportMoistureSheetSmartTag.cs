using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.TranslateTokens;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet
{
   /// <summary>
   /// De class voor de smart tag van het rapport.
   /// </summary>
   public class ReportMoistureSheetSmartTag : ReportSheetSmartTagBase
   {
      /// <summary>
      /// De breedte van de kolom materiaalcode
      /// </summary>
      public int? ColumnMaterialCodeWidth
      {
         // The value is read back through "as int?", so a stored value that is missing or of
         // another type comes back as null rather than throwing.
         get => GetPropertyValue(nameof(ColumnMaterialCodeWidth)) as int?;
         set => SetPropertyValue(nameof(ColumnMaterialCodeWidth), value);
      }

      /// <summary>
      /// De breedte van de kolom materiaalomschrijving
      /// </summary>
      public int? ColumnMaterialDescriptionWidth
      {
         get => GetPropertyValue(nameof(ColumnMaterialDescriptionWidth)) as int?;
         set => SetPropertyValue(nameof(ColumnMaterialDescriptionWidth), value);
      }

      /// <summary>
      /// De breedte van de kolom materiaalgewicht as fed
      /// </summary>
      public int? ColumnMaterialWeightWidthAsFed
      {
         get => GetPropertyValue(nameof(ColumnMaterialWeightWidthAsFed)) as int?;
         set => SetPropertyValue(nameof(ColumnMaterialWeightWidthAsFed), value);
      }

      /// <summary>
      /// De breedte van de kolom materiaalgewicht DM
      /// </summary>
      public int? ColumnMaterialWeightWidthDM
      {
         get => GetPropertyValue(nameof(ColumnMaterialWeightWidthDM)) as int?;
         set => SetPropertyValue(nameof(ColumnMaterialWeightWidthDM), value);
      }

      /// <summary>
      /// De class voor de smart tag van het rapport.
      /// </summary>
      /// <param name="reportModel"></param>
      /// <param name="builderServices"></param>
      /// <param name="appServices"></param>
      public ReportMoistureSheetSmartTag(XtraReportDiagramItem reportModel,
         IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
      {
         // The form context is typed on this class so the field selectors below can bind directly
         // to its properties.
         var instance = new NorrorelFormContext<ReportMoistureSheetSmartTag>();
         // Base controls are added first, so they appear above the four width fields on the form.
         InitializeBaseControls(instance);

         // Each width field binds to a property that is stored by name, so renaming a property
         // changes the key it reads and writes.
         instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialCodeWidth, x => x.ColumnMaterialCodeWidth, DisplayWidth.W5);
         instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialDescriptionWidth, x => x.ColumnMaterialDescriptionWidth, DisplayWidth.W5);
         instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialWeightWidthAsFed, x => x.ColumnMaterialWeightWidthAsFed, DisplayWidth.W5);
         instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialWeightWidthOnDM, x => x.ColumnMaterialWeightWidthDM, DisplayWidth.W5);

         // The entity is set only after all fields are added, then the finished context is
         // published through FormContext.
         instance.Entity = this;
         FormContext = instance;
      }
   }
}

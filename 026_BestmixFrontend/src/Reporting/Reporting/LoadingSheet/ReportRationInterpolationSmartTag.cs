/*
 * Builds the designer smart tag form for a ration interpolation report section: two column widths,
 * a numeric parameter, a step value and a caption text. The constructor first lets the base class
 * add its shared fields with material weights turned off. It then adds its own fields, binds the
 * form to this object and publishes it as FormContext. The parameter and caption lookups are
 * filled from lists fetched synchronously through the application's API client and cached in
 * private fields. Each property reads and writes through the base class's named value store.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.LoadingSheet;

/// <summary>
/// De class voor de smart tag van het rapport.
/// </summary>
public class ReportRationInterpolationSmartTag : ReportSheetSmartTagBase
{
   #region Members

   public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
   /// <summary>
   /// Cache for GetReferenceObjects; null until the first call.
   /// </summary>
   private IList<ListParameter> _refObjects;
   private IList<ListLibrary> _texts;

   #endregion

   #region Constructor

   /// <summary>
   /// De class voor de smart tag van het rapport.
   /// </summary>
   /// <param name="reportModel"></param>
   /// <param name="builderServices"></param>
   /// <param name="appServices"></param>
   public ReportRationInterpolationSmartTag(XtraReportDiagramItem reportModel,
      IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
   {
      var instance = new NorrorelFormContext<ReportRationInterpolationSmartTag>();
      // Set before InitializeBaseControls runs, so the value is already in place while the shared
      // base fields are added.
      ShowMaterialWeights = false;
      InitializeBaseControls(instance);

      instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialCodeWidth, x => x.ColumnMaterialCodeWidth, DisplayWidth.W5);
      instance.AddFieldNumericInt(BestmixToken.Report_ColumnMaterialDescriptionWidth, x => x.ColumnMaterialDescriptionWidth, DisplayWidth.W5);
      // Only parameters whose sub type name matches the numeric parameter type are offered. Using
      // Id as the value member makes a selection yield the parameter's Id.
      var parameterGridContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetReferenceObjects()
         .Where(x => x.DomainSubTypeName == BestmixParameterType.NumericParameter.Name)).WithLookupValueMember(x => x.Id);
      instance.AddFieldLookupedit(BestmixDomainType.Parameter.DisplayToken, x => x.ParameterId, parameterGridContext, DisplayWidth.W10,
                                  refId =>
                                  {
                                     // Writes the chosen id into ParameterId and returns an
                                     // already completed task carrying that same value.
                                     return Task.FromResult(ParameterId = refId);
                                  });

      instance.AddFieldNumericInt(BestmixToken.Report_StepValue, x => x.Step, DisplayWidth.W5);
      // Every library text is offered, with no filter, and each selection yields its Id.
      var captionGridContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetTexts()).WithLookupValueMember(x => x.Id);
      instance.AddFieldLookupedit(BestmixToken.Report_ParameterCaption, x => x.CaptionId, captionGridContext, DisplayWidth.W10,
                                  captionId =>
                                  {
                                     return Task.FromResult(CaptionId = captionId);
                                  });

      instance.Entity = this;
      FormContext = instance;
   }

   /// <summary>
   /// The list is loaded on the first call and reused afterwards. RunSync blocks the constructor
   /// until the API answers. If the API returns null, the field stays null and the next call
   /// fetches again.
   /// </summary>
   public IList<ListParameter> GetReferenceObjects() =>
      _refObjects ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListParameter>());

   public IList<ListLibrary> GetTexts() =>
      _texts ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListLibrary>());

   /// <summary>
   /// De breedte van de kolom materiaalcode
   /// </summary>
   public int? ColumnMaterialCodeWidth
   {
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
   /// Het id van de parameter
   /// </summary>
   public int? ParameterId
   {
      get => GetPropertyValue(nameof(ParameterId)) as int?;
      set => SetPropertyValue(nameof(ParameterId), value);
   }

   /// <summary>
   /// De stapwaarde
   /// </summary>
   public int? Step
   {
      // The value is stored under the key "StepValue", not under the property name, so anything
      // that reads the stored value must use that key.
      get => GetPropertyValue("StepValue") as int?;
      set => SetPropertyValue("StepValue", value);
   }

   /// <summary>
   /// Het id van het bijschrift
   /// </summary>
   public int? CaptionId
   {
      get => GetPropertyValue(nameof(CaptionId)) as int?;
      set => SetPropertyValue(nameof(CaptionId), value);
   }

   #endregion
}

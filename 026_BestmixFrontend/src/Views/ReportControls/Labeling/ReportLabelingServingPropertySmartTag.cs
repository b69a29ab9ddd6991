/*
 * Builds the designer smart tag for a report control bound to "[Product].[Servings]", where the
 * user picks which single serving or nutrient value the control shows. The constructor sets the
 * binding, initializes the form context, adds the property checkboxes and a nutrient lookup, and
 * only then attaches itself as the context's entity. The nutrient list for the lookup is fetched
 * from the API once, on first use, and cached.
 */
namespace Bestmix.Frontend.Views.ReportControls.Labeling;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

public class ReportLabelingServingPropertySmartTag : NorrorelReportPropertySmartTagBase<LabelServingValue, ListNutrient>
{
  /// <summary>
  /// Cached nutrient list, null until GetReferenceObjects first runs.
  /// </summary>
  private IList<ListNutrient>? _refObjects;

  public static INorrorelApiClient ApiClient
    => NorrorelApplication.CurrentApplication.ApiClient;

  /// <summary>
  /// The first call blocks on the async API fetch through RunSync and stores the result, so later
  /// calls reuse the same list without another request.
  /// </summary>
  public override IList<ListNutrient> GetReferenceObjects()
    => _refObjects ?? (_refObjects = AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListNutrient>()));

  public ReportLabelingServingPropertySmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices)
    : base(reportModel)
  {
    NorrorelFormContext<ReportLabelingServingPropertySmartTag> ctx = new();

    // Set before InitializeContext and AddLabelProperties run, so both see the servings binding.
    ReportBindingExpression = "[Product].[Servings]";

    InitializeContext(ctx);

    AddLabelProperties(ctx, builderServices);

    // Wire up form context, this initializes the observability and creates a dependancy tree between entity and the formcontext
    ctx.Entity = this;
    // Done last, after every field has been added in AddLabelProperties.
    FormContext = ctx;
  }

  private void AddLabelProperties(NorrorelFormContext<ReportLabelingServingPropertySmartTag> ctx,
                                  IBuilderServices builderServices)
  {
    // Two separate lists keep the form order: serving fields come first, then the nutrient lookup,
    // then the nutrient fields.
    List<MetaModelFieldInfo> labelGeneralProperties = [];
    List<MetaModelFieldInfo> labelNutrientProperties = [];

    var domainProps = NorrorelMetaModel.GetClassInfo(typeof(LabelServingValue));

    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.ServingCode)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.PortionCode)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.PortionDescription)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.PortionWeightFormatted)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.PortionUnit)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.WeightDilutorFormatted)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.UnitDilutor)));
    labelGeneralProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.ServingWeightFormatted)));

    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.NutrientCode)));
    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.NutrientDescription)));
    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.NutrientExtendedDescription)));
    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.ValueFormatted)));
    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.UnitDescription)));
    labelNutrientProperties.Add(domainProps.GetFieldInfo(nameof(LabelServingValue.RiPercentageFormatted)));

    // With no property chosen yet, the first general field (ServingCode) becomes the default
    // selection, so exactly one checkbox starts checked.
    if (string.IsNullOrEmpty(ReportPropertyName))
      ReportPropertyName = labelGeneralProperties.FirstOrDefault()?.ReportPropertyName;

    ctx.AddFieldTitle(NorrorelTranslateToken.Report_ChooseProperty);

    ctx.AddFieldLabel(BestmixToken.Field_Serving)
       .WithIndentation(25)
       .WithShowLabelAsBold();

    foreach (var prop in labelGeneralProperties)
    {
      // Each wrapper is keyed by report property name, so the checkbox getter below reads the same
      // entry that ShowProperty updates. Only the entry whose name equals ReportPropertyName
      // starts true; for example, with the ServingCode default, every other box starts false.
      ShowReportProperties[prop.ReportPropertyName] = new BoolWrapper(ReportPropertyName == prop.ReportPropertyName);

      // The getter reads the wrapper's flag, and the setter hands the new value to ShowProperty
      // for that property name.
      ctx.AddFieldCheckBox(prop.ReportPropertyName.AsToken(),
                            x => x.ShowReportProperties[prop.ReportPropertyName].Flag,
                            b => ShowProperty(prop.ReportPropertyName, b))
         .WithIndentation(25);
    }

    ctx.AddFieldLabel(BestmixToken.Field_Nutrient)
       .WithIndentation(25)
       .WithShowLabelAsBold();

    // The lookup's value member is Id, so choosing a nutrient stores its Id as ReferenceObjectId.
    // GetReferenceObjects triggers the cached API fetch here if it has not already run.
    var layoutGridContext = builderServices
                           .GridContextBuilder
                           .CreateLookupEditContext(GetReferenceObjects())
                           .WithLookupValueMember(x => x.Id);

    var layoutDomain = NorrorelDomainType.GetByType<ListNutrient>();

    // The setter assigns ReferenceObjectId and returns an already completed task holding the new
    // value.
    ctx.AddFieldLookupedit(layoutDomain.TranslateToken,
                             x => x.ReferenceObjectId,
                             layoutGridContext,
                             displayWidth: DisplayWidth._300,
                             newVal => Task.FromResult(ReferenceObjectId = newVal))
       .WithIndentation(25);

    // Same pattern as the serving loop, so nutrient fields share the single-selection state kept
    // in ShowReportProperties.
    foreach (var prop in labelNutrientProperties)
    {
      ShowReportProperties[prop.ReportPropertyName] = new BoolWrapper(ReportPropertyName == prop.ReportPropertyName);

      ctx.AddFieldCheckBox(prop.ReportPropertyName.AsToken(),
                            x => x.ShowReportProperties[prop.ReportPropertyName].Flag,
                            b => ShowProperty(prop.ReportPropertyName, b))
         .WithIndentation(25);
    }
  }
}

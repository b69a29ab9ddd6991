/*
 * Supplies the report-designer item for nutrient analysis values and its smart tag, a settings
 * form for picking a nutrient and the LabelAnalysisValue field the control shows. The diagram item
 * only creates the smart tag. The smart tag's constructor fetches the nutrient list once, sets the
 * binding expression, adds a nutrient lookup, adds one checkbox per label field, and then attaches
 * the finished form context. Checkbox state lives in ShowReportProperties, keyed by report
 * property name.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Norrorel.Framework.Helpers.AsyncHelpers;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

/// <summary>
/// Pairs ReportLabelingNutrientControl with LabelAnalysisValue rows, and builds a new smart tag for
/// each report model passed in.
/// </summary>
public class ReportLabelingNutrientPropertyDiagramItem : NorrorelReportPropertyDiagramItemBase<ReportLabelingNutrientControl, Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue>
{
    public ReportLabelingNutrientPropertyDiagramItem(IBuilderServices builderServices, IApplicationServices appServices) : base(builderServices, appServices) { }

    protected override DevExpress.Xpf.Reports.UserDesigner.SmartTags.SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) =>
        new ReportLabelingNutrientPropertySmartTag(reportModel, _builderServices, _appServices);
}

public class ReportLabelingNutrientPropertySmartTag : NorrorelReportPropertySmartTagBase<Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue, ListNutrient>
{
    /// <summary>
    /// Read from the current application on every access rather than held in a field.
    /// </summary>
    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    private IList<ListNutrient> _refObjects;

    /// <summary>
    /// The first call blocks on the async API fetch through RunSync and caches the result; later
    /// calls return the same list, but a null result makes the next call fetch again.
    /// </summary>
    public override IList<ListNutrient> GetReferenceObjects() => _refObjects ??= RunSync(async () => await ApiClient.GetListObjects<ListNutrient>());

    public ReportLabelingNutrientPropertySmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices)
        : base(reportModel)
    {
        var ctx = new NorrorelFormContext<ReportLabelingNutrientPropertySmartTag>();

        // Assigned before InitializeContext(ctx) so the expression is already set when that call
        // runs.
        ReportBindingExpression = "[Product].[Analysis]";
        InitializeContext(ctx);

        // Calling GetReferenceObjects here triggers the fetch during construction; the lookup
        // stores a nutrient's Id rather than the object.
        var lookupOptions = builderServices.GridContextBuilder.CreateLookupEditContext(GetReferenceObjects()).WithLookupValueMember(x => x.Id);
        var domainType = NorrorelDomainType.GetByType<ListNutrient>();
        ctx.AddFieldTitle(domainType.TranslateTokenPlural);
        // The change callback writes the picked Id to ReferenceObjectId and returns an already
        // completed task.
        ctx.AddFieldLookupedit(domainType.TranslateToken,  x => x.ReferenceObjectId, lookupOptions, DisplayWidth.Regular, refId => Task.FromResult(ReferenceObjectId = refId));

        AddLabelProperties(ctx);

        // Entity and FormContext are set only after every field has been added, so the context
        // handed out is complete.
        ctx.Entity = this;
        FormContext = ctx;
    }

    /// <summary>
    /// Collects eleven LabelAnalysisValue fields in a fixed order and defaults the selection to the
    /// first of them. It then adds a title and one checkbox per field, each ticked according to the
    /// current selection.
    /// </summary>
    public void AddLabelProperties(NorrorelFormContext<ReportLabelingNutrientPropertySmartTag> ctx)
    {
        var properties = new List<MetaModelFieldInfo>();
        var classinfo = NorrorelMetaModel.GetClassInfo(typeof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.NutrientCode)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.NutrientDescription)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.NutrientExtendedDescription)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.ValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.MinimumValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.MaximumValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.TargetValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.MinimumGuaranteedValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.MaximumGuaranteedValueFormatted)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.AnalysisMethodDescription)));
        properties.Add(classinfo.GetFieldInfo(nameof(Bestmix.Domain.Dtos.Labeling.LabelAnalysisValue.UnitOnWeightBaseDescription)));

        // An existing selection is kept; only an empty or null name falls back to NutrientCode's
        // report property name.
        if (string.IsNullOrEmpty(ReportPropertyName))
            ReportPropertyName = properties.FirstOrDefault()?.ReportPropertyName;

        // With the eleven fields listed above this condition always holds.
        if (properties.Count > 1)
        {
            ctx.AddFieldTitle(NorrorelTranslateToken.Report_ChooseProperty);
            foreach (var prop in properties)
            {
                // Overwrites any earlier entry of the same name, and only the field matching
                // ReportPropertyName starts ticked. If the stored name matches none of them, every
                // box starts clear.
                ShowReportProperties[prop.ReportPropertyName] = new BoolWrapper(ReportPropertyName == prop.ReportPropertyName);
                // Each iteration's prop is captured separately, so every checkbox binds to and
                // toggles its own entry through ShowProperty.
                ctx.AddFieldCheckBox(prop.ReportPropertyName.AsToken(), x => x.ShowReportProperties[prop.ReportPropertyName].Flag, b => ShowProperty(prop.ReportPropertyName, b));
            }
        }
    }
}

/*
 * Builds the designer smart tag for a labeling parameter value bound to
 * "[Product].[ParameterValues]". The constructor assembles a form of lookups, numeric fields and
 * property checkboxes, then makes the tag itself the form's entity, so each field reads and writes
 * the properties below. Those properties keep their values through
 * GetPropertyValue/SetPropertyValue rather than in fields. Parameter, unit and language lists are
 * fetched synchronously from the API client on first use and cached per instance.
 * AddLabelProperties picks which LabelParameterValue field the control prints and adds one
 * checkbox per candidate field.
 */
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Frontend.Reporting.Helpers;
using System.Linq;
using NorrorelApplication = Norrorel.Framework.NorrorelEnums.NorrorelApplication;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Helpers;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

public class ReportLabelingParameterPropertySmartTag : NorrorelReportPropertySmartTagBase<LabelParameterValue, ListParameter>
{
    /// <summary>
    /// Per-instance caches filled by the getters below; a null cache means the list is fetched
    /// again on the next call.
    /// </summary>
    private IList<ListParameter> _refObjects;
    private IList<ListUnit> _refUnits;
    private IList<ListDataLanguage> _refLanguages;

    public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Blocks the calling thread until the API returns, so the first call (made from the
    /// constructor) waits for the network.
    /// </summary>
    public override IList<ListParameter> GetReferenceObjects() => 
        _refObjects ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListParameter>());

    public IList<ListUnit> GetUnits() => 
        _refUnits ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListUnit>());

    public IList<ListDataLanguage> GetLanguages() => 
        _refLanguages ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListDataLanguage>());
    
    public ReportLabelingParameterPropertySmartTag(
        XtraReportDiagramItem reportModel, 
        IBuilderServices builderServices, 
        IApplicationServices appServices) : base(reportModel)
    {
        ReportBindingExpression = "[Product].[ParameterValues]";
        var frmCtx = new NorrorelFormContext<ReportLabelingParameterPropertySmartTag>();
        InitializeContext(frmCtx);

        // The plural token titles the section, and the singular token labels the lookup beneath
        // it.
        var domainType = NorrorelDomainType.GetByType<ListParameter>();
        frmCtx.AddFieldTitle(domainType.TranslateTokenPlural);
        
        // Parameters whose data type is Table are left out, so only scalar parameters can be
        // bound.
        var gridCtx = builderServices.GridContextBuilder
            .CreateLookupEditContext<ListParameter>(GetReferenceObjects().Where(x => x.DataTypeName != NorrorelDataType.Table.Name))
            .WithLookupValueMember(x => x.Id);
        // The setter delegate writes the chosen id straight onto this tag and returns a completed
        // task, as the lookup expects an async callback.
        frmCtx.AddFieldLookupedit(domainType.TranslateToken, x => x.ReferenceObjectId, gridCtx, DisplayWidth.Characters300,id => Task.FromResult(ReferenceObjectId = id));

        // Runs after the reference lookup and before the value settings, so the property
        // checkboxes appear in that position in the form.
        AddLabelProperties(frmCtx);

        frmCtx.AddFieldTitle(BestmixToken.Field_ValueSettings);
        
        var gridCtxLanguage = builderServices.GridContextBuilder
            .CreateLookupEditContext<ListDataLanguage>(GetLanguages())
            .WithLookupValueMember(x => x.Id);
        frmCtx.AddFieldLookupedit(NorrorelTranslateToken.Field_Language, x => x.LanguageId, gridCtxLanguage, DisplayWidth.Characters300, id => Task.FromResult(LanguageId = id));

        var gridCtxOverrideUnit = builderServices.GridContextBuilder.CreateLookupEditContext<ListUnit>(GetUnits()).WithLookupValueMember(x => x.Id);
        frmCtx.AddFieldLookupedit(BestmixToken.Field_Unit, x => x.UnitId, gridCtxOverrideUnit, DisplayWidth.Characters300, id => Task.FromResult(UnitId = id));
        
        frmCtx.AddFieldNumericInt(BestmixToken.Field_MinDecimals, x => x.MinDecimals, DisplayWidth.Characters150);
        frmCtx.AddFieldNumericInt(BestmixToken.Field_MaxDecimals, x => x.MaxDecimals, DisplayWidth.Characters150);
        
        // Four decimals let factors such as 0.0025 be entered without being cut short.
        frmCtx.AddFieldNumeric(BestmixToken.Field_RoundingFactor, x => x.RoundingFactor, DisplayWidth.Characters150)
            .WithNumberOfDecimals(4);
        
        // The rounding-method lookup is built by hand from the BestmixRoundingMethod values rather
        // than from an API list.
        var roundingMethodCtx = new NorrorelGridContext<BestmixRoundingMethod>();
        roundingMethodCtx.AddFieldLabel(NorrorelTranslateToken.Value, nameof(BestmixRoundingMethod.DisplayValue)).WidthInStars = 1;
        roundingMethodCtx.Items = BestmixRoundingMethod.GetAll();
        roundingMethodCtx.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.Compact;
        roundingMethodCtx.LookupDisplayMember = nameof(BestmixRoundingMethod.DisplayValue);
        // The stored value is the method's Name, not its display text, which is why RoundingMethod
        // is a string.
        roundingMethodCtx.LookupValueMember = nameof(BestmixRoundingMethod.Name);
        roundingMethodCtx.ApplyDefaultsForLookUp(true);
        // Binding is set to not be one-way, so a choice in the lookup is written back to
        // RoundingMethod.
        frmCtx.AddFieldLookupedit(BestmixToken.Field_RoundingMethod, x => x.RoundingMethod, roundingMethodCtx, DisplayWidth.Characters150)
              .WithIsOneWayBinding(false);
        
        // Binding the form to this tag must come after all fields are added and before FormContext
        // is published.
        frmCtx.Entity = this;
        FormContext = frmCtx;
    }

    public int? LanguageId
    {
        get => GetPropertyValue(nameof(LanguageId)) as int?;
        set => SetPropertyValue(nameof(LanguageId), value);
    }

    /// <summary>
    /// The value is stored under the key "OverrideUnitId", not "UnitId"; anything reading the
    /// stored properties must use that key.
    /// </summary>
    public int? UnitId
    {
        get => GetPropertyValue("OverrideUnitId") as int?;
        set => SetPropertyValue("OverrideUnitId", value);
    }

    public int? MinDecimals
    {
        get => GetPropertyValue(nameof(MinDecimals)) as int?;
        set => SetPropertyValue(nameof(MinDecimals), value);
    }

    public int? MaxDecimals
    {
        get => GetPropertyValue(nameof(MaxDecimals)) as int?;
        set => SetPropertyValue(nameof(MaxDecimals), value);
    }

    public double? RoundingFactor
    {
        get => GetPropertyValue(nameof(RoundingFactor)) as double?;
        set => SetPropertyValue(nameof(RoundingFactor), value);
    }

    public string RoundingMethod
    {
        get => GetPropertyValue(nameof(RoundingMethod)) as string;
        set => SetPropertyValue(nameof(RoundingMethod), value);
    }

    /// <summary>
    /// The candidate fields are looked up by name in the LabelParameterValue meta model, and their
    /// order decides the default.
    /// </summary>
    public void AddLabelProperties(NorrorelFormContext<ReportLabelingParameterPropertySmartTag> ctx)
    {
        var properties = new List<MetaModelFieldInfo>();
        
        var classInfo = NorrorelMetaModel.GetClassInfo(typeof(LabelParameterValue));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.ParameterCode)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.ParameterDescription)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.ParameterExtendedDescription)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.UnitDescription)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.ValueFormatted)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.MinimumValueFormatted)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.MaximumValueFormatted)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.TargetValueFormatted)));
        properties.Add(classInfo.GetFieldInfo(nameof(LabelParameterValue.AnalysisMethodDescription)));

        // With no property chosen yet, the first candidate (ParameterCode's report name) becomes
        // the default, so a new control prints the code.
        if (string.IsNullOrEmpty(ReportPropertyName)) 
            ReportPropertyName = properties.FirstOrDefault()?.ReportPropertyName;
       
        // With a single candidate there is nothing to choose between, so no title or checkboxes
        // are added.
        if (properties.Count <= 1) return;
        
        ctx.AddFieldTitle(NorrorelTranslateToken.Report_ChooseProperty);
        foreach (var prop in properties)
        {
            // Each checkbox starts ticked only for the property currently selected; the rest start
            // unticked.
            ShowReportProperties[prop.ReportPropertyName] = new BoolWrapper(ReportPropertyName == prop.ReportPropertyName);
            // Toggling a box calls ShowProperty with that property's report name, which is how the
            // printed field is switched.
            ctx.AddFieldCheckBox(prop.ReportPropertyName.AsToken(), x => x.ShowReportProperties[prop.ReportPropertyName].Flag, b => ShowProperty(prop.ReportPropertyName, b));
        }
    }
}

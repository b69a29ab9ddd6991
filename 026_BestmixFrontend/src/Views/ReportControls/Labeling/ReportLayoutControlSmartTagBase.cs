/*
 * Backs the smart tag panel of a label layout control in the report designer. The constructor
 * builds a form whose fields depend on the layout component type, then binds that form to this
 * object. Each field writes its choice back through properties read and written with the base
 * GetPropertyValue/SetPropertyValue, so the smart tag keeps no copies of its own. Lookup data
 * comes from the API client, fetched synchronously on first use and cached per instance. Selected
 * parameters are held twice, as an id collection and as a comma-separated string, and
 * ParametersSelected keeps the two in step.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
namespace Bestmix.Frontend.Views.ReportControls.Labeling;
public class ReportLayoutControlSmartTagBase : SmartTagViewModelBase
{
    /// <summary>
    /// Per-instance caches for the lookup lists, filled on the first call to the matching Get
    /// method and never refreshed afterwards.
    /// </summary>
    private IList<ListLayoutComponent>? _refLayoutComponents;
    private IList<ListNutrientSet>? _refNutrientSets;
    private IList<ListAllergenSet>? _refAllergenSets;
    private IList<ListClaimSet>? _refClaimSets;
    private IList<ListDataLanguage>? _refDatalanguages;
    private IList<ListParameter>? _refParameters;

    /// <summary>
    /// Builds the form once. Which set lookups are added depends on the type argument, compared by
    /// Name against each layout component type.
    /// </summary>
    public ReportLayoutControlSmartTagBase(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices, BestmixLayoutComponentType type) : base(reportModel)
    {
        // Parses the stored parameter ids. For example, "3, 7" splits into "3" and " 7", and
        // int.Parse accepts the surrounding spaces, giving 3 and 7. An empty or blank string gives
        // no ids, and a non-numeric entry makes int.Parse throw when the ids are enumerated.
        IEnumerable<int>? firstIds = (string.IsNullOrWhiteSpace(ParameterIds)
            ? Array.Empty<int>()
            : ParameterIds?.Split(",")?.Select(int.Parse))!;
        // Seeds the id collection from the stored string; ParametersSelected later compares new
        // selections against it.
        ParameterBlobCollection = new EntityIdBlobCollection(BestmixDomainType.Parameter.Name, firstIds);

        var layoutAttributesFormContext = new NorrorelFormContext<ReportLayoutControlSmartTagBase>();

        layoutAttributesFormContext.LabelWidth = 275;
        layoutAttributesFormContext.MaxHeight = 300;
        
        // Always added: a lookup keyed by Id, whose fixed filter keeps only components whose
        // subtype name equals the given type's name, so each smart tag lists only its own kind.
        var layoutComponentContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetLayoutComponents())
            .WithLookupValueMember(x => x.Id);
        layoutComponentContext.FixedFilter = new NorrorelFilter<ListLayoutComponent>(x => x.DomainSubTypeName, type.Name);

        // The callback's assignment stores the picked id through the property and hands back a
        // completed task. Every lookup below uses the same pattern.
        layoutAttributesFormContext.AddFieldLookupedit(
            token: BestmixDomainType.LayoutComponent.TranslateToken,
            valueBinding: x => x.LayoutComponentId,
            context: layoutComponentContext,
            displayWidth: DisplayWidth.Unit300,
            onFieldUserEdited: refId => Task.FromResult(LayoutComponentId = refId));

        // Analysis and Serving components both get a nutrient set lookup.
        if (type.Name == BestmixLayoutComponentType.LayoutComponentAnalysis.Name ||
            type.Name == BestmixLayoutComponentType.LayoutComponentServing.Name)
        {
            var nutrientSetContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetNutrientSets())
                .WithLookupValueMember(x => x.Id);
            // Turned off so the lookup also lists entities blocked by security, unlike the layout
            // component lookup, which keeps the context default.
            nutrientSetContext.HideEntitiesBlockedBySecurity = false;

            layoutAttributesFormContext.AddFieldLookupedit(
                token: BestmixToken.Field_NutrientSet,
                valueBinding: x => x.NutrientSetId,
                context: nutrientSetContext,
                displayWidth: DisplayWidth.Unit300,
                onFieldUserEdited: refId => Task.FromResult(NutrientSetId = refId));
        }

        // Serving also gets a second nutrient set for RI, bound to its own property.
        // GetNutrientSets returns the cached list here, so no second API call is made.
        if (type.Name == BestmixLayoutComponentType.LayoutComponentServing.Name)
        {
            var nutrientSetContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetNutrientSets())
                .WithLookupValueMember(x => x.Id);
            nutrientSetContext.HideEntitiesBlockedBySecurity = false;

            layoutAttributesFormContext.AddFieldLookupedit(
                token: BestmixToken.Field_NutrientSetForRi,
                valueBinding: x => x.NutrientSetForRiId,
                context: nutrientSetContext,
                displayWidth: DisplayWidth.Unit300,
                onFieldUserEdited: refId => Task.FromResult(NutrientSetForRiId = refId));
        }

        if (type.Name == BestmixLayoutComponentType.LayoutComponentAllergens.Name)
        {
            var allergenSetContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetAllergenSets())
                .WithLookupValueMember(x => x.Id);
            allergenSetContext.HideEntitiesBlockedBySecurity = false;

            layoutAttributesFormContext.AddFieldLookupedit(
                token: BestmixToken.Field_AllergenSet,
                valueBinding: x => x.AllergenSetId,
                context: allergenSetContext,
                displayWidth: DisplayWidth.Unit300,
                onFieldUserEdited: refId => Task.FromResult(AllergenSetId = refId));
        }

        if (type.Name == BestmixLayoutComponentType.LayoutComponentClaim.Name)
        {
            var claimSetContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetClaimSets())
                .WithLookupValueMember(x => x.Id);
            claimSetContext.HideEntitiesBlockedBySecurity = false;

            layoutAttributesFormContext.AddFieldLookupedit(
                token: BestmixToken.Field_ClaimSet,
                valueBinding: x => x.ClaimSetId,
                context: claimSetContext,
                displayWidth: DisplayWidth.Unit300,
                onFieldUserEdited: refId => Task.FromResult(ClaimSetId = refId));
        }

        if (type.Name == BestmixLayoutComponentType.LayoutComponentComposition.Name)
        {
            // Only text field list and multi-language text field list parameters qualify,
            // excluding report parameters and those without read permission, sorted by display
            // text. For other types FilteredParameters stays null.
            FilteredParameters = GetParameters()
                .Where(x => (x.DomainSubTypeName == BestmixParameterType.TextFieldListParameter.Name
                             || x.DomainSubTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name)
                            && !x.IsReportParameter && x.HasReadPermission)
                .OrderBy(x => x.DescriptionOrNoDescription)
                .ToList();
            // The items source is read through a lambda, and each edit goes to ParametersSelected,
            // which updates the stored ids.
            layoutAttributesFormContext.AddFieldTokenCheckedComboBox(
                    token: BestmixToken.Field_Parameters,
                    valueBinding: x => x.Parameters,
                    displayWidth: DisplayWidth.Unit600,
                    itemsSource: () => FilteredParameters,
                    onFieldUserEditing: ParametersSelected)
                .WithDisplayMember(nameof(ListParameter.DescriptionOrNoDescription));
        }

        // Always added. Choosing an option runs OnLabelLanguageOptionChanged, which may clear the
        // fixed language.
        layoutAttributesFormContext.AddFieldEnumLookup(
            label: BestmixToken.Field_LabelLanguage,
            enumNameProperty: x => x.LabelLanguageOptionName,
            enumList: BestmixLabelLanguageOption.GetAll(),
            selectedItemChanged: OnLabelLanguageOptionChanged,
            displayWidth: DisplayWidth.Unit300);

        var languageContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetDataLanguages())
            .WithLookupValueMember(x => x.Id);
        
        // Indented under the option and shown only while the option is FixedLanguage. It has no
        // clear button; the value is cleared instead by OnLabelLanguageOptionChanged when another
        // option is chosen.
        layoutAttributesFormContext.AddFieldLookupedit(
                token: BestmixToken.Field_FixedLanguage,
                valueBinding: x => x.LanguageId,
                context: languageContext,
                displayWidth: DisplayWidth.Unit300,
                onFieldUserEdited: refId => Task.FromResult(LanguageId = refId))
            .WithIndentation()
            .WithDynamicIsVisible(() => IsLanguageOptionVisible)
            .WithHideClear();
        
        // Binds the finished form to this instance, whose properties the value expressions above
        // read and write, then exposes it through FormContext.
        layoutAttributesFormContext.Entity = this;
        FormContext = layoutAttributesFormContext;
    }
    
    /// <summary>
    /// Receives the checked items, and null leaves everything as it is. Example: checked ids 7, 3,
    /// 7 form the set {3, 7}. If the stored ids are also {3, 7}, nothing changes. Otherwise
    /// EntityIds becomes [7, 3] and ParameterIds becomes "7, 3", which the constructor parses back
    /// next time.
    /// </summary>
    private Task ParametersSelected(IEnumerable? list)
    {
        if (list == null) return Task.CompletedTask;

        // A deferred query that is re-run on each later enumeration; null items are dropped before
        // Id is read.
        var newIds = list?
            .Cast<ListParameter>()
            .Where(x => x is not null)
            .Select(x => x.Id);

        var newIdSet = newIds!.ToHashSet();
        // Compared as sets, so a change in order or duplicates alone never counts as a change.
        var existingSet = ParameterBlobCollection.EntityIds.ToHashSet();

        // Exit early if no changes
        if (newIdSet.SetEquals(existingSet))
            return Task.CompletedTask;

        if (newIds.IsNullOrEmpty())
            newIds = [];

        // Apply changes
        ParameterBlobCollection.EntityIds = new NorrorelObservableCollection<int>(newIds.Distinct());
        ParameterIds = string.Join(", ", newIds.Distinct());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolved from the current application on each access rather than held by the smart tag.
    /// </summary>
    public INorrorelApiClient? ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// The first call blocks the calling thread through AsyncHelpers.RunSync until the API returns,
    /// and every later call returns the cached list. The other Get methods below work the same way
    /// for their own list types.
    /// </summary>
    public IList<ListLayoutComponent> GetLayoutComponents() =>
        _refLayoutComponents ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListLayoutComponent>());

    public IList<ListNutrientSet> GetNutrientSets() =>
        _refNutrientSets ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListNutrientSet>());

    public IList<ListAllergenSet> GetAllergenSets() =>
        _refAllergenSets ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListAllergenSet>());

    public IList<ListClaimSet> GetClaimSets() =>
        _refClaimSets ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListClaimSet>());

    public IList<ListDataLanguage> GetDataLanguages() =>
        _refDatalanguages ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListDataLanguage>());

    public IList<ListParameter> GetParameters() =>
        _refParameters ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<ListParameter>());

    /// <summary>
    /// Built only for composition components; null otherwise.
    /// </summary>
    public List<ListParameter>? FilteredParameters { get; set; }

    public INorrorelFormContext? FormContext { get; set; } = default!;

    /// <summary>
    /// Null when the report's data source is not a NorrorelReportDataSource.
    /// </summary>
    public NorrorelReportDataSource? DataSource
    {
        get => ReportModel.DataSource as NorrorelReportDataSource;
    }

    /// <summary>
    /// Read and written by the base accessors with nameof as the key, so renaming a property
    /// changes the key it uses. A missing or non-int value reads as null.
    /// </summary>
    public int? LayoutComponentId
    {
        get => GetPropertyValue(nameof(LayoutComponentId)) as int?;
        set => SetPropertyValue(nameof(LayoutComponentId), value);
    }
    
    public int? NutrientSetId
    {
        get => GetPropertyValue(nameof(NutrientSetId)) as int?;
        set => SetPropertyValue(nameof(NutrientSetId), value);
    }

    public int? NutrientSetForRiId
    {
        get => GetPropertyValue(nameof(NutrientSetForRiId)) as int?;
        set => SetPropertyValue(nameof(NutrientSetForRiId), value);
    }

    public int? AllergenSetId
    {
        get => GetPropertyValue(nameof(AllergenSetId)) as int?;
        set => SetPropertyValue(nameof(AllergenSetId), value);
    }

    public int? ClaimSetId
    {
        get => GetPropertyValue(nameof(ClaimSetId)) as int?;
        set => SetPropertyValue(nameof(ClaimSetId), value);
    }

    /// <summary>
    /// Holds the Name of a BestmixLabelLanguageOption, not the option itself, and is compared by
    /// name below.
    /// </summary>
    public string? LabelLanguageOptionName
    {
        get => GetPropertyValue(name: nameof(LabelLanguageOptionName)) as string;
        set => SetPropertyValue(name: nameof(LabelLanguageOptionName), value: value);
    }

    public bool IsLanguageOptionVisible => LabelLanguageOptionName == BestmixLabelLanguageOption.FixedLanguage.Name;

    /// <summary>
    /// True whenever a fixed language id is set. OnLabelLanguageOptionChanged clears the id for any
    /// other option, which turns this false.
    /// </summary>
    public bool OverrideLanguage => LanguageId.HasValue;

    public int? LanguageId
    {
        get => GetPropertyValue(name: nameof(LanguageId)) as int?;
        set => SetPropertyValue(name: nameof(LanguageId), value: value);
    }

    /// <summary>
    /// Comma-separated ids, written by ParametersSelected as "id, id" and parsed in the
    /// constructor.
    /// </summary>
    public string? ParameterIds
    {
        get => GetPropertyValue(nameof(ParameterIds)) as string;
        set => SetPropertyValue(nameof(ParameterIds), value);
    }

    public EntityIdBlobCollection ParameterBlobCollection { get; set; }

    /// <summary>
    /// Builds a new list on each read, so editing the returned list leaves the id collection
    /// unchanged.
    /// </summary>
    public List<ListParameter> Parameters
    {
        get => new List<ListParameter>(ParameterBlobCollection.ListObjects.Cast<ListParameter>() ?? []);
    }
    
    /// <summary>
    /// Stores the option first, then tests the stored value. Any option other than FixedLanguage,
    /// including null, clears LanguageId.
    /// </summary>
    private Task OnLabelLanguageOptionChanged(string? labelLanguageName)
    {
        LabelLanguageOptionName = labelLanguageName;
        if (LabelLanguageOptionName != BestmixLabelLanguageOption.FixedLanguage.Name) LanguageId = null;
        
        return Task.CompletedTask;
    }
}

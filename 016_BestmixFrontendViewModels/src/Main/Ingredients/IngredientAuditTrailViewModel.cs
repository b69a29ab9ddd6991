/*
 * Builds the audit trail dialog for one ingredient. It loads the ingredient's audit records and
 * the converters and helpers needed to render their values. It filters the records by date range,
 * user, selected sub-tabs and per-object read permissions, then hands the remaining entries to a
 * history list. OnInitialized starts every load in parallel, builds the filter form while they
 * run, and calls ApplyFilters only after all tasks finish, because filtering and row building read
 * the loaded fields. Selecting a history entry goes through SetDetailScreen, which finds the
 * matching filtered record, turns each change group into grid rows and rebuilds the six detail
 * grids; site, customer and general-value settings only swap the fixed filters those grids read
 * through delegates. Restore sends the selected record's timestamp to the server inside a fresh
 * audit session and closes the dialog on success.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;
using Bestmix.Domain.FunctionArguments.AuditTrail;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
    /// <summary>
    /// Supplied by the caller; Restore stops and restarts its ingredient session both before and
    /// after the restore call.
    /// </summary>
    private readonly AuditSessionHelper _auditSessionHelper;

    /// <summary>
    /// Id of the ingredient whose records are fetched in GetAuditRecords and sent in Restore; fixed
    /// at construction.
    /// </summary>
    private readonly int _ingredientId;
    /// <summary>
    /// Built from ClientContext in the constructor. Its IngredientAuditTrail switches decide which
    /// helpers OnInitialized loads, which sub-tabs the View filter offers, and whether each row
    /// builder returns any rows at all.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Full, unfiltered list returned by the server. ApplyFilters always starts from this list, so
    /// a filter can be widened again after it has been narrowed.
    /// </summary>
    private List<AuditRecord<AuditIngredientChanges>> _auditRecords;
    /// <summary>
    /// Record currently shown in the detail pane and the one Restore rolls back to; it stays null
    /// until SetDetailScreen finds a match, and Restore returns early while it is null.
    /// </summary>
    private IAuditRecord _auditRecordDetailScreen;
    /// <summary>
    /// Loaded only when the parameters setting is on; GetParameterRows exits before touching it
    /// when that setting is off.
    /// </summary>
    private ParameterValueHelper _parameterValueHelper;
    /// <summary>
    /// Loaded only when the analysis setting is on; GetAnalysisRows uses both its conversion and
    /// its unit system's per-nutrient formatter.
    /// </summary>
    private UnitConverterNutrient _unitConverterNutrient;
    /// <summary>
    /// Loaded only when the allergen setting is on; GetAllergenRows uses it for the Field_Value and
    /// Field_MaxCcValue fields.
    /// </summary>
    private UnitConverterWeightOrVolumeOrOther _unitConverterWeight;
    /// <summary>
    /// Result of the last ApplyFilters call: each history entry paired with a trimmed copy of its
    /// record, newest first. SetDetailScreen looks up the selected entry here, so it must be called
    /// after ApplyFilters has run at least once.
    /// </summary>
    private List<(AuditTrailHistoryEntry AuditTrailHistoryEntry, AuditRecord<AuditIngredientChanges>)> _filteredAuditRecords;
    /// <summary>
    /// True when the ingredient has a CustomerId above zero; the site and customer filter fields
    /// are hidden in that case.
    /// </summary>
    private readonly bool _isCustomerSpecificIngredient;

    /// <summary>
    /// Each Has...FunctionPermission property asks Permissions on every read rather than caching
    /// the answer, and every sub-tab, filter and row builder below checks the matching one.
    /// </summary>
    public bool HasAnalysisFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientEdit_Tab_Analysis, false);
    public bool HasParametersFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientEdit_Tab_Parameters, false);
    public bool HasProductionParametersFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ProdParameters, false);
    public bool HasAllergensFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientEdit_Tab_Allergens, false);
    public bool HasClaimsFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientEdit_Tab_Claims, false);
    public bool HasDeclarationFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientEdit_Tab_Declaration, false);
    public bool HasRestoreFunctionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_AuditTrailRestore, false);
    public NorrorelTranslateToken FilterDisplayToken => NorrorelTranslateToken.Filter;
    public NorrorelTranslateToken HistoryDisplayToken => BestmixToken.UiLabel_History;
    /// <summary>
    /// Header text of the detail pane, set only by SetDetailScreenTile as the user name and local
    /// date of the selected record.
    /// </summary>
    public NorrorelTranslateToken DetailsDisplayToken
    {
        get;
        private set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailsDisplayToken));
        }
    }
    public override NorrorelImage Image => NorrorelImage.AuditTrail;
    /// <summary>
    /// Built once in OnInitialized, after Filters exists, with Filters as its bound entity.
    /// </summary>
    public NorrorelFormContext<AuditTrailFilters> FilterFormContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(FilterFormContext));
        }
    }

    /// <summary>
    /// Each detail grid context is replaced with a freshly built one on every selection; the setter
    /// raises the change so the view rebinds to the new context.
    /// </summary>
    public INorrorelGridContext DetailViewAnalysisGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewAnalysisGridContext));
        }
    }

    public INorrorelGridContext DetailViewParametersGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewParametersGridContext));
        }
    }

    public INorrorelGridContext DetailViewProductionParametersGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewProductionParametersGridContext));
        }
    }

    public INorrorelGridContext DetailViewAllergensGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewAllergensGridContext));
        }
    }

    public INorrorelGridContext DetailViewClaimsGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewClaimsGridContext));
        }
    }

    public INorrorelGridContext DetailViewDeclarationGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DetailViewDeclarationGridContext));
        }
    }

    /// <summary>
    /// After a selection this holds a translated label followed by the translated reason stored on
    /// the record.
    /// </summary>
    public string ReasonForChange
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) { return; }

            field = value;
            OnPropertyChanged(nameof(ReasonForChange));
        }
    }

    /// <summary>
    /// Fixed at construction from the ask-reason-for-change setting.
    /// </summary>
    public bool ShowReasonForChange { get; }

    /// <summary>
    /// This and the five navigation flags below are set only by SetSubtabsVisibility, combining
    /// function permission, presence of changes and the View selection.
    /// </summary>
    public bool ShowAnalysisNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowAnalysisNavigation));
        }
    }

    public bool ShowParametersNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowParametersNavigation));
        }
    }

    public bool ShowProductionParametersNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowProductionParametersNavigation));
        }
    }

    public bool ShowAllergensNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowAllergensNavigation));
        }
    }

    public bool ShowClaimsNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowClaimsNavigation));
        }
    }

    public bool ShowDeclarationsNavigation
    {
        get;
        private set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowDeclarationsNavigation));
        }
    }

    /// <summary>
    /// Created in OnInitialized. The form edits FromLocalTime, TillLocalTime, ViewSelection, User,
    /// Site, Customer and the general-values flag on this object, while ApplyFilters reads From,
    /// Till, User and ViewSelection from it.
    /// </summary>
    public AuditTrailFilters Filters
    {
        get;
        private set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(Filters));
        }
    }

    /// <summary>
    /// Receives the filtered history entries from ApplyFilters through SetHistoryScreen; it is
    /// created with this view model as its owner.
    /// </summary>
    public AuditTrailHistoryViewModel HistoryViewModel
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(HistoryViewModel));
        }
    }

    /// <summary>
    /// This and the row lists below are filled by SetDetailScreen. Grid contexts read them through
    /// DynamicItems delegates, so assigning a new list is enough for the grid to show it.
    /// </summary>
    public List<AuditTrailAnalysisHistoryGridDataRow> AnalysisRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(AnalysisRows));
        }
    }

    public List<AuditTrailProductionParametersHistoryGridDataRow> ProductionParameterRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(ProductionParameterRows));
        }
    }

    public List<AuditTrailParametersHistoryGridDataRow> ParameterRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(ParameterRows));
        }
    }

    public List<AuditTrailAllergensHistoryGridDataRow> AllergenRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(AllergenRows));
        }
    }

    public List<AuditTrailClaimsHistoryGridDataRow> ClaimRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(ClaimRows));
        }
    }

    public List<AuditTrailDeclarationHistoryGridDataRow> DeclarationRows
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(DeclarationRows));
        }
    }

    /// <summary>
    /// Index of the active detail sub-tab: 0 analysis, 1 parameters, 2 production parameters, 3
    /// allergens, 4 claims, 5 declaration, 6 when none is visible.
    /// </summary>
    public int SelectedSubTab
    {
        get;
        set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(SelectedSubTab));
        }
    }

    /// <summary>
    /// Starts true and turns false when a selection has no matching filtered record.
    /// </summary>
    public bool ShowDetailScreen
    {
        get;
        set
        {
            if (field == value) { return; }

            field = value;
            OnPropertyChanged(nameof(ShowDetailScreen));
        }
    } = true;

    /// <summary>
    /// Bound to the restore action; the constructor disables it in view mode.
    /// </summary>
    public ICommand RestoreCommand
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(RestoreCommand));
        }
    }

    /// <summary>
    /// Null until the general-values, site or customer setting changes; the analysis grid reads it
    /// on demand through DynamicFixedFilter.
    /// </summary>
    public INorrorelFilter AnalysisFilter
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(AnalysisFilter));
        }
    }

    /// <summary>
    /// Null until the site changes; the production parameters grid reads it on demand through
    /// DynamicFixedFilter.
    /// </summary>
    public INorrorelFilter ProductionParameterFilter
    {
        get;
        set
        {
            if (Equals(field, value)) { return; }

            field = value;
            OnPropertyChanged(nameof(ProductionParameterFilter));
        }
    }

    /// <summary>
    /// Sets up only what needs no server data; loading and filtering wait for OnInitialized.
    /// </summary>
    public IngredientAuditTrailViewModel(Ingredient ingredient, AuditSessionHelper auditSessionHelper, bool isViewMode)
    {
        _auditSessionHelper = auditSessionHelper;
        // Title combines the ingredient's domain type name, lowercased according to the UI
        // language's capitalization, with the ingredient's display value.
        DialogTitle = BestmixToken.UILabel_AuditTrailTitle.WithParams(ingredient.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), ingredient.DisplayValue);
        UseModernStyle = false;
        _applicationSettings = new ApplicationSettings(ClientContext);

        _ingredientId = ingredient.Id;
        // A CustomerId above zero marks the ingredient as customer specific; 0 or a negative id
        // counts as general.
        _isCustomerSpecificIngredient = ingredient.CustomerId > 0;

        ShowReasonForChange = _applicationSettings.IngredientAuditTrailAskReasonForChange;
        HistoryViewModel = new AuditTrailHistoryViewModel(this, ApiClient);
        // The can-execute predicate captures isViewMode, so restore stays disabled for the whole
        // life of a view-mode dialog.
        RestoreCommand = CommandBuilder.CreateAsync(_ => Restore(), _ => !isViewMode);
    }

    public override async Task OnInitialized()
    {
        // Audit records are always loaded; each helper is added only when its audit setting is on,
        // so later code must not use a helper whose setting is off.
        var tasks = new List<Task> { GetAuditRecords() };

        if (_applicationSettings.IngredientAuditTrailProductionParameters)
        {
            // The returned list is not kept here; GetProductionParameterRows later reads dosing
            // places from ApiClient.ListObjectCache.
            tasks.Add(ApiClient.GetListObjects<ListDosingPlace>());
        }

        if (_applicationSettings.IngredientAuditTrailParameters)
        {
            tasks.Add(GetParameterValueHelper());
        }

        if (_applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            tasks.Add(GetUnitNutrientConverter());
        }

        if (_applicationSettings.IngredientAuditTrailAllergenValues)
        {
            tasks.Add(GetWeightOrVolumeOrOtherConverter());
        }

        // Created before the form because the form binds to it and the View combo box reads
        // Filters.IngredientSubtabs.
        Filters = new AuditTrailFilters();

        // A sub-tab is offered in the View filter only when both its setting and its function
        // permission allow it. They are added in the order analysis, parameters, allergens,
        // production parameters, claims, declaration.
        if (_applicationSettings.IngredientAuditTrailAnalysisValues && HasAnalysisFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.Analysis);
        }
        if (_applicationSettings.IngredientAuditTrailParameters && HasParametersFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.Parameters);
        }
        if (_applicationSettings.IngredientAuditTrailAllergenValues && HasAllergensFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.Allergens);
        }
        if (_applicationSettings.IngredientAuditTrailProductionParameters && HasProductionParametersFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.ProductionParameters);
        }
        if (_applicationSettings.IngredientAuditTrailClaimValues && HasClaimsFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.Claims);
        }
        if (_applicationSettings.IngredientAuditTrailDeclarationValues && HasDeclarationFunctionPermission)
        {
            Filters.IngredientSubtabs.Add(AuditTrailIngredientSubTabs.Declaration);
        }

        // The form is built while the loads are still running; it reads users, sites and customers
        // from the list object cache rather than from the pending tasks.
        FilterFormContext = CreateGeneralFormContext();

        await Task.WhenAll(tasks);

        // Runs only after every load has finished, because filtering reads _auditRecords; at this
        // point no date, user or view filter is set, so only permission trimming narrows the list.
        ApplyFilters();
    }

    public void SetDetailScreen(AuditTrailHistoryEntry historyEntry)
    {
        // The entry is matched on the record's UTC ModifiedOn and its ChangeType, taking the first
        // match in the newest-first list. A null entry compares against null and matches nothing,
        // so the detail pane is hidden.
        var selectedAuditRecord = _filteredAuditRecords.Select(x => x.Item2).FirstOrDefault(x => x.ModifiedOn == historyEntry?.AuditModifiedOn && x.ChangeType == historyEntry?.ChangeType);

        if (selectedAuditRecord != null) // only set the detail screen when an audit record is available
        {
            _auditRecordDetailScreen = selectedAuditRecord;
            ShowDetailScreen = true;
            // The stored reason is a translate code, resolved through
            // NorrorelTranslateToken.FromCode before display.
            ReasonForChange = $"{BestmixToken.UILabel_ReasonForChange.TokenTranslatedValue}: {NorrorelTranslateToken.FromCode(selectedAuditRecord.ReasonForChange).TokenTranslatedValue}";
            SetDetailScreenTile(selectedAuditRecord);
            // Rows are built from the trimmed copy, so they hold only changes that passed
            // permission and View filtering; analysis gets the whole Changes object because it
            // also needs AnalysisBaseName.
            AnalysisRows = GetAnalysisRows(selectedAuditRecord.Changes);
            ParameterRows = GetParameterRows(selectedAuditRecord.Changes.IngredientParameters);
            ProductionParameterRows = GetProductionParameterRows(selectedAuditRecord.Changes.IngredientProductionProperties);
            AllergenRows = GetAllergenRows(selectedAuditRecord.Changes.IngredientAllergens);
            ClaimRows = GetClaimRows(selectedAuditRecord.Changes.IngredientClaims);
            DeclarationRows = GetDeclarationRows(selectedAuditRecord.Changes.IngredientDeclaration);

            // Visibility and the selected sub-tab are set before the grids are rebuilt; each
            // rebuilt grid pulls its rows and fixed filter through delegates.
            SetSubtabsVisibility(selectedAuditRecord.Changes);
            SetDetailViewAnalysisGridContext();
            SetDetailViewParametersGridContext();
            SetDetailViewProductionParametersGridContext();
            SetDetailViewAllergensGridContext();
            SetDetailViewClaimsGridContext();
            SetDetailViewDeclarationGridContext();
        }
        else
        {
            // The previous rows and grid contexts are left as they are; only the pane is hidden.
            ShowDetailScreen = false;
        }
    }

    private void ApplyFilters()
    {
        // ViewSelection holds the combo box's objects and is cast back to the sub-tab type; null
        // or empty means every sub-tab.
        _filteredAuditRecords = FilterAuditRecords(
            _auditRecords,
            Filters.From,
            Filters.Till,
            Filters.User?.Code,
            Filters.ViewSelection?.Cast<AuditTrailIngredientSubTabs>().ToList());

        // Only the history entries go to the history list; the paired records stay in
        // _filteredAuditRecords for SetDetailScreen.
        HistoryViewModel.SetHistoryScreen(_filteredAuditRecords.Select(x => x.Item1));
    }

    private List<(AuditTrailHistoryEntry AuditTrailHistoryEntry, AuditRecord<AuditIngredientChanges> Audit)> FilterAuditRecords(IEnumerable<AuditRecord<AuditIngredientChanges>> auditRecords, DateTime? from, DateTime? till, string userCode, List<AuditTrailIngredientSubTabs> viewFilter)
    {
        // Both date bounds are inclusive and a null bound leaves that side open. Any record whose
        // analysis base changed is dropped entirely, whatever else it contains.
        var filteredAuditRecords = auditRecords.Where(x =>
            (from == null || x.ModifiedOn >= from) &&
            (till == null || x.ModifiedOn <= till) &&
            (userCode == null || x.UserCode == userCode) &&
            !x.Changes.AnalysisBaseChanged).ToList();

        var historyEntries = new List<(AuditTrailHistoryEntry AuditTrailHistoryEntry, AuditRecord<AuditIngredientChanges> Audit)>();
        // A null or empty View filter means every sub-tab is wanted.
        var hasViewFilter = viewFilter != null && viewFilter.Any();

        foreach (var auditRecord in filteredAuditRecords)
        {
            // A new record is filled with only the permitted, selected change groups. Groups
            // skipped below keep whatever AuditIngredientChanges gives a new instance.
            var filteredAudit = new AuditRecord<AuditIngredientChanges> { Changes = new AuditIngredientChanges() };

            if (HasAnalysisFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.Analysis)))
            {
                // The property pattern drops entries whose nutrient is null as well as those
                // without read permission.
                filteredAudit.Changes.IngredientAnalysis = auditRecord.Changes.IngredientAnalysis.Where(x => x.Nutrient is { HasReadPermission: true }).ToList();
                // Overlay entries with SiteId or CustomerId -1 skip that side's check; any other
                // site or customer needs both its own read flag and read security on the overlay
                // domain type.
                filteredAudit.Changes.IngredientOverlayAnalysis = auditRecord.Changes.IngredientOverlayAnalysis.Where(x => x.Nutrient is { HasReadPermission: true } && (x.SiteId == -1 || HasPermissionsIngredientSiteOverlay(x.Site, EntityPermission.Read)) && (x.CustomerId == -1 || HasPermissionsIngredientCustomerOverlay(x.Customer, EntityPermission.Read))).ToList();
            }
            if (HasParametersFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.Parameters)))
            {
                filteredAudit.Changes.IngredientParameters = auditRecord.Changes.IngredientParameters.Where(x => x.Parameter is { HasReadPermission: true }).ToList();
            }
            if (HasProductionParametersFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.ProductionParameters)))
            {
                filteredAudit.Changes.IngredientProductionProperties = auditRecord.Changes.IngredientProductionProperties.Where(x => x.Site is { HasReadPermission: true }).ToList();
            }
            if (HasAllergensFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.Allergens)))
            {
                filteredAudit.Changes.IngredientAllergens = auditRecord.Changes.IngredientAllergens.Where(x => x.Allergen is { HasReadPermission: true }).ToList();
            }
            if (HasClaimsFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.Claims)))
            {
                filteredAudit.Changes.IngredientClaims = auditRecord.Changes.IngredientClaims.Where(x => x.Claim is { HasReadPermission: true }).ToList();
            }
            if (HasDeclarationFunctionPermission && (!hasViewFilter || viewFilter.Contains(AuditTrailIngredientSubTabs.Declaration)))
            {
                // An entry without a declaration set passes the set check. One with a set also
                // needs a readable set and declaration ingredient, and a readable method when a
                // method id is present. A separate check requires a readable parameter when a
                // parameter id is present.
                filteredAudit.Changes.IngredientDeclaration = auditRecord.Changes.IngredientDeclaration.Where(x =>
                    (!x.DeclarationSetId.HasValue || x.DeclarationSet is { HasReadPermission: true } && (!x.DeclarationMethodId.HasValue || x.DeclarationMethod is { HasReadPermission: true }) && x.DeclarationIngredient is { HasReadPermission: true }) && // check for permission of declaration
                    (!x.ParameterId.HasValue || x.Parameter is { HasReadPermission: true })).ToList(); // check for permission of declaration parameter
            }

            // Records left empty after trimming get no history entry. For example, a record
            // holding only claim changes disappears when the View filter is set to allergens.
            if (!filteredAudit.Changes.IsEmpty())
            {
                // The description is built from the untrimmed record, so it names every changed
                // tab even when some are hidden. Date is local for display, while AuditModifiedOn
                // keeps the UTC value that SetDetailScreen matches on.
                var historyEntry = new AuditTrailHistoryEntry
                {
                    Description = GetHistoryDescription(auditRecord).TokenTranslatedValue,
                    Date = TimeZoneInfo.ConvertTimeFromUtc(auditRecord.ModifiedOn, TimeZoneInfo.Local),
                    AuditModifiedOn = auditRecord.ModifiedOn,
                    ChangeType = auditRecord.ChangeType,
                    EntityId = auditRecord.EntityId
                };

                // Metadata is copied onto the trimmed record so the detail pane and Restore still
                // see the timestamp, user and reason.
                filteredAudit.Changes.AnalysisBaseName = auditRecord.Changes.AnalysisBaseName;
                filteredAudit.Changes.AnalysisBaseChanged = auditRecord.Changes.AnalysisBaseChanged;
                filteredAudit.ModifiedOn = auditRecord.ModifiedOn;
                filteredAudit.UserCode = auditRecord.UserCode;
                filteredAudit.ReasonForChange = auditRecord.ReasonForChange;
                filteredAudit.IsInserted = auditRecord.IsInserted;
                filteredAudit.CopiedFromId = auditRecord.CopiedFromId;

                historyEntries.Add((historyEntry, filteredAudit));
            }
        }

        // Sorted newest first on the local display date.
        return historyEntries.OrderByDescending(x => x.AuditTrailHistoryEntry.Date).ToList();
    }

    /// <summary>
    /// Used with Read while filtering and with Full in CheckUpdatePermissions; both the site's own
    /// read flag and the domain-type security on SiteId must pass.
    /// </summary>
    private bool HasPermissionsIngredientSiteOverlay(ListSite site, EntityPermission permission)
    {
        return site.HasReadPermission && Permissions.CheckForGivenDomainTypeSecurityProperty(new List<ListSite> { site }, BestmixDomainType.IngredientSiteOverlay, "SiteId", permission);
    }

    /// <summary>
    /// Same rule as the site check, applied to the customer overlay domain type and its CustomerId
    /// property.
    /// </summary>
    private bool HasPermissionsIngredientCustomerOverlay(ListCustomer customer, EntityPermission permission)
    {
        return customer.HasReadPermission && Permissions.CheckForGivenDomainTypeSecurityProperty(new List<ListCustomer> { customer }, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", permission);
    }

    /// <summary>
    /// Builds a one-line summary of which tabs a record changed, naming the user.
    /// </summary>
    private NorrorelTranslateToken GetHistoryDescription(IAuditRecord auditRecord)
    {
        if (auditRecord.Changes is AuditIngredientChanges ingredientChanges)
        {
            // Tab names are lowercased and collected in the fixed order analysis, parameters,
            // production parameters, allergens, claims, declaration.
            var tabsChanged = new List<string>();

            if (ingredientChanges.IngredientAnalysis.Any() || ingredientChanges.IngredientOverlayAnalysis.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.Analysis.DisplayToken.TokenTranslatedValue!.ToLower());
            }
            if (ingredientChanges.IngredientParameters.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.Parameters.DisplayToken.TokenTranslatedValue!.ToLower());
            }
            if (ingredientChanges.IngredientProductionProperties.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.ProductionParameters.DisplayToken.TokenTranslatedValue!.ToLower());
            }
            if (ingredientChanges.IngredientAllergens.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.Allergens.DisplayToken.TokenTranslatedValue!.ToLower());
            }
            if (ingredientChanges.IngredientClaims.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.Claims.DisplayToken.TokenTranslatedValue!.ToLower());
            }
            if (ingredientChanges.IngredientDeclaration.Any())
            {
                tabsChanged.Add(AuditTrailIngredientSubTabs.Declaration.DisplayToken.TokenTranslatedValue!.ToLower());
            }

            var tabCount = tabsChanged.Count;
            var userName = GetUserName(auditRecord);

            // Zero tabs give an empty token, one or two tabs are named in full, and three or more
            // name only the first. For example, analysis, allergens and claims produce the
            // more-than-two text with just the analysis name.
            switch (tabCount)
            {
                case 0:
                    {
                        return NorrorelTranslateToken.Empty;
                    }
                case 1:
                    {
                        return BestmixToken.UILabel_AuditTrailOneChange.WithParams(userName, tabsChanged[0]);
                    }
                case 2:
                    {
                        return BestmixToken.UILabel_AuditTrailTwoChanges.WithParams(userName, tabsChanged[0], tabsChanged[1]);
                    }
                default:
                    {
                        return BestmixToken.UILabel_AuditTrailMoreThanTwoChanges.WithParams(userName, tabsChanged[0]);
                    }
            }
        }
        else
        {
            // Records whose changes are not ingredient changes get an empty description.
            return NorrorelTranslateToken.Empty;
        }
    }

    /// <summary>
    /// Falls back to the raw user code when no cached user has that code.
    /// </summary>
    private string GetUserName(IAuditRecord auditRecord)
    {
        return ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code == auditRecord.UserCode)?.Name ?? auditRecord.UserCode;
    }

    /// <summary>
    /// Builds the filter form bound to Filters; each field's change handler writes to Filters and
    /// then either reruns ApplyFilters or swaps a grid filter.
    /// </summary>
    private NorrorelFormContext<AuditTrailFilters> CreateGeneralFormContext()
    {
        var formContext = new NorrorelFormContext<AuditTrailFilters>();

        formContext.AddFieldDateTime(BestmixToken.Field_From, x => x.FromLocalTime, DisplayWidth._300, false, OnFromChanged);
        formContext.AddFieldDateTime(BestmixToken.Field_Till, x => x.TillLocalTime, DisplayWidth._300, false, OnTillChanged, null, true);
        // The choices come from Filters.IngredientSubtabs. A selection that is not a List<object>
        // becomes null, which ApplyFilters treats as no View filter.
        formContext.AddFieldTokenCheckedComboBox(BestmixToken.Field_View, x => x.ViewSelection, DisplayWidth._600, () => Filters.IngredientSubtabs, arg =>
        {
            Filters.ViewSelection = arg as List<object>;
            ApplyFilters();
            return Task.FromResult(true);
        });
        // Selecting a user goes through OnUserChanged.
        formContext.AddFieldLookupedit(BestmixToken.Field_User, x => x.User, CreateUsersGridContext(), displayWidth: DisplayWidth._300, onFieldUserEdited: OnUserChanged);
        // This checkbox does not rerun ApplyFilters; it only rebuilds the analysis grid's fixed
        // filter.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowGeneralAnalysisValues, x => x.ShowGeneralAnalysisValues, OnShowGeneralAnalysisValuesChanged);

        // Only readable sites are offered. Any existing -1 entry is removed and a synthetic -1 "no
        // sites" entry is inserted first, so it appears exactly once at the top; choosing it
        // filters analysis rows on SiteId -1.
        var sites = ApiClient.ListObjectCache.Get<ListSite>().Where(x => x.HasReadPermission).ToList();
        sites.RemoveAll(x => x.Id == -1); // Remove general site when present
        sites.Insert(0, new ListSite { Id = -1, Permission = EntityPermission.Read, Code = BestmixToken.UiLabel_NoSites.TokenTranslatedValue }); // Add NoSites to the front.
        var gridSite = GridContextBuilder.CreateLookupEditContext(sites);

        // Hidden for customer-specific ingredients.
        formContext.AddFieldLookupedit(BestmixToken.Field_Site, x => x.Site, gridSite, displayWidth: DisplayWidth._300, onFieldUserEdited: OnSiteChanged).WithIsVisible(!_isCustomerSpecificIngredient);

        // Same construction as the site list: readable customers only, with a single synthetic -1
        // "no customers" entry placed first.
        var customers = ApiClient.ListObjectCache.Get<ListCustomer>().Where(x => x.HasReadPermission).ToList();
        customers.RemoveAll(x => x.Id == -1); // Remove general customer when present
        customers.Insert(0, new ListCustomer { Id = -1, Permission = EntityPermission.Read, Code = BestmixToken.UiLabel_NoCustomers.TokenTranslatedValue }); // Add NoCustomers to the front.
        var gridCustomer = GridContextBuilder.CreateLookupEditContext(customers);

        // Only the customer lookup shows FilterDisplayValue instead of the default display member.
        gridCustomer.LookupDisplayMember = "FilterDisplayValue";
        formContext.AddFieldLookupedit(BestmixToken.Field_Customer, x => x.Customer, gridCustomer, displayWidth: DisplayWidth._300, onFieldUserEdited: OnCustomerChanged).WithIsVisible(!_isCustomerSpecificIngredient);

        // Bound to Filters after every field has been added.
        formContext.Entity = Filters;

        return formContext;
    }

    /// <summary>
    /// Rebuilds only the analysis grid filter, using the current customer and site.
    /// </summary>
    private Task OnShowGeneralAnalysisValuesChanged(bool showGeneralAnalysisValues)
    {
        SetAnalysisFilter(showGeneralAnalysisValues, Filters.Customer?.Id, Filters.Site?.Id);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changes only the analysis grid filter; the history list is not refiltered.
    /// </summary>
    private Task OnCustomerChanged(ListCustomer customer)
    {
        Filters.Customer = customer;

        SetAnalysisFilter(Filters.ShowGeneralAnalysisValues, customer?.Id, Filters.Site?.Id);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Site affects both the analysis and the production parameters grid filters, but not the
    /// history list.
    /// </summary>
    private Task OnSiteChanged(ListSite site)
    {
        Filters.Site = site;

        SetAnalysisFilter(Filters.ShowGeneralAnalysisValues, Filters.Customer?.Id, site?.Id);
        SetProductionParametersFilter(site?.Id);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Combines up to three parts with And, leaving a part null when its setting does not apply.
    /// For example, general values hidden with customer 5 gives (CustomerId not null or SiteId not
    /// null) and CustomerId equals 5; general values shown with site 3 gives SiteId equals 3 or
    /// both ids null.
    /// </summary>
    private void SetAnalysisFilter(bool showGeneralAnalysisValues, int? customerId, int? siteId)
    {
        NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow> generalValuesFilter = null;
        if (!showGeneralAnalysisValues)
        {
            // Remove rows with product independent objects (CustomerId == null and SiteId == null)
            // So, if general values must be hidden, a filter is applied to only show objects which are not general
            generalValuesFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.Or,
                new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.CustomerId, NorrorelFilterOperator.IsNotNull),
                new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.SiteId, NorrorelFilterOperator.IsNotNull));
        }

        NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow> customerFilter = null;
        if (customerId != null)
        {
            if (showGeneralAnalysisValues)
            {
                // If customer is selected, show object which are specific for that customer and general customer objects
                customerFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.Or,
                    new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.CustomerId, NorrorelFilterOperator.Equal, customerId),
                    new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.And,
                        new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.CustomerId, NorrorelFilterOperator.IsNull),
                        new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.SiteId, NorrorelFilterOperator.IsNull)));
            }
            else
            {
                // Only show objects which are specific for the selected customer
                customerFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.CustomerId, NorrorelFilterOperator.Equal, customerId);
            }
        }
        NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow> siteFilter = null;
        if (siteId != null)
        {
            if (showGeneralAnalysisValues)
            {
                // If site is selected, show objects which are specific for that site and general site objects
                siteFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.Or,
                    new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.SiteId, NorrorelFilterOperator.Equal, siteId),
                    new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.And,
                        new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.CustomerId, NorrorelFilterOperator.IsNull),
                        new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.SiteId, NorrorelFilterOperator.IsNull)));
            }
            else
            {
                // Only show objects which are specific for the selected site
                siteFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(x => x.SiteId, NorrorelFilterOperator.Equal, siteId);
            }
        }

        // Assigning a new filter is all the analysis grid needs, since it reads AnalysisFilter
        // through its DynamicFixedFilter delegate.
        AnalysisFilter = new NorrorelFilter<AuditTrailAnalysisHistoryGridDataRow>(NorrorelBooleanOperator.And,
            generalValuesFilter, customerFilter, siteFilter);
    }

    /// <summary>
    /// With no site, the filter has no fields; with a site, only rows whose SiteId equals that id
    /// remain.
    /// </summary>
    private void SetProductionParametersFilter(int? siteId)
    {
        var ingredientProductionPropertyFilter = new NorrorelFilter<AuditTrailProductionParametersHistoryGridDataRow>();

        if (siteId != null)
        {
            ingredientProductionPropertyFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.SiteId, NorrorelFilterOperator.Equal, siteId);
        }

        ProductionParameterFilter = ingredientProductionPropertyFilter;
    }

    /// <summary>
    /// Date changes rerun ApplyFilters, so the history list is refiltered immediately.
    /// </summary>
    private Task OnFromChanged(DateTime? fromLocalTime)
    {
        Filters.FromLocalTime = fromLocalTime;
        ApplyFilters();

        return Task.CompletedTask;
    }

    private Task OnTillChanged(DateTime? tillLocalTime)
    {
        Filters.TillLocalTime = tillLocalTime;
        ApplyFilters();

        return Task.CompletedTask;
    }

    /// <summary>
    /// The user filter is applied through Filters.User?.Code in ApplyFilters. Here only UserId is
    /// set.
    /// </summary>
    // The user filter lists the cached users.
    private NorrorelGridContext<ListUser> CreateUsersGridContext()
    {
        // The lookup lists the users that are in the cache when the form is built.
        var ctx = CommonGridContexts.CreateLookupContextWithoutAuditFields<ListUser>();
        ctx.Items = ApiClient.ListObjectCache.Get<ListUser>();
        return ctx;
    }

    /// <summary>
    /// Reruns ApplyFilters right after updating the filter.
    /// </summary>
    private Task OnUserChanged(ListUser user)
    {
        Filters.UserId = user?.Id;
        ApplyFilters();

        return Task.CompletedTask;
    }

    /// <summary>
    /// A sub-tab is shown only when its function permission is granted, the trimmed record has
    /// changes for it, and the View selection is empty or contains it.
    /// </summary>
    private void SetSubtabsVisibility(AuditIngredientChanges auditRecord)
    {
        var hasAnalysisValues = auditRecord.IngredientAnalysis.Any() || auditRecord.IngredientOverlayAnalysis.Any();
        var hasParameterValues = auditRecord.IngredientParameters.Any();
        var hasProductionParameterValues = auditRecord.IngredientProductionProperties.Any();
        var hasClaimValues = auditRecord.IngredientClaims.Any();
        var hasAllergenValues = auditRecord.IngredientAllergens.Any();
        var hasDeclarationValues = auditRecord.IngredientDeclaration.Any();

        ShowAnalysisNavigation = HasAnalysisFunctionPermission && hasAnalysisValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.Analysis));
        ShowParametersNavigation = HasParametersFunctionPermission && hasParameterValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.Parameters));
        ShowProductionParametersNavigation = HasProductionParametersFunctionPermission && hasProductionParameterValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.ProductionParameters));
        ShowAllergensNavigation = HasAllergensFunctionPermission && hasAllergenValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.Allergens));
        ShowClaimsNavigation = HasClaimsFunctionPermission && hasClaimValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.Claims));
        ShowDeclarationsNavigation = HasDeclarationFunctionPermission && hasDeclarationValues && (Filters.ViewSelection == null || !Filters.ViewSelection.Any() || Filters.ViewSelection.Contains(AuditTrailIngredientSubTabs.Declaration));

        // The first visible sub-tab in index order is selected. For example, with allergen and
        // claim changes and an empty View selection, the allergens tab (3) is selected; with
        // nothing visible the index is 6.
        SelectedSubTab = ShowAnalysisNavigation ? 0 :
            ShowParametersNavigation ? 1 :
            ShowProductionParametersNavigation ? 2 :
            ShowAllergensNavigation ? 3 :
            ShowClaimsNavigation ? 4 :
            ShowDeclarationsNavigation ? 5 : 6;
    }

    /// <summary>
    /// DynamicItems and DynamicFixedFilter are delegates, so later changes to AnalysisRows or
    /// AnalysisFilter reach this grid without rebuilding it.
    /// </summary>
    private void SetDetailViewAnalysisGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailAnalysisHistoryGridDataRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        // Decimals come from each row, set from the nutrient's display formatter in
        // GetAnalysisRows.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);

        gridContext.DynamicItems = () => AnalysisRows;
        gridContext.DynamicFixedFilter = () => AnalysisFilter;

        // Each grid keeps its own user settings under its own key.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_AnalysisGrid);

        DetailViewAnalysisGridContext = gridContext;
    }

    /// <summary>
    /// Value columns take each row's data type, list values and decimals, so one grid can show
    /// numeric, text and list parameters side by side.
    /// </summary>
    private void SetDetailViewParametersGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailParametersHistoryGridDataRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        gridContext.AddFieldVariableType("Old value", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000).WithUseMultiLanguageTextLabel(true);
        gridContext.AddFieldVariableType("New value", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000).WithUseMultiLanguageTextLabel(true);

        gridContext.DynamicItems = () => ParameterRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_ParametersGrid);

        DetailViewParametersGridContext = gridContext;
    }

    /// <summary>
    /// Decimals come from the user's recipe composition decimals setting and default to 4 when it
    /// is not stored.
    /// </summary>
    private void SetDetailViewAllergensGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailAllergensHistoryGridDataRow>();

        var numberOfDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);

        gridContext.DynamicItems = () => AllergenRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_AllergensGrid);

        DetailViewAllergensGridContext = gridContext;
    }

    /// <summary>
    /// Uses the same decimals setting and default of 4 as the allergen grid; claims have no unit
    /// column.
    /// </summary>
    private void SetDetailViewClaimsGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailClaimsHistoryGridDataRow>();

        var numberOfDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);

        gridContext.DynamicItems = () => ClaimRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_ClaimsGrid);

        DetailViewClaimsGridContext = gridContext;
    }

    /// <summary>
    /// Rows identify the declaration set, method and declaration ingredient, plus the action
    /// recorded for the change.
    /// </summary>
    private void SetDetailViewDeclarationGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailDeclarationHistoryGridDataRow>();
        var numberOfDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

        gridContext.AddFieldLabel(BestmixToken.Field_DeclarationSet, x => x.DeclarationSetDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_DeclarationMethod, x => x.DeclarationMethodDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.DeclarationIngredientCode);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DeclarationIngredientDescription);
        gridContext.AddFieldLabel(BestmixToken.Field_Enumber, x => x.DeclarationIngredientENumber);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.DeclarationIngredientType);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: numberOfDecimals);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.Action);

        gridContext.DynamicItems = () => DeclarationRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_DeclarationGrid);

        DetailViewDeclarationGridContext = gridContext;
    }

    /// <summary>
    /// Both value columns use a fixed 2 decimals for every row; this grid also reads
    /// ProductionParameterFilter.
    /// </summary>
    private void SetDetailViewProductionParametersGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailProductionParametersHistoryGridDataRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        gridContext.AddFieldVariableType("Old value", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null, _ => 2, 2000);
        gridContext.AddFieldVariableType("New value", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null, _ => 2, 2000);

        gridContext.DynamicItems = () => ProductionParameterRows;
        gridContext.DynamicFixedFilter = () => ProductionParameterFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_AuditTrail_ProductionParametersGrid);

        DetailViewProductionParametersGridContext = gridContext;
    }

    /// <summary>
    /// Sets the detail header to the user name and local date, for example "name - date" formatted
    /// in the current culture.
    /// </summary>
    public void SetDetailScreenTile(IAuditRecord auditRecord)
    {
        var date = GetAuditRecordDate(auditRecord);
        var userName = GetUserName(auditRecord);
        DetailsDisplayToken = $"{userName} - {date}".AsToken();
    }

    /// <summary>
    /// Converts the UTC ModifiedOn to local time and formats it in the current culture; used for
    /// the detail header, the restore warning and the default restore reason.
    /// </summary>
    public string GetAuditRecordDate(IAuditRecord auditRecord)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(auditRecord.ModifiedOn, TimeZoneInfo.Local).ToString(System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Returns an empty list when the setting is off or permission is missing; the setting check
    /// also keeps _parameterValueHelper, which loads only under that setting, from being used.
    /// </summary>
    private List<AuditTrailParametersHistoryGridDataRow> GetParameterRows(List<AuditIngredientParameterChange> parameterChanges)
    {
        var rows = new List<AuditTrailParametersHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailParameters || !HasParametersFunctionPermission)
        {
            return rows;
        }

        foreach (var parameterChange in parameterChanges)
        {
            // Filtering kept only changes whose parameter is non-null and readable, which the
            // null-forgiving operator relies on.
            var parameter = parameterChange.Parameter!;
            // Old and new JSON values are deserialized for this parameter first, then turned into
            // display values by the helper.
            var oldValue = DeserializeParameterValueHelper.DeserializeValue(parameterChange.OldValue, parameter);
            var newValue = DeserializeParameterValueHelper.DeserializeValue(parameterChange.NewValue, parameter);
            var oldVisualValue = _parameterValueHelper.GetVisualValueForValue(parameter.DataTypeName, oldValue, parameter);
            var newVisualValue = _parameterValueHelper.GetVisualValueForValue(parameter.DataTypeName, newValue, parameter);

            rows.Add(new AuditTrailParametersHistoryGridDataRow
            {
                Code = parameter.Code,
                Description = parameter.DescriptionText,
                ExtendedDescription = parameter.ExtendedDescriptionText,
                Type = NorrorelDataType.GetByName(parameter.DataTypeName).TranslateToken.TokenTranslatedValue,
                Unit = parameter.Unit?.DescriptionText,
                Field = NorrorelTranslateToken.FromCode(parameterChange.FieldName).TokenTranslatedValue,
                VisualOldValue = oldVisualValue,
                VisualNewValue = newVisualValue,
                DataType = GetDataType(parameter),
                ListValues = parameter.ListValues,
                NumberOfDecimals = parameter.NumberOfDecimals
            });

            // Field-list types map to their scalar type so the grid renders one value, for example
            // NumericFieldList becomes Numeric; any other type passes through unchanged.
            NorrorelDataType GetDataType(ListParameter parameter)
            {
                return parameter.DataType.Name switch
                {
                    "NumericFieldList" => NorrorelDataType.Numeric,
                    "MultiLanguageTextFieldList" => NorrorelDataType.MultiLanguageText,
                    "PriceFieldList" => NorrorelDataType.Price,
                    "TextFieldList" => NorrorelDataType.Text,
                    _ => parameter.DataType
                };
            }
        }

        return rows;
    }

    /// <summary>
    /// Produces base analysis rows first, then overlay rows; empty when the setting is off or
    /// permission is missing.
    /// </summary>
    private List<AuditTrailAnalysisHistoryGridDataRow> GetAnalysisRows(AuditIngredientChanges auditIngredientChanges)
    {
        var rows = new List<AuditTrailAnalysisHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailAnalysisValues || !HasAnalysisFunctionPermission)
        {
            return rows;
        }

        var ingredientAnalysisChanges = auditIngredientChanges.IngredientAnalysis;
        var ingredientOverlayAnalysisChanges = auditIngredientChanges.IngredientOverlayAnalysis;

        foreach (var analysisChange in ingredientAnalysisChanges)
        {
            var nutrient = analysisChange.Nutrient;
            // Values are converted from the base unit into the unit system's weight base before
            // display.
            var oldVisualValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(analysisChange.OldValue, nutrient.Id, true);
            var newVisualValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(analysisChange.NewValue, nutrient.Id, true);
            var nutrientDisplayFormatter = _unitConverterNutrient.UnitSystem.GetFormatter(nutrient.Id);

            rows.Add(new AuditTrailAnalysisHistoryGridDataRow
            {
                Code = nutrient.Code,
                Description = nutrient.DescriptionText,
                ExtendedDescription = nutrient.ExtendedDescriptionText,
                Unit = nutrientDisplayFormatter.WeightBaseUnit?.DescriptionText,
                Field = BestmixAnalysisBase.GetByName(auditIngredientChanges.AnalysisBaseName).TranslateToken.TokenTranslatedValue,
                VisualOldValue = oldVisualValue,
                VisualNewValue = newVisualValue,
                NumberOfDecimals = nutrientDisplayFormatter.WeightBaseNumberOfDecimals
            });
        }

        // Overlay rows carry SiteId and CustomerId so SetAnalysisFilter can match them; base rows
        // leave both unset.
        foreach (var overlayAnalysisChange in ingredientOverlayAnalysisChanges)
        {
            var nutrient = overlayAnalysisChange.Nutrient;
            var oldVisualValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(overlayAnalysisChange.OldValue, nutrient.Id, true);
            var newVisualValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(overlayAnalysisChange.NewValue, nutrient.Id, true);
            var nutrientDisplayFormatter = _unitConverterNutrient.UnitSystem.GetFormatter(nutrient.Id);

            rows.Add(new AuditTrailAnalysisHistoryGridDataRow
            {
                Code = nutrient.Code,
                Description = nutrient.DescriptionText,
                ExtendedDescription = nutrient.ExtendedDescriptionText,
                SiteId = overlayAnalysisChange.SiteId,
                Site = overlayAnalysisChange.Site?.DescriptionText,
                CustomerId = overlayAnalysisChange.CustomerId,
                Customer = overlayAnalysisChange.Customer?.DescriptionText,
                Unit = nutrientDisplayFormatter.WeightBaseUnit?.DescriptionText,
                Field = BestmixAnalysisBase.GetByName(auditIngredientChanges.AnalysisBaseName).TranslateToken.TokenTranslatedValue,
                VisualOldValue = oldVisualValue,
                VisualNewValue = newVisualValue,
                NumberOfDecimals = nutrientDisplayFormatter.WeightBaseNumberOfDecimals
            });
        }

        return rows;
    }

    /// <summary>
    /// Empty when the setting is off or permission is missing.
    /// </summary>
    private List<AuditTrailProductionParametersHistoryGridDataRow> GetProductionParameterRows(List<AuditIngredientProductionPropertyChange> productionParameterChanges)
    {
        var rows = new List<AuditTrailProductionParametersHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailProductionParameters || !HasProductionParametersFunctionPermission)
        {
            return rows;
        }

        // Dosing places and the composition unit are fetched once per call and shared by every
        // row.
        var dosingPlaces = ApiClient.ListObjectCache.Get<ListDosingPlace>();
        var unit = new WorkingDataSet(ClientContext).UnitSystem.CompositionUnit;

        foreach (var parameterChange in productionParameterChanges)
        {
            // Any field name not listed throws ArgumentOutOfRangeException, which aborts building
            // the whole list.
            var dataType = parameterChange.FieldName switch
            {
                "Field_Available" => NorrorelDataType.Bool,
                "Field_Threshold" => NorrorelDataType.Numeric,
                "Field_Capacity" => NorrorelDataType.Numeric,
                "Field_Scale" => NorrorelDataType.Text,
                "Field_DosingOrder" => NorrorelDataType.NumericInt,
                "Field_RoundingFactor" => NorrorelDataType.Numeric,
                "DosingPlace" => NorrorelDataType.Text,
                "Field_Bin" => NorrorelDataType.NumericInt,
                _ => throw new ArgumentOutOfRangeException()
            };

            // Threshold, capacity and rounding factor are scaled by the composition unit's factor,
            // or 1 without a unit; for example a stored 0.5 with factor 1000 shows as 500. A
            // dosing place id becomes its display value, or null when not found.
            Func<string, Object> convertFromJson;

            switch (parameterChange.FieldName)
            {
                case "Field_Threshold":
                    convertFromJson = x => x.FromJson<double?>() * (unit?.Factor ?? 1);
                    break;
                case "Field_Capacity":
                    convertFromJson = x => x.FromJson<double?>() * (unit?.Factor ?? 1);
                    break;
                case "Field_RoundingFactor":
                    convertFromJson = x => x.FromJson<double?>() * (unit?.Factor ?? 1);
                    break;
                case "DosingPlace":
                    convertFromJson = x => dosingPlaces.FirstOrDefault(y => y.Id == x.FromJson<int?>())?.DisplayValue;
                    break;
                default:
                    convertFromJson = x => x.FromJson(dataType);
                    break;
            }

            // Site is non-null here because filtering kept only changes with a readable site.
            rows.Add(new AuditTrailProductionParametersHistoryGridDataRow
            {
                SiteId = parameterChange.Site.Id,
                Code = parameterChange.Site.Code,
                Description = parameterChange.Site.DescriptionText,
                ExtendedDescription = parameterChange.Site.ExtendedDescriptionText,
                Unit = unit?.DescriptionText,
                Field = NorrorelTranslateToken.FromCode(parameterChange.FieldName).TokenTranslatedValue,
                DataType = dataType,
                VisualOldValue = convertFromJson(parameterChange.OldValue),
                VisualNewValue = convertFromJson(parameterChange.NewValue)
            });
        }

        return rows;
    }

    /// <summary>
    /// Empty when the setting is off or permission is missing; an unknown field name throws.
    /// </summary>
    private List<AuditTrailAllergensHistoryGridDataRow> GetAllergenRows(List<AuditIngredientAllergenChange> allergenChanges)
    {
        var rows = new List<AuditTrailAllergensHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailAllergenValues || !HasAllergensFunctionPermission)
        {
            return rows;
        }

        foreach (var allergenChange in allergenChanges)
        {
            var allergen = allergenChange.Allergen;

            // The two enum fields are displayed as translated text, so they are typed as Text.
            var dataType = allergenChange.FieldName switch
            {
                "Field_Present" => NorrorelDataType.Text, // enum type
                "Field_Percentage" => NorrorelDataType.Numeric,
                "Field_Value" => NorrorelDataType.Numeric,
                "Field_CrossContamination" => NorrorelDataType.Text, // enum type
                "Field_MaxCcValue" => NorrorelDataType.Numeric,
                "Field_ParticulatePercentage" => NorrorelDataType.Numeric,
                "Field_ParticulateValueInGram" => NorrorelDataType.Numeric,
                _ => throw new ArgumentOutOfRangeException($"This field name {allergenChange.FieldName} is not supported in this context")
            };

            // Percentages are stored as fractions and multiplied by 100, for example 0.25 shows as
            // 25. Value and maximum cross-contamination value go through the weight converter, and
            // a null JSON value stays null through the nullable arithmetic.
            object GetVisualValue(string value)
            {
                return allergenChange.FieldName switch
                {
                    "Field_Present" => NorrorelEnum.GetByName<AllergenPresent>(value.FromJson<string>())?.TranslateToken.TokenTranslatedValue,
                    "Field_Percentage" => value.FromJson<double?>() * 100,
                    "Field_Value" => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    "Field_CrossContamination" => NorrorelEnum.GetByName<AllergenCrossContamination>(value.FromJson<string>())?.TranslateToken.TokenTranslatedValue,
                    "Field_MaxCcValue" => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    "Field_ParticulatePercentage" => value.FromJson<double?>() * 100,
                    "Field_ParticulateValueInGram" => value.FromJson<double?>() * Norrorel.Framework.Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR, // incoming value should be in kilogram
                    _ => value.FromJson(dataType)
                };
            }

            rows.Add(new AuditTrailAllergensHistoryGridDataRow
            {
                Code = allergen.Code,
                Description = allergen.DescriptionText,
                ExtendedDescription = allergen.ExtendedDescriptionText,
                Unit = allergen.Unit?.DescriptionText,
                Field = NorrorelTranslateToken.FromCode(allergenChange.FieldName).TokenTranslatedValue,
                DataType = dataType,
                VisualOldValue = GetVisualValue(allergenChange.OldValue),
                VisualNewValue = GetVisualValue(allergenChange.NewValue),
            });
        }

        return rows;
    }

    /// <summary>
    /// Only Field_Status is supported; any other field name throws.
    /// </summary>
    private List<AuditTrailClaimsHistoryGridDataRow> GetClaimRows(List<AuditIngredientClaimChange> claimChanges)
    {
        var rows = new List<AuditTrailClaimsHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailClaimValues || !HasClaimsFunctionPermission)
        {
            return rows;
        }

        foreach (var claimChange in claimChanges)
        {
            var claim = claimChange.Claim;

            var dataType = claimChange.FieldName switch
            {
                "Field_Status" => NorrorelDataType.Text, // enum type
                _ => throw new ArgumentOutOfRangeException($"This field name {claimChange.FieldName} is not supported in this context")
            };

            // The status is translated from its enum name; a name that matches no enum value gives
            // null.
            object GetVisualValue(string value)
            {
                return claimChange.FieldName switch
                {
                    "Field_Status" => NorrorelEnum.GetByName<BestmixClaimStatus>(value.FromJson<string>())?.TranslateToken.TokenTranslatedValue,
                    _ => value.FromJson(dataType)
                };
            }

            rows.Add(new AuditTrailClaimsHistoryGridDataRow
            {
                Code = claim.Code,
                Description = claim.DescriptionText,
                ExtendedDescription = claim.ExtendedDescriptionText,
                Field = NorrorelTranslateToken.FromCode(claimChange.FieldName).TokenTranslatedValue,
                DataType = dataType,
                VisualOldValue = GetVisualValue(claimChange.OldValue),
                VisualNewValue = GetVisualValue(claimChange.NewValue),
            });
        }

        return rows;
    }

    /// <summary>
    /// Empty when the setting is off or permission is missing.
    /// </summary>
    private List<AuditTrailDeclarationHistoryGridDataRow> GetDeclarationRows(List<AuditIngredientDeclarationChange> declarationChanges)
    {
        var rows = new List<AuditTrailDeclarationHistoryGridDataRow>();

        if (!_applicationSettings.IngredientAuditTrailDeclarationValues || !HasDeclarationFunctionPermission)
        {
            return rows;
        }

        // Categories are indexed by id once per call; ToDictionary throws if the cache holds
        // duplicate ids.
        var declarationCategoriesById = ApiClient.ListObjectCache.Get<ListDeclarationCategory>().ToDictionary(x => x.Id);

        // With no parameter, the field code is translated; with a parameter, its description is
        // used instead.
        string GetFieldName(string fieldName, ListParameter z)
        {
            // Only the single checker changes have a parameter name as field name.
            return z == null ? NorrorelTranslateToken.FromCode(fieldName).TokenTranslatedValue : z.DescriptionOrNoDescription;
        }

        // Returns an empty string for changes without a declaration ingredient.
        string GetDeclarationMethodDescription(AuditIngredientDeclarationChange ag)
        {
            if (!ag.DeclarationIngredientId.HasValue)
            {
                return string.Empty;
            }

            return ag.DeclarationMethod?.DescriptionOrNoDescription ?? (string)BestmixToken.Field_DefaultDeclarationMethod; // null means default declaration method
        }

        foreach (var declarationChange in declarationChanges)
        {
            var set = declarationChange.DeclarationSet;
            _ = declarationChange.DeclarationMethod;
            var ingredient = declarationChange.DeclarationIngredient;
            var parameter = declarationChange.Parameter;

            var dataType = declarationChange.ParameterId.HasValue // if id set, it's a field list
                ? NorrorelDataType.Text // text contains a list of parameter list item descriptions
                : declarationChange.FieldName switch
                {
                    "Field_RehydrationFactor" => NorrorelDataType.Numeric,
                    "Field_RehydrationFactorQuidRule" => NorrorelDataType.Numeric,
                    "Field_Percentage" => NorrorelDataType.Numeric,
                    "Field_Category" => NorrorelDataType.Text, // int to list object
                    "Field_ProcessingAid" => NorrorelDataType.Bool,
                    "Field_Allergens" => NorrorelDataType.Text, // int[] to list object
                    "Field_Origins" => NorrorelDataType.Text, // int[] to list
                    "Field_Addenda" => NorrorelDataType.Text, // int[] to list
                    null => NorrorelDataType.Text,
                    _ => throw new ArgumentOutOfRangeException($"This field name {declarationChange.FieldName} is not supported in this context")
                };

            // Parameter changes become a joined list of list-value names. Rehydration factor is
            // multiplied by 100, and a category id resolves to its description, with a missing id
            // or missing category giving an empty string.
            object GetVisualValue(string value)
            {
                return declarationChange.ParameterId.HasValue
                    ? GetParameterValuesList(value, parameter)
                    : declarationChange.FieldName switch
                    {
                        "Field_RehydrationFactor" => value.FromJson<double?>() * 100,
                        "Field_RehydrationFactorQuidRule" => value.FromJson<double?>(),
                        "Field_Percentage" => value.FromJson<double?>(),
                        "Field_Category" => declarationCategoriesById.GetValueForKey(value.FromJson<int?>() ?? -1)?.DescriptionOrNoDescription ?? string.Empty,
                        "Field_Allergens" => GetEntityDescriptionList<ListAllergen>(value),
                        "Field_Origins" => GetEntityDescriptionList<ListOrigin>(value),
                        "Field_Addenda" => GetEntityDescriptionList<ListLibrary>(value),
                        null => null,
                        _ => value.FromJson(dataType)
                    };
            }

            // Returns an empty string unless the parameter is a field list. Codes match
            // case-insensitively and unknown codes are dropped; for example ["a","B"] with a as
            // Red and B as Blue gives "Red, Blue".
            object GetParameterValuesList(string value, ListParameter listParameter)
            {
                if (listParameter?.IsFieldList != true)
                {
                    return string.Empty;
                }

                // ToDictionary throws if two list values share a code that differs only in case.
                var parameterListValuesByCode = listParameter.ListValues.ToDictionary(x => x.Code, x => x, StringComparer.OrdinalIgnoreCase);
                var values = (value.FromJson<List<string>>() ?? new List<string>()).Select(x => parameterListValuesByCode.GetValueForKey(x))
                                                                       .OfType<ParameterListValue>()
                                                                       .Select(x => x.DisplayValue);
                return string.Join(", ", values);
            }

            rows.Add(new AuditTrailDeclarationHistoryGridDataRow
            {
                DeclarationSetDescription = set?.DescriptionOrNoDescription,
                DeclarationMethodDescription = GetDeclarationMethodDescription(declarationChange),
                DeclarationIngredientCode = ingredient?.Code,
                DeclarationIngredientDescription = ingredient?.DescriptionOrNoDescription,
                DeclarationIngredientENumber = ingredient?.Enumber,
                DeclarationIngredientType = ingredient?.TypeName,
                Field = GetFieldName(declarationChange.FieldName, parameter),
                DataType = dataType,
                VisualOldValue = GetVisualValue(declarationChange.OldValue),
                VisualNewValue = GetVisualValue(declarationChange.NewValue),
                Action = declarationChange.ActionName,
            });
        }

        return rows;
    }

    /// <summary>
    /// Reads a JSON int array of ids and resolves each through the cache, dropping ids with no
    /// cached object; for example [3,7] with 7 missing gives only the description of 3. A null
    /// array gives an empty string.
    /// </summary>
    private string GetEntityDescriptionList<TListObject>(string value) where TListObject : class, IListObject, IHasDescription
    {
        var values = (value.FromJson<List<int>>() ?? new List<int>())
                        .Select(x => ApiClient.ListObjectCache.Get<TListObject>(x)?.DescriptionOrNoDescription)
                        .Where(x => x != null);

        return string.Join(", ", values);
    }

    /// <summary>
    /// Rolls the ingredient back to the state of the selected record after confirmation and, when
    /// configured, a reason.
    /// </summary>
    public async Task Restore()
    {
        if (_auditRecordDetailScreen is null)
        {
            return;
        }

        // The question defaults to No, and a null answer counts as No.
        if (!DialogProvider.ShowMessageBox(
            this,
            BestmixToken.MsgBox_AudiTrailRestoreWarning.WithParamsToLower(BestmixDomainType.Ingredient.Name, GetAuditRecordDate(_auditRecordDetailScreen)),
            NorrorelTranslateToken.UILabel_AuditTrail,
            MsgBoxButton.YesNo,
            MsgBoxImage.Question,
            defaultButton: MsgBoxResult.No) ?? false)
        {
            return;
        }

        // The reason stays empty unless the setting asks for one; then it is prefilled with a
        // restore text naming the date, and the user can edit it in the dialog.
        var reasonForChange = new AuditTrailReasonForChange();

        if (_applicationSettings.IngredientAuditTrailAskReasonForChange)
        {
            reasonForChange.ReasonForChange = (string)BestmixToken.UILabel_AuditTrailRestore.WithParams(GetAuditRecordDate(_auditRecordDetailScreen));
            var isCancelled = !await AskReasonForChange(reasonForChange);

            if (isCancelled)
            {
                return;
            }
        }

        FunctionResponse response;

        using (new BusyIndicator(this))
        {
            // The restore runs inside a new ingredient session opened just for it, and the same
            // stop-and-start pair runs after the call, leaving a new session open for the
            // ingredient.
            await _auditSessionHelper.StopSession(); // Stop the audit session when active
            await _auditSessionHelper.StartIngredientSession([_ingredientId]); // And start a new one for this restore

            // The server receives the selected record's UTC ModifiedOn as the point to restore to.
            response = await ExecuteFunction(ApiFunction.RestoreIngredient, new Ingredient(), new RestoreIngredientArg
            {
                IngredientId = _ingredientId,
                RestoreDateTime = _auditRecordDetailScreen.ModifiedOn,
                ReasonForChange = reasonForChange.ReasonForChange
            });

            await _auditSessionHelper.StopSession();
            await _auditSessionHelper.StartIngredientSession([_ingredientId]);
        }

        // The dialog closes with true only on success; on failure it stays open.
        if (response.Success)
        {
            await CloseDialog(true);
        }
    }

    /// <summary>
    /// Returns false at the first change whose object lacks update permission, and true for an
    /// empty list. Overlay sites and customers other than -1 need Full permission; declaration
    /// changes are checked only on their set. Null objects never fail the check, since the patterns
    /// require a non-null object.
    /// </summary>
    public bool CheckUpdatePermissions(List<AuditRecord<AuditIngredientChanges>> auditRecords)
    {
        foreach (var auditRecord in auditRecords)
        {
            if (auditRecord.Changes.IngredientAnalysis.FirstOrDefault(x => x.Nutrient is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientOverlayAnalysis.FirstOrDefault(x => x.Nutrient is { HasUpdatePermission: false } || (x.SiteId != -1 && !HasPermissionsIngredientSiteOverlay(x.Site, EntityPermission.Full)) || (x.CustomerId != -1 && !HasPermissionsIngredientCustomerOverlay(x.Customer, EntityPermission.Full))) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientParameters.FirstOrDefault(x => x.Parameter is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientAllergens.FirstOrDefault(x => x.Allergen is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientProductionProperties.FirstOrDefault(x => x.Site is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientClaims.FirstOrDefault(x => x.Claim is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
            if (auditRecord.Changes.IngredientDeclaration.FirstOrDefault(x => x.DeclarationSet is { HasUpdatePermission: false }) != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Shows the reason dialog over this one, with the given reason object; returns false when that
    /// dialog does not return true.
    /// </summary>
    public async Task<bool> AskReasonForChange(AuditTrailReasonForChange reasonForChange)
    {
        var reasonForChangeViewModel = new ReasonForChangeViewModel(reasonForChange);

        if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Closes the dialog with false and reports false.
    /// </summary>
    public override Task<bool> Confirm()
    {
        CloseDialog(false);

        return Task.FromResult(false);
    }

    /// <summary>
    /// Fetches every audit record of the ingredient by id; filtering happens later in ApplyFilters.
    /// </summary>
    private async Task GetAuditRecords()
    {
        _auditRecords = await ApiClient.ExecuteFunction<List<AuditRecord<AuditIngredientChanges>>>(ApiFunction.GetAuditRecordsForIngredient, new FunctionArgument().WithInt(_ingredientId), BestmixDomainType.Ingredient);
    }

    private async Task GetParameterValueHelper()
    {
        // Builds the helper GetParameterRows uses to turn parameter values into display values.
        _parameterValueHelper = await ParameterValueHelperFactory.Create(new BestmixSharedBusinessServices(SharedBusinessServices));
    }

    private async Task GetUnitNutrientConverter()
    {
        // The converter is built for the unit system of the current working data set.
        var unitSystemId = new WorkingDataSet(ClientContext).UnitSystemId;
        _unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices), unitSystemId);
    }

    private async Task GetWeightOrVolumeOrOtherConverter()
    {
        // Builds the converter GetAllergenRows uses for allergen values and maximum
        // cross-contamination values.
        var unitWeightOrVolumeOrOtherConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
        _unitConverterWeight = unitWeightOrVolumeOrOtherConverter;
    }
}

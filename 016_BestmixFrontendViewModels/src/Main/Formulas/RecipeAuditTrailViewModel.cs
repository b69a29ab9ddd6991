/*
 * Holds the state of a dialog view model that shows a recipe's audit trail. That state covers
 * permission flags, display tokens, a filter form, one grid context per recipe detail section, one
 * visibility flag per section navigation entry, and private caches of audit records and
 * per-section grid rows. Every settable property follows one pattern: compare the new value with
 * the backing field, return if they match, otherwise store it and raise OnPropertyChanged so bound
 * views refresh. The record caches, row lists and helpers are private, so only code inside this
 * class can fill or read them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
    /// <summary>
    /// Each flag asks Permissions again on every read, because these are expression-bodied getters
    /// with no backing field. No change notification is raised for them, so a binding sees a
    /// changed permission only when it reads the property again.
    /// </summary>
    public bool HasCompositionPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Composition);
    public bool HasConsolidatedCompositionPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_ConsComposition);
    public bool HasExternalConstraintsPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_ExternalConstraints);
    public bool HasParametersPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Parameters);
    public bool HasSwingPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Swing);
    public bool HasRecipeDeclarationPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Declaration);
    /// <summary>
    /// This flag checks a RecipeFunction permission, while the other permission flags here each
    /// check a RecipeEdit_Tab permission.
    /// </summary>
    public bool HasProductionParametersPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ProductionParameters);
    public bool HasAllergensFunctionPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Allergens);
    public bool HasClaimsFunctionPermission => Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_Claims);
    
    // #### Permissions End ####
    
    // #### Translation Tokens Start ####
    public NorrorelTranslateToken FilterDisplayToken => NorrorelTranslateToken.Filter;
    /// <summary>
    /// FilterDisplayToken and HistoryDisplayToken return the same token on every read and have no
    /// setter, so no view ever gets a change notice for them.
    /// </summary>
    public NorrorelTranslateToken HistoryDisplayToken => BestmixToken.UiLabel_History;
    
    /// <summary>
    /// Backing field for the heading token of the details area; it starts as the type's default
    /// value until the class assigns one.
    /// </summary>
    private NorrorelTranslateToken _detailsDisplayToken;
    
    public NorrorelTranslateToken DetailsDisplayToken
    {
        get => _detailsDisplayToken;
        // The setter is private, so only this class can change the details heading; outside code
        // can only read and bind to it.
        private set
        {
            // Static object.Equals returns true when both sides are null, or when the stored
            // token's own Equals reports a match. Assigning an equal token therefore raises no
            // notification and leaves bindings untouched.
            if (Equals(_detailsDisplayToken, value))
                return;
            _detailsDisplayToken = value;
            OnPropertyChanged();
        }
    }
    // #### Translation Tokens End ####
    
    
    public override NorrorelImage Image => NorrorelImage.AuditTrail;
    
    /// <summary>
    /// Backing field for the filter form built over AuditTrailFilters; unlike the details token,
    /// its property has a public setter.
    /// </summary>
    private NorrorelFormContext<AuditTrailFilters> _filterFormContext;

    public NorrorelFormContext<AuditTrailFilters> FilterFormContext
    {
        get => _filterFormContext;
        set
        {
            // A new form context raises a notification unless object.Equals reports it equal to
            // the current one. With no Equals override on the context, a different instance always
            // counts as a change.
            if (Equals(_filterFormContext, value))
                return;
            _filterFormContext = value;
            OnPropertyChanged();
        }
    }
    
    // #### Grids Start ####
    private INorrorelGridContext _detailViewGeneralInformationGridContext;

    /// <summary>
    /// Every grid context below is held through the INorrorelGridContext interface and uses the
    /// same guarded setter. Replacing a context with another instance notifies the view unless that
    /// instance's Equals reports the two equal. Setting null when the field is already null does
    /// nothing.
    /// </summary>
    public INorrorelGridContext DetailViewGeneralInformationGridContext
    {
        get => _detailViewGeneralInformationGridContext;
        set
        {
            if (Equals(_detailViewGeneralInformationGridContext, value))
                return;
            _detailViewGeneralInformationGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewMaterialConstraintsGridContext;

    public INorrorelGridContext DetailViewMaterialConstraintsGridContext
    {
        get => _detailViewMaterialConstraintsGridContext;
        set
        {
            if (Equals(_detailViewMaterialConstraintsGridContext, value))
                return;
            _detailViewMaterialConstraintsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewMainMaterialConstraintsGridContext;

    public INorrorelGridContext DetailViewMainMaterialConstraintsGridContext
    {
        get => _detailViewMainMaterialConstraintsGridContext;
        set
        {
            if (Equals(_detailViewMainMaterialConstraintsGridContext, value))
                return;
            _detailViewMainMaterialConstraintsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewConsolidatedMaterialConstraintsGridContext;

    public INorrorelGridContext DetailViewConsolidatedMaterialConstraintsGridContext
    {
        get => _detailViewConsolidatedMaterialConstraintsGridContext;
        set
        {
            if (Equals(_detailViewConsolidatedMaterialConstraintsGridContext, value))
                return;
            _detailViewConsolidatedMaterialConstraintsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewExtraMaterialConstraintsGridContext;

    public INorrorelGridContext DetailViewExtraMaterialConstraintsGridContext
    {
        get => _detailViewExtraMaterialConstraintsGridContext;
        set
        {
            if (Equals(_detailViewExtraMaterialConstraintsGridContext, value))
                return;
            _detailViewExtraMaterialConstraintsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewAnalysisGridContext;

    public INorrorelGridContext DetailViewAnalysisGridContext
    {
        get => _detailViewAnalysisGridContext;
        set
        {
            if (Equals(_detailViewAnalysisGridContext, value))
                return;
            _detailViewAnalysisGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewNutrientConstraintsGridContext;

    public INorrorelGridContext DetailViewNutrientConstraintsGridContext
    {
        get => _detailViewNutrientConstraintsGridContext;
        set
        {
            if (Equals(_detailViewNutrientConstraintsGridContext, value))
                return;
            _detailViewNutrientConstraintsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewParametersGridContext;

    public INorrorelGridContext DetailViewParametersGridContext
    {
        get => _detailViewParametersGridContext;
        set
        {
            if (Equals(_detailViewParametersGridContext, value))
                return;
            _detailViewParametersGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewParameterSettingsGridContext;

    public INorrorelGridContext DetailViewParameterSettingsGridContext
    {
        get => _detailViewParameterSettingsGridContext;
        set
        {
            if (Equals(_detailViewParameterSettingsGridContext, value))
                return;
            _detailViewParameterSettingsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewSwingGridContext;

    public INorrorelGridContext DetailViewSwingGridContext
    {
        get => _detailViewSwingGridContext;
        set
        {
            if (Equals(_detailViewSwingGridContext, value))
                return;
            _detailViewSwingGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewRecipeDeclarationGridContext;

    public INorrorelGridContext DetailViewRecipeDeclarationGridContext
    {
        get => _detailViewRecipeDeclarationGridContext;
        set
        {
            if (Equals(_detailViewRecipeDeclarationGridContext, value))
                return;
            _detailViewRecipeDeclarationGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewListOfIngredientsGridContext;

    public INorrorelGridContext DetailViewListOfIngredientsGridContext
    {
        get => _detailViewListOfIngredientsGridContext;
        set
        {
            if (Equals(_detailViewListOfIngredientsGridContext, value))
                return;
            _detailViewListOfIngredientsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewProductionParametersGridContext;

    public INorrorelGridContext DetailViewProductionParametersGridContext
    {
        get => _detailViewProductionParametersGridContext;
        set
        {
            if (Equals(_detailViewProductionParametersGridContext, value))
                return;
            _detailViewProductionParametersGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewAllergensGridContext;
    /// <summary>
    /// Same guarded setter as the other grid contexts; the field starts null, so the first non-null
    /// assignment always notifies.
    /// </summary>
    public INorrorelGridContext DetailViewAllergensGridContext
    {
        get => _detailViewAllergensGridContext;
        set
        {
            if (Equals(_detailViewAllergensGridContext, value))
                return;
            _detailViewAllergensGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext _detailViewCompositionGridContext;

    public INorrorelGridContext DetailViewCompositionGridContext
    {
        get => _detailViewCompositionGridContext;
        set
        {
            if (Equals(_detailViewCompositionGridContext, value))
                return;
            _detailViewCompositionGridContext = value;
            OnPropertyChanged();
        }
    }


    private INorrorelGridContext _detailViewClaimsGridContext;
    /// <summary>
    /// Same guarded setter pattern; the matching row list for this grid is _claimsGridData.
    /// </summary>
    public INorrorelGridContext DetailViewClaimsGridContext
    {
        get => _detailViewClaimsGridContext;
        set
        {
            if (Equals(_detailViewClaimsGridContext, value))
                return;
            _detailViewClaimsGridContext = value;
            OnPropertyChanged();
        }
    }

    
    /// <summary>
    /// Not readonly, unlike the recipe and the helper fields below it, so it can be assigned after
    /// construction.
    /// </summary>
    private RecipeAuditTrailRowHelper _rowHelper;

    /// <summary>
    /// Full list of audit records for the recipe, each typed with AuditRecipeChanges as its
    /// payload.
    /// </summary>
    private List<AuditRecord<AuditRecipeChanges>> _auditRecords;
    /// <summary>
    /// Each named tuple keeps a history entry next to the audit record it belongs to, so code can
    /// reach the full record from a history entry without searching _auditRecords.
    /// </summary>
    private List<(AuditTrailHistoryEntry HistoryRecord, AuditRecord<AuditRecipeChanges> AuditRecord)> _filteredAuditRecords;
    /// <summary>
    /// Readonly, so this reference can only be set in a constructor or initializer, but the recipe
    /// object it points to can still be changed through it.
    /// </summary>
    private readonly Recipe _recipe;
    /// <summary>
    /// Readonly helper; like _recipe, it can only be assigned during construction.
    /// </summary>
    private readonly FormulaTranslatedEnumHelper _translatedEnumHelper;
    private readonly RecipeSwingVisualValueHelper _swingVisualValueHelper;
    
    /// <summary>
    /// Two-level lookup, with an int outer key (named as a set id) and an int inner key, ending in
    /// a list of declaration values. A value can only be reached when both keys are present.
    /// </summary>
    private Dictionary<int, Dictionary<int, List<Domain.Blobs.IngredientDeclarationValue>>> _declarationSetDataBySetId;
    private AuditTrailListOfIngredientsRelatedData _listOfIngredientsRelatedData;
    /// <summary>
    /// Nullable, so null means no value is held, which is distinct from a period of 0.
    /// </summary>
    private int? _wdsSwingPeriod;
    /// <summary>
    /// Readonly reference to the application settings, assigned only during construction.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    // #### Grids End ####

    
    private string _reasonForChange;

    public string ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            // Ordinal comparison matches character by character with no culture or case folding.
            // For example, "abc" to "ABC" counts as a change and notifies. Null and the empty
            // string are also not equal, so switching between them notifies too.
            if (string.Equals(_reasonForChange, value, StringComparison.Ordinal))
                return;
            _reasonForChange = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The initializer sets false, and a get-only auto-property can only be reassigned inside a
    /// constructor, so views never receive a change notice for it.
    /// </summary>
    public bool ShowReasonForChange { get; } = false;


    private string _copiedFromHeader;
    /// <summary>
    /// Uses the same ordinal comparison as ReasonForChange, so a change in case alone still raises
    /// a notification.
    /// </summary>
    public string CopiedFromHeader
    {
        get => _copiedFromHeader;
        set
        {
            if (string.Equals(_copiedFromHeader, value, StringComparison.Ordinal))
                return;
            _copiedFromHeader = value;
            OnPropertyChanged();
        }
    }

    private bool _showCopiedFromHeader;
    /// <summary>
    /// Public setter, unlike the navigation flags below, so code outside this class can show or
    /// hide the copied-from header.
    /// </summary>
    public bool ShowCopiedFromHeader
    {
        get => _showCopiedFromHeader;
        set
        {
            if (_showCopiedFromHeader == value)
                return;
            _showCopiedFromHeader = value;
            OnPropertyChanged();
        }
    }


    private bool _showGeneralInformationNavigation;
    /// <summary>
    /// Each navigation flag has a private setter, so only this class decides which section entries
    /// are visible. Every flag starts false, and a notification is raised only when the value
    /// actually flips.
    /// </summary>
    public bool ShowGeneralInformationNavigation 
    { 
        get => _showGeneralInformationNavigation; 
        private set { if (_showGeneralInformationNavigation != value) { _showGeneralInformationNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showMaterialConstraintsNavigation;
    public bool ShowMaterialConstraintsNavigation 
    { 
        get => _showMaterialConstraintsNavigation; 
        // Same private guarded setter as the other navigation flags; assigning the current value
        // again raises nothing.
        private set { if (_showMaterialConstraintsNavigation != value) { _showMaterialConstraintsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showMainMaterialConstraintsNavigation;
    public bool ShowMainMaterialConstraintsNavigation 
    { 
        get => _showMainMaterialConstraintsNavigation; 
        private set { if (_showMainMaterialConstraintsNavigation != value) { _showMainMaterialConstraintsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showConsolidatedMaterialConstraintsNavigation;
    public bool ShowConsolidatedMaterialConstraintsNavigation 
    { 
        get => _showConsolidatedMaterialConstraintsNavigation; 
        private set { if (_showConsolidatedMaterialConstraintsNavigation != value) { _showConsolidatedMaterialConstraintsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showExtraMaterialConstraintsNavigation;
    public bool ShowExtraMaterialConstraintsNavigation 
    { 
        get => _showExtraMaterialConstraintsNavigation; 
        private set { if (_showExtraMaterialConstraintsNavigation != value) { _showExtraMaterialConstraintsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showAnalysisNavigation;
    public bool ShowAnalysisNavigation 
    { 
        get => _showAnalysisNavigation; 
        private set { if (_showAnalysisNavigation != value) { _showAnalysisNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showNutrientConstraintsNavigation;
    public bool ShowNutrientConstraintsNavigation 
    { 
        get => _showNutrientConstraintsNavigation; 
        private set { if (_showNutrientConstraintsNavigation != value) { _showNutrientConstraintsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showParametersNavigation;
    public bool ShowParametersNavigation 
    { 
        get => _showParametersNavigation; 
        private set { if (_showParametersNavigation != value) { _showParametersNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showParameterSettingsNavigation;
    public bool ShowParameterSettingsNavigation 
    { 
        get => _showParameterSettingsNavigation; 
        private set { if (_showParameterSettingsNavigation != value) { _showParameterSettingsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showSwingNavigation;
    public bool ShowSwingNavigation 
    { 
        get => _showSwingNavigation; 
        private set { if (_showSwingNavigation != value) { _showSwingNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showRecipeDeclarationNavigation;
    public bool ShowRecipeDeclarationNavigation 
    { 
        get => _showRecipeDeclarationNavigation; 
        private set { if (_showRecipeDeclarationNavigation != value) { _showRecipeDeclarationNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showListOfIngredientsNavigation;
    public bool ShowListOfIngredientsNavigation 
    { 
        get => _showListOfIngredientsNavigation; 
        private set { if (_showListOfIngredientsNavigation != value) { _showListOfIngredientsNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showProductionParametersNavigation;
    public bool ShowProductionParametersNavigation 
    { 
        get => _showProductionParametersNavigation; 
        private set { if (_showProductionParametersNavigation != value) { _showProductionParametersNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showAllergenNavigation;
    public bool ShowAllergenNavigation 
    { 
        get => _showAllergenNavigation; 
        private set { if (_showAllergenNavigation != value) { _showAllergenNavigation = value; OnPropertyChanged(); } } 
    }
    
    private bool _showCompositionNavigation;
    public bool ShowCompositionNavigation 
    { 
        get => _showCompositionNavigation; 
        private set { if (_showCompositionNavigation != value) { _showCompositionNavigation = value; OnPropertyChanged(); } } 
    }
    
    /// <summary>
    /// Starts at 50 and is not readonly, so the class can change it at run time.
    /// </summary>
    private int _historyPreviousRecordLimit = 50;
    /// <summary>
    /// Starts false, as every bool field does by default.
    /// </summary>
    private bool _noMoreHistoryRecords;
    
    /// <summary>
    /// Stored apart from FilterFormContext, so it keeps its own AuditTrailFilters instance whatever
    /// the form holds.
    /// </summary>
    private AuditTrailFilters _defaultFilter;
    /// <summary>
    /// Field is spelled _audtiTrailHistoryViewModel, and any code that uses it must use that exact
    /// spelling.
    /// </summary>
    private AuditTrailHistoryViewModel _audtiTrailHistoryViewModel;

    /// <summary>
    /// One private row list per detail section, each typed to that section's history row class.
    /// Every list starts null, so code that reads one must handle null until it has been assigned.
    /// </summary>
    private List<AuditTrailGeneralInformationHistoryGridDataRow> _generalInformationGridData;
    private List<AuditTrailMaterialConstraintsHistoryGridDataRow> _materialConstraintsGridData;
    private List<AuditTrailMainMaterialConstraintsHistoryGridDataRow> _mainMaterialConstraintsGridData;
    private List<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow> _consolidatedMaterialConstraintsGridData;
    private List<AuditTrailExtraMaterialConstraintsHistoryGridDataRow> _extraMaterialConstraintsGridData;
    private List<AuditTrailRecipeAnalysisHistoryGridDataRow> _analysisGridData;
    private List<AuditTrailNutrientConstraintsHistoryGridDataRow> _nutrientConstraintsGridData;
    private List<AuditTrailParametersHistoryGridDataRow> _parametersGridData;
    private List<AuditTrailParameterSettingsHistoryGridDataRow> _parameterSettingsGridData;
    private List<AuditTrailSwingHistoryGridDataRow> _swingGridData;
    /// <summary>
    /// Named _allergensHistoryGridData, while the other row lists use the plain section name
    /// followed by GridData.
    /// </summary>
    private List<AuditTrailAllergensHistoryGridDataRow> _allergensHistoryGridData;
    private List<AuditTrailRecipeDeclarationHistoryGridDataRow> _recipeDeclarationGridData;
    private List<AuditTrailRecipeListOfIngredientsHistoryGridDataRow> _recipeListOfIngredientsGridData;
    private List<AuditTrailProductionParametersHistoryGridDataRow> _productionParametersGridData;
    private List<AuditTrailRecipeCompositionHistoryGridDataRow> _recipeCompositionGridData;
    /// <summary>
    /// Row list for the claims section, paired by name with DetailViewClaimsGridContext.
    /// </summary>
    private List<AuditTrailClaimsHistoryGridDataRow> _claimsGridData;
    
    /// <summary>
    /// Plain bool that starts false and has no change notification, so views cannot bind to it.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Extra INorrorelFilter held next to FilterFormContext; it starts null until the class assigns
    /// one.
    /// </summary>
    private INorrorelFilter _additionalFilter;
}

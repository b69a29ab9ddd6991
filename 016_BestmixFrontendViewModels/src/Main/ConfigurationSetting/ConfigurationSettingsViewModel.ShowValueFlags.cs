/*
 * Holds the bindable view state of the configuration settings editor: flags, filters and grid
 * contexts whose setters raise PropertyChanged only when the value actually differs, plus
 * read-only properties computed from them. Some base flags, such as
 * RecursiveUpdateSettingsVisible, RecursiveUpdatePostProcessingRequired and the ingredient print
 * flags, also announce the computed properties that read them, so bound controls refresh both. The
 * ...FromWizard and ...Required properties combine a flag with IsOpenedFromWizard, which the
 * wizard constructor sets to true. RebuildGrids and HasGridChanges act only for the
 * label-selection batch composed type, comparing the current label settings with the
 * InitialLabelSettings snapshot.
 */
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Initial LabelDefinitions used for comparison
    /// </summary>
    public RecipeLabelSettingsValueCollection InitialLabelSettings { get; } =
        new();

    #region Recursive parameters and bool methods

    private bool _recursiveUpdatePostProcessingRequired;
    /// <summary>
    /// Marks that post-processing must run as part of a recursive update; two computed properties
    /// read it, so the setter notifies them as well as itself.
    /// </summary>
    public bool RecursiveUpdatePostProcessingRequired
    {
        get => _recursiveUpdatePostProcessingRequired;

        set
        {
            // Equal values return early, so bindings get no notification and no dependent property
            // is re-announced when nothing changed; every setter in this class follows the same
            // guard.
            if (_recursiveUpdatePostProcessingRequired == value)
            {
                return;
            }

            _recursiveUpdatePostProcessingRequired = value;
            // RecursiveUpdatePostProcessingRequiredFromWizard and
            // RecursiveUpdatePostProcessingVisible have no backing field and are recomputed on
            // read, so they must be announced here or bound controls keep their old value.
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingRequiredFromWizard));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingVisible));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingRequired));
        }
    }

    public bool UpdateIngredientPricelistRequiredFromWizard
    {
        // True only in wizard mode with the flag set; outside the wizard it is false whatever
        // UpdateIngredientPricelistRequired holds.
        get => IsOpenedFromWizard && UpdateIngredientPricelistRequired;
    }

    public bool RecursiveUpdateRecalculateRecipePricesRequiredFromWizard
    {
        // Same wizard gating as above: for example, IsOpenedFromWizard false and the flag true
        // gives false.
        get => IsOpenedFromWizard && RecursiveUpdateRecalculateRecipePricesRequired;
    }

    public bool RecursiveUpdatePostProcessingRequiredFromWizard
    {
        // Raised by the RecursiveUpdatePostProcessingRequired setter, so it refreshes when that
        // flag changes.
        get => IsOpenedFromWizard && RecursiveUpdatePostProcessingRequired;
    }

    public bool RecursiveUpdatePostProcessingVisible
    {
        // The option is shown only when the whole recursive-update section is visible and
        // post-processing is required; either flag false hides it.
        get => RecursiveUpdateSettingsVisible && RecursiveUpdatePostProcessingRequired;
    }

    private bool _updateAnalysisFieldsRequired;
    /// <summary>
    /// Like RecursiveUpdatePostProcessingRequired, this flag feeds a computed visibility property,
    /// which its setter re-announces.
    /// </summary>
    public bool UpdateAnalysisFieldsRequired
    {
        get => _updateAnalysisFieldsRequired;

        set
        {
            if (_updateAnalysisFieldsRequired == value)
            {
                return;
            }

            _updateAnalysisFieldsRequired = value;
            OnPropertyChanged(nameof(UpdateAnalysisFieldsVisible));
            OnPropertyChanged(nameof(UpdateAnalysisFieldsRequired));
        }
    }

    public bool UpdateAnalysisFieldsVisible
    {
        // Same rule as the post-processing visibility: false whenever the recursive-update section
        // is hidden.
        get => RecursiveUpdateSettingsVisible && UpdateAnalysisFieldsRequired;
    }

    private bool _recursiveUpdateSettingsVisible;
    /// <summary>
    /// Master switch for the recursive-update section; several visibility properties are computed
    /// from it.
    /// </summary>
    public bool RecursiveUpdateSettingsVisible
    {
        get => _recursiveUpdateSettingsVisible;

        set
        {
            if (_recursiveUpdateSettingsVisible == value)
            {
                return;
            }

            // The new value is stored before any notification so that handlers reading the
            // computed properties already see it.
            _recursiveUpdateSettingsVisible = value;
            // Each dependent visibility property is announced, because they hold no state of their
            // own and bindings would otherwise not re-read them.
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesVisible));
            OnPropertyChanged(nameof(UpdateIngredientPriceListVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceVisible));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingVisible));
            OnPropertyChanged(nameof(UpdateAnalysisFieldsVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSettingsVisible));
        }
    }

    #endregion

    private bool _updateRecipeForSubstitutionEnabled;
    public bool UpdateRecipeForSubstitutionEnabled
    {
        get => _updateRecipeForSubstitutionEnabled;

        set
        {
            if (_updateRecipeForSubstitutionEnabled == value)
            {
                return;
            }

            _updateRecipeForSubstitutionEnabled = value;
            OnPropertyChanged(nameof(UpdateRecipeForSubstitutionEnabled));
        }
    }

    private NorrorelFilter<ListIngredientPricelist> _updateIngredientPricelistsFilter;
    public NorrorelFilter<ListIngredientPricelist> UpdateIngredientPricelistsFilter
    {
        get => _updateIngredientPricelistsFilter;

        set
        {
            // The static object.Equals handles null on either side and defers to the filter's own
            // Equals, so assigning an equal filter raises no notification.
            if (Equals(_updateIngredientPricelistsFilter, value))
            {
                return;
            }

            _updateIngredientPricelistsFilter = value;
            OnPropertyChanged(nameof(UpdateIngredientPricelistsFilter));
        }
    }

    private bool _areMultiplePricelistsVisible;
    public bool AreMultiplePricelistsVisible
    {
        get => _areMultiplePricelistsVisible;

        set
        {
            if (_areMultiplePricelistsVisible == value)
            {
                return;
            }

            _areMultiplePricelistsVisible = value;
            OnPropertyChanged(nameof(AreMultiplePricelistsVisible));
        }
    }

    /// <summary>
    /// Starts with a fresh instance, so bindings find an object before any other one is assigned.
    /// </summary>
    private SharedProductTagsViewModelHelper _sharedProductTags =
        new();

    public SharedProductTagsViewModelHelper SharedProductTags
    {
        get => _sharedProductTags;

        set
        {
            if (Equals(_sharedProductTags, value))
            {
                return;
            }

            _sharedProductTags = value;
            OnPropertyChanged(nameof(SharedProductTags));
        }
    }

    private bool _showSiteAnalysisValuesExport;
    public bool ShowSiteAnalysisValuesExport
    {
        get => _showSiteAnalysisValuesExport;

        set
        {
            if (_showSiteAnalysisValuesExport == value)
            {
                return;
            }

            _showSiteAnalysisValuesExport = value;
            OnPropertyChanged(nameof(ShowSiteAnalysisValuesExport));
        }
    }

    private bool _showCustomerAnalysisValuesExport;
    public bool ShowCustomerAnalysisValuesExport
    {
        get => _showCustomerAnalysisValuesExport;

        set
        {
            if (_showCustomerAnalysisValuesExport == value)
            {
                return;
            }

            _showCustomerAnalysisValuesExport = value;
            OnPropertyChanged(nameof(ShowCustomerAnalysisValuesExport));
        }
    }

    private bool _hideCustomerAnalysisValuesExport;
    public bool HideCustomerAnalysisValuesExport
    {
        get => _hideCustomerAnalysisValuesExport;

        set
        {
            if (_hideCustomerAnalysisValuesExport == value)
            {
                return;
            }

            _hideCustomerAnalysisValuesExport = value;
            OnPropertyChanged(nameof(HideCustomerAnalysisValuesExport));
        }
    }

    public bool IsExportCSVLayout
    {
        // Computed on every read from the entity settings; when Settings is null the left side is
        // null, which never equals the layout name, so the result is false.
        get =>
            Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name;
    }

    private bool _showCompositionValues;
    public bool ShowCompositionValues
    {
        get => _showCompositionValues;

        set
        {
            if (_showCompositionValues == value)
            {
                return;
            }

            _showCompositionValues = value;
            OnPropertyChanged(nameof(ShowCompositionValues));
        }
    }

    private bool _showConsolidatedCompositionValues;
    public bool ShowConsolidatedCompositionValues
    {
        get => _showConsolidatedCompositionValues;

        set
        {
            if (_showConsolidatedCompositionValues == value)
            {
                return;
            }

            _showConsolidatedCompositionValues = value;
            OnPropertyChanged(nameof(ShowConsolidatedCompositionValues));
        }
    }

    private bool _showAnalysisValues;
    public bool ShowAnalysisValues
    {
        get => _showAnalysisValues;

        set
        {
            if (_showAnalysisValues == value)
            {
                return;
            }

            _showAnalysisValues = value;
            OnPropertyChanged(nameof(ShowAnalysisValues));
        }
    }

    private bool _showInputParametersValues;
    public bool ShowInputParametersValues
    {
        get => _showInputParametersValues;

        set
        {
            if (_showInputParametersValues == value)
            {
                return;
            }

            _showInputParametersValues = value;
            OnPropertyChanged(nameof(ShowInputParametersValues));
        }
    }

    private bool _showResultParametersValues;
    public bool ShowResultParametersValues
    {
        get => _showResultParametersValues;

        set
        {
            if (_showResultParametersValues == value)
            {
                return;
            }

            _showResultParametersValues = value;
            OnPropertyChanged(nameof(ShowResultParametersValues));
        }
    }

    private bool _showExternalConstraints;
    public bool ShowExternalConstraints
    {
        get => _showExternalConstraints;

        set
        {
            if (_showExternalConstraints == value)
            {
                return;
            }

            _showExternalConstraints = value;
            OnPropertyChanged(nameof(ShowExternalConstraints));
        }
    }

    private bool _showExternalSumValues;
    public bool ShowExternalSumValues
    {
        get => _showExternalSumValues;

        set
        {
            if (_showExternalSumValues == value)
            {
                return;
            }

            _showExternalSumValues = value;
            OnPropertyChanged(nameof(ShowExternalSumValues));
        }
    }

    private bool _showExternalRatioValues;
    public bool ShowExternalRatioValues
    {
        get => _showExternalRatioValues;

        set
        {
            if (_showExternalRatioValues == value)
            {
                return;
            }

            _showExternalRatioValues = value;
            OnPropertyChanged(nameof(ShowExternalRatioValues));
        }
    }

    private bool _showExternalCombinationValues;
    public bool ShowExternalCombinationValues
    {
        get => _showExternalCombinationValues;

        set
        {
            if (_showExternalCombinationValues == value)
            {
                return;
            }

            _showExternalCombinationValues = value;
            OnPropertyChanged(nameof(ShowExternalCombinationValues));
        }
    }

    private bool _showRoundedBatch;
    public bool ShowRoundedBatch
    {
        get => _showRoundedBatch;

        set
        {
            if (_showRoundedBatch == value)
            {
                return;
            }

            _showRoundedBatch = value;
            OnPropertyChanged(nameof(ShowRoundedBatch));
        }
    }

    private bool _showCompositionSwingMinMax;
    public bool ShowCompositionSwingMinMax
    {
        get => _showCompositionSwingMinMax;

        set
        {
            if (_showCompositionSwingMinMax == value)
            {
                return;
            }

            _showCompositionSwingMinMax = value;
            OnPropertyChanged(nameof(ShowCompositionSwingMinMax));
        }
    }

    private bool _showAnalysisSwingMinMax;
    public bool ShowAnalysisSwingMinMax
    {
        get => _showAnalysisSwingMinMax;

        set
        {
            if (_showAnalysisSwingMinMax == value)
            {
                return;
            }

            _showAnalysisSwingMinMax = value;
            OnPropertyChanged(nameof(ShowAnalysisSwingMinMax));
        }
    }

    private bool _showDeviationRecalculateAnalysis;
    public bool ShowDeviationRecalculateAnalysis
    {
        get => _showDeviationRecalculateAnalysis;

        set
        {
            if (_showDeviationRecalculateAnalysis == value)
            {
                return;
            }

            _showDeviationRecalculateAnalysis = value;
            OnPropertyChanged(nameof(ShowDeviationRecalculateAnalysis));
        }
    }

    private bool _showDeclarationValues;
    public bool ShowDeclarationValues
    {
        get => _showDeclarationValues;

        set
        {
            if (_showDeclarationValues == value)
            {
                return;
            }

            _showDeclarationValues = value;
            OnPropertyChanged(nameof(ShowDeclarationValues));
        }
    }

    private bool _createProductMaster;
    public bool CreateProductMaster
    {
        get => _createProductMaster;

        set
        {
            if (_createProductMaster == value)
            {
                return;
            }

            _createProductMaster = value;
            OnPropertyChanged(nameof(CreateProductMaster));
        }
    }

    private NorrorelGridContext<RecipeLabelSettingsValue> _defaultLabelSelectionGridContext;
    public NorrorelGridContext<RecipeLabelSettingsValue> DefaultLabelSelectionGridContext
    {
        get => _defaultLabelSelectionGridContext;

        set
        {
            if (Equals(_defaultLabelSelectionGridContext, value))
            {
                return;
            }

            _defaultLabelSelectionGridContext = value;
            OnPropertyChanged(nameof(DefaultLabelSelectionGridContext));
        }
    }

    private bool _batchProcessingRecipesAssignLabelSettingsVisible;
    public bool BatchProcessingRecipesAssignLabelSettingsVisible
    {
        get => _batchProcessingRecipesAssignLabelSettingsVisible;

        set
        {
            if (_batchProcessingRecipesAssignLabelSettingsVisible == value)
            {
                return;
            }

            _batchProcessingRecipesAssignLabelSettingsVisible = value;
            OnPropertyChanged(nameof(BatchProcessingRecipesAssignLabelSettingsVisible));
        }
    }

    private NorrorelMenuItemCollection _labelButtons;
    public NorrorelMenuItemCollection LabelButtons
    {
        get => _labelButtons;

        set
        {
            if (Equals(_labelButtons, value))
            {
                return;
            }

            _labelButtons = value;
            OnPropertyChanged(nameof(LabelButtons));
        }
    }

    private int? _recipePriceEquationId;
    /// <summary>
    /// Used for purpose of recipe query and recalculation in background
    /// </summary>
    public int? RecipePriceEquationId
    {
        get => _recipePriceEquationId;

        // The setter is private, so only this class can change the value; the guard compares
        // nullable ints, so null to null also returns early.
        private set
        {
            if (_recipePriceEquationId == value)
            {
                return;
            }

            _recipePriceEquationId = value;
            OnPropertyChanged(nameof(RecipePriceEquationId));
        }
    }

    private bool _postProcessingMultiblendGridSettingsContextVisible;
    public bool PostProcessingMultiblendGridSettingsContextVisible
    {
        get => _postProcessingMultiblendGridSettingsContextVisible;

        set
        {
            if (_postProcessingMultiblendGridSettingsContextVisible == value)
            {
                return;
            }

            _postProcessingMultiblendGridSettingsContextVisible = value;
            OnPropertyChanged(nameof(PostProcessingMultiblendGridSettingsContextVisible));
        }
    }

    private NorrorelGridContext<PostProcessingMultiblendProductSettings> _postProcessingMultiblendGridSettingsContext;
    public NorrorelGridContext<PostProcessingMultiblendProductSettings> PostProcessingMultiblendGridSettingsContext
    {
        get => _postProcessingMultiblendGridSettingsContext;

        set
        {
            if (Equals(_postProcessingMultiblendGridSettingsContext, value))
            {
                return;
            }

            _postProcessingMultiblendGridSettingsContext = value;
            OnPropertyChanged(nameof(PostProcessingMultiblendGridSettingsContext));
        }
    }

    /// <summary>
    /// Builds a new filter on each read instead of caching one, so it always reflects the current
    /// entity's IsPublic value.
    /// </summary>
    public NorrorelFilter<ListTaskDefinition> TaskDefinitionFilter
    {
        get
        {
            // Base condition: only task definitions the user may read.
            var xx = new NorrorelFilter<ListTaskDefinition>(
                x => x.HasReadPermission,
                NorrorelFilterOperator.Equal,
                true);

            // A null Entity counts as not public through the null-coalescing default, so only the
            // read-permission condition applies.
            if (
                Entity?.IsPublic ?? false
            )
                xx.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.IsPublic,
                    NorrorelFilterOperator.Equal,
                    true
                );

            return xx;
        }
    }

    private bool _isIngredientPrintValueSite;
    /// <summary>
    /// Internal Function properties - Printing and Export ---> Ingredient
    /// </summary>
    public bool IsIngredientPrintValueSite
    {
        get => _isIngredientPrintValueSite;

        // Private setter: only this class sets the flag, and it re-announces the wizard
        // requirement property that is computed from it.
        private set
        {
            if (_isIngredientPrintValueSite == value)
            {
                return;
            }

            _isIngredientPrintValueSite = value;
            // IsIngredientPrintValueSiteRequired depends on this flag, so it is notified together
            // with the flag itself.
            OnPropertyChanged(nameof(IsIngredientPrintValueSiteRequired));
            OnPropertyChanged(nameof(IsIngredientPrintValueSite));
        }
    }

    private bool _isIngredientPrintValueCustomer;
    public bool IsIngredientPrintValueCustomer
    {
        get => _isIngredientPrintValueCustomer;

        // Mirrors the site flag: a private setter that also announces
        // IsIngredientPrintValueCustomerRequired.
        private set
        {
            if (_isIngredientPrintValueCustomer == value)
            {
                return;
            }

            _isIngredientPrintValueCustomer = value;
            OnPropertyChanged(nameof(IsIngredientPrintValueCustomerRequired));
            OnPropertyChanged(nameof(IsIngredientPrintValueCustomer));
        }
    }

    // Wizard - Requirements
    public bool IsIngredientPrintValueSiteRequired
    {
        // Required only when the flag is set and the editor runs inside the wizard; for example,
        // flag true outside the wizard gives false.
        get => IsIngredientPrintValueSite && IsOpenedFromWizard;
    }

    public bool IsIngredientPrintValueCustomerRequired
    {
        get => IsIngredientPrintValueCustomer && IsOpenedFromWizard;
    }

    /// <summary>
    /// Standalone constructor: creates the application settings and working data set from the
    /// client context and keeps the parent view model; wizard mode stays off.
    /// </summary>
    public ConfigurationSettingsViewModel(INorrorelViewModel parent)
    {
        _appSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
        _parentViewModel = parent;
    }

    /// <summary>
    /// Wizard constructor: runs the standalone constructor first, then switches to wizard mode and
    /// attaches the shared configuration state.
    /// </summary>
    public ConfigurationSettingsViewModel(
        INorrorelViewModel parent,
        ISharedConfiguration sharedState,
        bool useSharedFunctions = false
    )
        : this(parent)
    {
        // Turning on wizard mode is what lets the ...FromWizard and ...Required properties return
        // true.
        IsOpenedFromWizard = true;
        UseSharedFunctions = useSharedFunctions;

        _sharedState = sharedState;
        _appSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
    }

    #region Wizard - methods

    /// <summary>
    /// Delegates to the nested settings view model; when there is none, the returned task completes
    /// without doing anything.
    /// </summary>
    public async Task FillFieldsForWizard()
    {
        if (SettingsViewModel != null)
        {
            await SettingsViewModel.FillFieldsForWizard();
        }
    }

    #endregion

    #region Support methods
    /// <summary>
    /// Only the batch label-selection composed type has a grid to rebuild here; a null Entity gives
    /// a null type name, which matches no name, so nothing happens.
    /// </summary>
    public async Task RebuildGrids()
    {
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            await CreateDefaultLabelSelectionGridContext();
        }
    }

    /// <summary>
    /// Reports whether the label-selection grid differs from the InitialLabelSettings snapshot; for
    /// any other composed type, or a null Entity, it returns false.
    /// </summary>
    public bool HasGridChanges()
    {
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            // For this composed type the method reads Settings and RecipeLabelSettings without
            // null checks, so both are expected to be set.
            var labelSettings = Entity.Settings.RecipeLabelSettings;
            // A different row count is already a change; for example, a snapshot of 3 rows and 4
            // current rows returns true without comparing rows.
            if (labelSettings.Count == InitialLabelSettings.Count)
            {
                // With equal counts, snapshot row i is paired with current row i by index and
                // checked with HasLabelSelectionRowChanges; any pair reported as changed returns
                // true, so the result depends on both collections keeping the same row order.
                if (InitialLabelSettings.Where((row, itr) => HasLabelSelectionRowChanges(row, labelSettings[itr])).Any())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        // Reached for other composed types, a null Entity, or equal counts with no row reported as
        // changed.
        return false;
    }
    #endregion

}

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

    private bool byej;
    public bool RecursiveUpdatePostProcessingRequired
    {
        get => byej;

        set
        {
            if (byej == value)
            {
                return;
            }

            byej = value;
            // The wizard-required and visible flags are derived from this value, so they are
            // raised before this property to keep bound views in step.
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingRequiredFromWizard));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingVisible));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingRequired));
        }
    }

    public bool UpdateIngredientPricelistRequiredFromWizard
    {
        // The wizard-only requirement holds only when the screen was opened through the wizard
        // constructor.
        get => IsOpenedFromWizard && UpdateIngredientPricelistRequired;
    }

    public bool RecursiveUpdateRecalculateRecipePricesRequiredFromWizard
    {
        get => IsOpenedFromWizard && RecursiveUpdateRecalculateRecipePricesRequired;
    }

    public bool RecursiveUpdatePostProcessingRequiredFromWizard
    {
        get => IsOpenedFromWizard && RecursiveUpdatePostProcessingRequired;
    }

    public bool RecursiveUpdatePostProcessingVisible
    {
        // Visible only when both the recursive settings section and the post-processing
        // requirement are on, e.g. true and false gives false.
        get => RecursiveUpdateSettingsVisible && RecursiveUpdatePostProcessingRequired;
    }

    private bool byek;
    public bool UpdateAnalysisFieldsRequired
    {
        get => byek;

        set
        {
            if (byek == value)
            {
                return;
            }

            byek = value;
            // UpdateAnalysisFieldsVisible combines this flag with RecursiveUpdateSettingsVisible
            // and is raised so the view re-reads it.
            OnPropertyChanged(nameof(UpdateAnalysisFieldsVisible));
            OnPropertyChanged(nameof(UpdateAnalysisFieldsRequired));
        }
    }

    public bool UpdateAnalysisFieldsVisible
    {
        get => RecursiveUpdateSettingsVisible && UpdateAnalysisFieldsRequired;
    }

    private bool byel;
    public bool RecursiveUpdateSettingsVisible
    {
        get => byel;

        set
        {
            if (byel == value)
            {
                return;
            }

            byel = value;
            // Each of these visibility flags depends on RecursiveUpdateSettingsVisible, so each
            // one must be raised whenever it flips.
            OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesVisible));
            OnPropertyChanged(nameof(UpdateIngredientPriceListVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSaveIngredientPriceVisible));
            OnPropertyChanged(nameof(RecursiveUpdatePostProcessingVisible));
            OnPropertyChanged(nameof(UpdateAnalysisFieldsVisible));
            OnPropertyChanged(nameof(RecursiveUpdateSettingsVisible));
        }
    }

    #endregion

    private bool byem;
    public bool UpdateRecipeForSubstitutionEnabled
    {
        get => byem;

        set
        {
            if (byem == value)
            {
                return;
            }

            byem = value;
            OnPropertyChanged(nameof(UpdateRecipeForSubstitutionEnabled));
        }
    }

    private NorrorelFilter<ListIngredientPricelist> byen;
    public NorrorelFilter<ListIngredientPricelist> UpdateIngredientPricelistsFilter
    {
        get => byen;

        set
        {
            if (Equals(byen, value))
            {
                return;
            }

            byen = value;
            OnPropertyChanged(nameof(UpdateIngredientPricelistsFilter));
        }
    }

    private bool byeo;
    public bool AreMultiplePricelistsVisible
    {
        get => byeo;

        set
        {
            if (byeo == value)
            {
                return;
            }

            byeo = value;
            OnPropertyChanged(nameof(AreMultiplePricelistsVisible));
        }
    }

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

    private bool byeq;
    public bool ShowSiteAnalysisValuesExport
    {
        get => byeq;

        set
        {
            if (byeq == value)
            {
                return;
            }

            byeq = value;
            OnPropertyChanged(nameof(ShowSiteAnalysisValuesExport));
        }
    }

    private bool byer;
    public bool ShowCustomerAnalysisValuesExport
    {
        get => byer;

        set
        {
            if (byer == value)
            {
                return;
            }

            byer = value;
            OnPropertyChanged(nameof(ShowCustomerAnalysisValuesExport));
        }
    }

    private bool byes;
    public bool HideCustomerAnalysisValuesExport
    {
        get => byes;

        set
        {
            if (byes == value)
            {
                return;
            }

            byes = value;
            OnPropertyChanged(nameof(HideCustomerAnalysisValuesExport));
        }
    }

    public bool IsExportCSVLayout
    {
        get =>
            Entity.Settings?.ExportFileLayoutName == BestmixImportExportFileLayoutType.Csv.Name;
    }

    private bool byet;
    public bool ShowCompositionValues
    {
        get => byet;

        set
        {
            if (byet == value)
            {
                return;
            }

            byet = value;
            OnPropertyChanged(nameof(ShowCompositionValues));
        }
    }

    private bool byeu;
    public bool ShowConsolidatedCompositionValues
    {
        get => byeu;

        set
        {
            if (byeu == value)
            {
                return;
            }

            byeu = value;
            OnPropertyChanged(nameof(ShowConsolidatedCompositionValues));
        }
    }

    private bool byev;
    public bool ShowAnalysisValues
    {
        get => byev;

        set
        {
            if (byev == value)
            {
                return;
            }

            byev = value;
            OnPropertyChanged(nameof(ShowAnalysisValues));
        }
    }

    private bool byew;
    public bool ShowInputParametersValues
    {
        get => byew;

        set
        {
            if (byew == value)
            {
                return;
            }

            byew = value;
            OnPropertyChanged(nameof(ShowInputParametersValues));
        }
    }

    private bool byex;
    public bool ShowResultParametersValues
    {
        get => byex;

        set
        {
            if (byex == value)
            {
                return;
            }

            byex = value;
            OnPropertyChanged(nameof(ShowResultParametersValues));
        }
    }

    private bool byey;
    public bool ShowExternalConstraints
    {
        get => byey;

        set
        {
            if (byey == value)
            {
                return;
            }

            byey = value;
            OnPropertyChanged(nameof(ShowExternalConstraints));
        }
    }

    private bool byez;
    public bool ShowExternalSumValues
    {
        get => byez;

        set
        {
            if (byez == value)
            {
                return;
            }

            byez = value;
            OnPropertyChanged(nameof(ShowExternalSumValues));
        }
    }

    private bool byfa;
    public bool ShowExternalRatioValues
    {
        get => byfa;

        set
        {
            if (byfa == value)
            {
                return;
            }

            byfa = value;
            OnPropertyChanged(nameof(ShowExternalRatioValues));
        }
    }

    private bool byfb;
    public bool ShowExternalCombinationValues
    {
        get => byfb;

        set
        {
            if (byfb == value)
            {
                return;
            }

            byfb = value;
            OnPropertyChanged(nameof(ShowExternalCombinationValues));
        }
    }

    private bool byfc;
    public bool ShowRoundedBatch
    {
        get => byfc;

        set
        {
            if (byfc == value)
            {
                return;
            }

            byfc = value;
            OnPropertyChanged(nameof(ShowRoundedBatch));
        }
    }

    private bool byfd;
    public bool ShowCompositionSwingMinMax
    {
        get => byfd;

        set
        {
            if (byfd == value)
            {
                return;
            }

            byfd = value;
            OnPropertyChanged(nameof(ShowCompositionSwingMinMax));
        }
    }

    private bool byfe;
    public bool ShowAnalysisSwingMinMax
    {
        get => byfe;

        set
        {
            if (byfe == value)
            {
                return;
            }

            byfe = value;
            OnPropertyChanged(nameof(ShowAnalysisSwingMinMax));
        }
    }

    private bool byff;
    public bool ShowDeviationRecalculateAnalysis
    {
        get => byff;

        set
        {
            if (byff == value)
            {
                return;
            }

            byff = value;
            OnPropertyChanged(nameof(ShowDeviationRecalculateAnalysis));
        }
    }

    private bool byfg;
    public bool ShowDeclarationValues
    {
        get => byfg;

        set
        {
            if (byfg == value)
            {
                return;
            }

            byfg = value;
            OnPropertyChanged(nameof(ShowDeclarationValues));
        }
    }

    private bool byfh;
    public bool CreateProductMaster
    {
        get => byfh;

        set
        {
            if (byfh == value)
            {
                return;
            }

            byfh = value;
            OnPropertyChanged(nameof(CreateProductMaster));
        }
    }

    private NorrorelGridContext<RecipeLabelSettingsValue> byfi;
    public NorrorelGridContext<RecipeLabelSettingsValue> DefaultLabelSelectionGridContext
    {
        get => byfi;

        set
        {
            if (Equals(byfi, value))
            {
                return;
            }

            byfi = value;
            OnPropertyChanged(nameof(DefaultLabelSelectionGridContext));
        }
    }

    private bool byfj;
    public bool BatchProcessingRecipesAssignLabelSettingsVisible
    {
        get => byfj;

        set
        {
            if (byfj == value)
            {
                return;
            }

            byfj = value;
            OnPropertyChanged(nameof(BatchProcessingRecipesAssignLabelSettingsVisible));
        }
    }

    private NorrorelMenuItemCollection byfk;
    public NorrorelMenuItemCollection LabelButtons
    {
        get => byfk;

        set
        {
            if (Equals(byfk, value))
            {
                return;
            }

            byfk = value;
            OnPropertyChanged(nameof(LabelButtons));
        }
    }

    private int? byfl;
    /// <summary>
    /// Used for purpose of recipe query and recalculation in background
    /// </summary>
    public int? RecipePriceEquationId
    {
        get => byfl;

        private set
        {
            if (byfl == value)
            {
                return;
            }

            byfl = value;
            OnPropertyChanged(nameof(RecipePriceEquationId));
        }
    }

    private bool byfm;
    public bool PostProcessingMultiblendGridSettingsContextVisible
    {
        get => byfm;

        set
        {
            if (byfm == value)
            {
                return;
            }

            byfm = value;
            OnPropertyChanged(nameof(PostProcessingMultiblendGridSettingsContextVisible));
        }
    }

    private NorrorelGridContext<PostProcessingMultiblendProductSettings> byfn;
    public NorrorelGridContext<PostProcessingMultiblendProductSettings> PostProcessingMultiblendGridSettingsContext
    {
        get => byfn;

        set
        {
            if (Equals(byfn, value))
            {
                return;
            }

            byfn = value;
            OnPropertyChanged(nameof(PostProcessingMultiblendGridSettingsContext));
        }
    }

    public NorrorelFilter<ListTaskDefinition> TaskDefinitionFilter
    {
        get
        {
            // A new filter is built on each read, so callers always see the current IsPublic state
            // of the entity.
            var xx = new NorrorelFilter<ListTaskDefinition>(
                x => x.HasReadPermission,
                NorrorelFilterOperator.Equal,
                true);

            // For a public entity, task definitions must also be public; a null entity is treated
            // as not public, leaving only the read-permission condition.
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

    private bool byfo;
    /// <summary>
    /// Internal Function properties - Printing and Export ---> Ingredient
    /// </summary>
    public bool IsIngredientPrintValueSite
    {
        get => byfo;

        private set
        {
            if (byfo == value)
            {
                return;
            }

            byfo = value;
            // The dependent wizard requirement is raised first, since it combines this flag with
            // IsOpenedFromWizard.
            OnPropertyChanged(nameof(IsIngredientPrintValueSiteRequired));
            OnPropertyChanged(nameof(IsIngredientPrintValueSite));
        }
    }

    private bool byfp;
    public bool IsIngredientPrintValueCustomer
    {
        get => byfp;

        private set
        {
            if (byfp == value)
            {
                return;
            }

            byfp = value;
            // The dependent wizard requirement is raised first, since it combines this flag with
            // IsOpenedFromWizard.
            OnPropertyChanged(nameof(IsIngredientPrintValueCustomerRequired));
            OnPropertyChanged(nameof(IsIngredientPrintValueCustomer));
        }
    }

    // Wizard - Requirements
    public bool IsIngredientPrintValueSiteRequired
    {
        // The requirement applies only when opened from the wizard, so the same screen outside the
        // wizard never enforces it.
        get => IsIngredientPrintValueSite && IsOpenedFromWizard;
    }

    public bool IsIngredientPrintValueCustomerRequired
    {
        get => IsIngredientPrintValueCustomer && IsOpenedFromWizard;
    }

    public ConfigurationSettingsViewModel(INorrorelViewModel parent)
    {
        // Application settings and the working data set are created per instance from the client
        // context.
        _appSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
        _parentViewModel = parent;
    }

    public ConfigurationSettingsViewModel(
        INorrorelViewModel parent,
        ISharedConfiguration sharedState,
        bool useSharedFunctions = false
    )
        : this(parent)
    {
        // This constructor is the only path that marks the screen as opened from the wizard, which
        // enables the wizard-required getters.
        IsOpenedFromWizard = true;
        UseSharedFunctions = useSharedFunctions;

        _sharedState = sharedState;
        // These replace the instances already created by the chained constructor, so each wizard
        // instance ends up with a second fresh set.
        _appSettings = new ApplicationSettings(ClientContext);
        _wds = new WorkingDataSet(ClientContext);
    }

    #region Wizard - methods

    /// <summary>
    /// Does nothing when no SettingsViewModel is assigned, so calling it before that point is
    /// harmless.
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
    public async Task RebuildGrids()
    {
        // The default label selection grid is built only for the batch label-assignment
        // configuration type; other types leave it untouched.
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            await CreateDefaultLabelSelectionGridContext();
        }
    }

    public bool HasGridChanges()
    {
        // Only the batch label-assignment configuration type tracks grid changes; every other type
        // reports no changes.
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            // Entity.Settings is dereferenced without a null check here, unlike in
            // IsExportCSVLayout, so Settings must be set for this configuration type.
            var labelSettings = Entity.Settings.RecipeLabelSettings;
            if (labelSettings.Count == InitialLabelSettings.Count)
            {
                // Rows are compared by position, so reordering the same label settings counts as a
                // change; the preceding count check keeps labelSettings[itr] in range.
                if (InitialLabelSettings.Where((row, itr) => HasLabelSelectionRowChanges(row, labelSettings[itr])).Any())
                {
                    return true;
                }
            }
            else
            {
                // A different row count means rows were added or removed, which is reported as a
                // change without comparing contents.
                return true;
            }
        }
        return false;
    }
    #endregion

}

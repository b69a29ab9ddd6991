/*
 * Drives a dialog that compares the recipe being edited with a chosen target: a product version,
 * another recipe, the framework of the source's own constraints, or clones of the source with
 * dimensions applied. The constructor wires one shared state object, a helper and the tab view
 * models. OnInitialized then fills the lookup lists, builds the form contexts and preselects the
 * source, target, pricelist and configuration. Selection handlers fetch formulas from the API,
 * partly on background tasks, and write them into the shared state that the tabs read. Compare
 * waits for those loads, validates, registers tabs by target kind and configuration, refreshes
 * them and reapplies the stored filter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Trackers.Formula;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;

// ReSharper disable ArrangeThisQualifier
namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe
{
    using System;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Frontend.Interfaces.Other;
    using Norrorel.Framework.Frontend.Interfaces.ViewModels;
    using Norrorel.Framework.UserSettings.Controls;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjectFunctionPermissions;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.SharedFunctions;

    /// <summary>
    /// Acts as a conductor: its Items collection holds just the tab view models that
    /// RegisterTabsToShow picks for the current target kind and configuration, and the first of
    /// them is activated after the first successful compare. The window size is persisted through
    /// the WindowUserSetting that IHasWindowUserSetting requires.
    /// </summary>
    public class CompareRecipeDialogViewModel : ViewModelBase, IHasWindowUserSetting
    {
        /// <summary>
        /// Central state read by the tabs. This class writes the source formula, the single target
        /// formula, the list of dimension target formulas, the pricelist, the phase flags and the
        /// nutrient selections into it, through SetSource, SetTarget, SetTargets, SetPricelist and
        /// the SetNutrient methods.
        /// </summary>
        private readonly CompareRecipeSharedState _sharedState;
        /// <summary>
        /// Built with this dialog, the shared state and the edit view model, and handed to every
        /// tab. Compare calls its InitializeDataForCompare and
        /// InitializeNutrientSelectionCollections before the tabs are refreshed, so tab data rests
        /// on what the helper prepares there.
        /// </summary>
        private readonly CompareRecipeViewModelHelper _viewModelHelper;

        /// <summary>
        /// Used only when building dimension targets: it applies one dimension, by id, to a clone
        /// of the source recipe.
        /// </summary>
        private readonly FormulaDimensionHelper _formulaDimensionHelper;
        /// <summary>
        /// Runs right after the dimension is applied, to rebuild the included sub recipes of the
        /// clone whose list was cleared beforehand.
        /// </summary>
        private readonly FormulaUpdateIncludedSubRecipesHelper _updateIncludedSubRecipesHelper;

        private readonly WorkingDataSet _wds;

        /// <summary>
        /// Its UseDimensions flag, together with the dimension feature permission, decides whether
        /// the Dimensions target type is offered in CreateAndSetTargetContexts.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Only passed on to the view model helper; this class calls nothing on it directly.
        /// </summary>
        private readonly RecipeEditViewModel _recipeEditViewModel;

        /// <summary>
        /// Each tab is held twice, here as its concrete type and again through an interface
        /// property of the same instance. The concrete fields are used for ApplyFilter and for
        /// adding to Items; the interface properties are used by Compare to refresh.
        /// </summary>
        private readonly CompareRecipeCompositionControlViewModel _compositionControlViewModel;
        private readonly CompareRecipeConsolidatedCompositionControlViewModel _consolidatedCompositionControlViewModel;
        private readonly CompareRecipeAnalysisControlViewModel _analysisControlViewModel;
        private readonly CompareRecipeInputParametersControlViewModel _inputParametersControlViewModel;
        private readonly CompareRecipeResultParametersControlViewModel _resultParametersControlViewModel;
        private readonly CompareRecipePriceControlViewModel _priceControlViewModel;
        private readonly CompareRecipeFrameworkCompositionControlViewModel _frameworkCompositionControlViewModel;
        private readonly CompareRecipeFrameworkAnalysisControlViewModel _frameworkAnalysisControlViewModel;
        private readonly CompareRecipeDimensionCompositionControlViewModel _dimensionCompositionControlViewModel;
        private readonly CompareRecipeDimensionConsolidatedCompositionControlViewModel
            _dimensionConsolidatedCompositionControlViewModel;
        private readonly CompareRecipeDimensionAnalysisControlViewModel _dimensionAnalysisControlViewModel;
        private readonly CompareRecipeDimensionPriceControlViewModel _dimensionPriceControlViewModel;
        private readonly CompareRecipeExternalSumControlViewModel _externalSumControlViewModel;
        private readonly CompareRecipeDimensionExternalSumControlViewModel _dimensionExternalSumControlViewModel;
        private readonly CompareRecipeExternalRatioControlViewModel _externalRatioControlViewModel;
        private readonly CompareRecipeDimensionExternalRatioControlViewModel _dimensionExternalRatioControlViewModel;
        private readonly CompareRecipeExternalCombinationControlViewModel _externalCombinationControlViewModel;

        private readonly CompareRecipeDimensionExternalCombinationControlViewModel
            _dimensionExternalCombinationControlViewModel;

        /// <summary>
        /// The overview tabs also receive this dialog instance, and the framework overview
        /// additionally receives the shared state.
        /// </summary>
        private readonly CompareRecipeOverviewControlViewModel _overviewControlViewModel;
        private readonly CompareRecipeDimensionOverviewControlViewModel _dimensionOverviewControlViewModel;
        private readonly CompareRecipeFrameworkOverviewControlViewModel _frameworkOverviewControlViewModel;

        /// <summary>
        /// The declaration tabs take the shared state instead of a grid settings key.
        /// </summary>
        private readonly CompareRecipeDeclarationControlViewModel _declarationControlViewModel;
        private readonly CompareRecipeDimensionDeclarationControlViewModel _dimensionDeclarationControlViewModel;

        public override NorrorelImage Image => BestmixImage.CompareReport;

        /// <summary>
        /// The title combines the translated label with the source recipe's display value; the
        /// SourceRecipe setter raises a change for this property so the title follows
        /// OnAfterEntityRefreshed.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.FromText(
            BestmixToken.UILabel_CompareRecipe.TokenTranslatedValue + " - " + SourceRecipe.DisplayValue
        );

        /// <summary>
        /// Set through SetNutrientSelectionTable; its Id, or null when nothing was chosen, is
        /// passed to InitializeNutrientSelectionCollections on each compare.
        /// </summary>
        private ListNutrientSelectionTable _nutrientSelectionTable;

        /// <summary>
        /// Local copy of the active product of the source recipe of this formula compare view.
        /// Not in start since it gets another object after compare. We don't know the active product of the original source anymore then.
        /// See #12707 for details
        /// </summary>
        private Product _sourceActiveProduct;
        /// <summary>
        /// Read once in the constructor. It decides whether the reference recipe may be preselected
        /// when it is blocked and whether blocked recipes are dropped from the target list;
        /// HasBlockedFormulas queries the permission again on each call instead.
        /// </summary>
        private bool _hasPermissionIgnoreBlockedRecipes;

        /// <summary>
        /// Name of the compare filter in use. It is restored from, and written back to, a user
        /// setting keyed by the source recipe id, and pushed to the tabs by ApplyFilters.
        /// </summary>
        private string _filterViewName;
        /// <summary>
        /// Key of the material view entry in the filter dropdown's selected values; CreateFilters
        /// sets it before adding that entry, and every later read of the selection uses it.
        /// </summary>
        private NorrorelEnum _materialViewToken;
        private NorrorelFilterDropdownContext _compareRecipeFilterDropdownContext;
        /// <summary>
        /// Holds the single filter menu button created in CreateFilters; OnFilterFieldEdited takes
        /// its first filter button to refresh the dropdown display.
        /// </summary>
        private NorrorelMenuItemCollection _compareRecipeButtons;
        private Recipe _sourceRecipe;
        /// <summary>
        /// False until the first compare gets past validation. While it is false,
        /// NotifyRefreshNeeded does nothing and a filter change is stored without being pushed to
        /// the tabs.
        /// </summary>
        private bool _solutionAvailable;
        /// <summary>
        /// Held false while ApplyInitialState loads data and set true only after every load step
        /// returns.
        /// </summary>
        private bool _compareEnabled;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _sourceTypeFormContext;
        private string _sourceTypeName;
        private string _sourceFormulaText;
        private bool _sourceHasActiveProduct;
        private NorrorelObservableCollection<BestmixCompareRecipeType> _allSourceTypes;
        private ListProductMaster _targetProductMaster;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _targetTypeFormContext;
        private string _targetTypeName;
        private bool _isFrameworkCompare;
        /// <summary>
        /// The four target kind flags are set together by OnTargetTypeChanged from the chosen type
        /// name, so for a known name just one is true; the Product flag is the starting state.
        /// </summary>
        private bool _isTargetProduct;
        private bool _isTargetRecipe;
        private bool _isTargetDimension;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _targetProductFormContext;
        private NorrorelObservableCollection<ListProductMaster> _allTargetProductMasters;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _targetVersionFormContext;
        private ListProduct _targetVersion;
        private NorrorelFilter<ListProduct> _versionFilter;
        private NorrorelObservableCollection<ListProduct> _allTargetVersions;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _targetRecipeFormContext;
        private ListRecipe _targetRecipe;
        private NorrorelObservableCollection<ListRecipe> _allTargetRecipes;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _targetFormContext;
        private List<ListDimension> _targetDimensions;
        private NorrorelObservableCollection<ListDimension> _allTargetDimensions;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _ingredientPricelistFormContext;
        private ListIngredientPricelist _ingredientPriceList;
        private NorrorelObservableCollection<ListIngredientPricelist> _allIngredientPricelists;
        private NorrorelFilter<ListIngredientPricelist> _ingredientPricelistFilter;
        private NorrorelFormContext2<CompareRecipeDialogViewModel> _configurationFormContext;
        private NorrorelObservableCollection<ListConfiguration> _allConfigurations;
        private ListConfiguration _configuration;
        /// <summary>
        /// The full configuration whose Settings decide which tabs show and how they refresh. It is
        /// either loaded from the cache for the chosen list entry in Configuration or a new default
        /// built by CreateNewRecipeCompareConfiguration when no entry is chosen.
        /// </summary>
        private Configuration _selectedConfiguration;
        private ICommand _compareCommand;
        private Action _closeCallback;
        private List<DialogButton> _dialogButtons;
        /// <summary>
        /// Tells the view that the shown result no longer matches the inputs; set by change
        /// handlers once a result exists and cleared when Compare passes validation.
        /// </summary>
        private bool _isOutOfSync;

        /// <summary>
        /// Public setter with an ordinal comparison, so a name differing only in case still counts
        /// as a change and raises the notification.
        /// </summary>
        public string FilterViewName
        {
            get => _filterViewName;
            set
            {
                if (string.Equals(_filterViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filterViewName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterViewName)));
            }
        }
        public NorrorelEnum MaterialViewToken
        {
            get => _materialViewToken;
            private set
            {
                if (Equals(_materialViewToken, value))
                {
                    return;
                }

                _materialViewToken = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaterialViewToken)));
            }
        }
        
        public NorrorelFilterDropdownContext CompareRecipeFilterDropdownContext
        {
            get => _compareRecipeFilterDropdownContext;
            private set
            {
                if (Equals(_compareRecipeFilterDropdownContext, value))
                {
                    return;
                }

                _compareRecipeFilterDropdownContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareRecipeFilterDropdownContext)));
            }
        }

        public NorrorelMenuItemCollection CompareRecipeButtons
        {
            get => _compareRecipeButtons;
            set
            {
                if (Equals(_compareRecipeButtons, value))
                {
                    return;
                }

                _compareRecipeButtons = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareRecipeButtons)));
            }
        }

        /// <summary>
        /// Raised inside each background load task and lowered at its end. Compare polls it before
        /// validating, so a compare started during a load waits for the target formula to be
        /// stored.
        /// </summary>
        private bool _isPrefechRunning;
        
        /// <summary>
        /// The order of assignments matters: SourceRecipe must be set before the shared state, the
        /// template and the grid keys read it; the shared state must exist before the helper, and
        /// the helper before any tab is created. The visibility flags are fixed here for the
        /// dialog's lifetime.
        /// </summary>
        public CompareRecipeDialogViewModel(
            RecipeEditViewModel recipeEditViewModel,
            Recipe sourceRecipe,
            FormulaTranslatedEnumHelper translatedEnumHelper,
            ApplicationSettings applicationSettings,
            bool isParametersVisible,
            bool isCompositionVisible,
            bool isConsolidatedVisible,
            bool isDeclarationVisible,
            Action closeCallback)
        {
            _recipeEditViewModel = recipeEditViewModel;
            SourceRecipe = sourceRecipe;
            TranslatedEnumHelper = translatedEnumHelper;
            _applicationSettings = applicationSettings;
            IsParametersVisible = isParametersVisible;
            IsCompositionVisible = isCompositionVisible;
            IsConsolidatedCompositionVisible = isConsolidatedVisible;
            // Prices show only when the user holds the show-prices function permission and the
            // inherited ShowPrices flag is also true.
            IsPriceVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices) && ShowPrices;
            IsDeclarationVisible = isDeclarationVisible;
            _hasPermissionIgnoreBlockedRecipes = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            CloseCallback = closeCallback;
            // Defaults match the initial state set in CreateAndSetTargetContexts, where the
            // Product flag is switched on.
            SourceTypeName = BestmixCompareRecipeType.Recipe.Name;
            TargetTypeName = BestmixCompareRecipeType.Product.Name;

            // The shared state starts from the source recipe and both translation tokens;
            // OnAfterEntityRefreshed later replaces only the translated enum key.
            _sharedState = new CompareRecipeSharedState(SourceRecipe, TranslatedEnumHelper.Token, TranslatedEnumHelper.RatioConstraintToken);
            _viewModelHelper = new CompareRecipeViewModelHelper(this, _sharedState, _recipeEditViewModel);

            // Both helpers get their own wrapper around the same shared business services.
            _formulaDimensionHelper = new FormulaDimensionHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
            _updateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));

            _wds = new WorkingDataSet(ClientContext);

            // Reads the stored window setting for this dialog or creates one; the two numbers are
            // only the defaults passed to that call.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_Edit_CompareRecipe_Dialog, 1280, 600);

            // Every grid key below is derived from this template, so a null template makes the
            // first GetOrCreateUserTemplateKey call throw and the dialog cannot be built.
            IFormulaRelatedTemplate template = SourceRecipe.FormulaRelatedData.FormulaRelatedTemplate;

            // Grid layouts are keyed by template, not by recipe, so recipes that share a template
            // or a user settings table share the column layout of each tab.
            _compositionControlViewModel = new CompareRecipeCompositionControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_Composition_Grid, template));
            _consolidatedCompositionControlViewModel = new CompareRecipeConsolidatedCompositionControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_ConsolidatedComposition_Grid, template));
            _analysisControlViewModel = new CompareRecipeAnalysisControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_Analysis_Grid, template));
            _inputParametersControlViewModel = new CompareRecipeInputParametersControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_InputParameters_Grid, template));
            _resultParametersControlViewModel = new CompareRecipeResultParametersControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_ResultParameters_Grid, template));
            _priceControlViewModel = new CompareRecipePriceControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_Price_Grid, template));
            _frameworkCompositionControlViewModel = new CompareRecipeFrameworkCompositionControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_FrameworkComposition_GridWithBands, template));
            _frameworkAnalysisControlViewModel = new CompareRecipeFrameworkAnalysisControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_FrameworkAnalysis_GridWithBands, template));
            _dimensionCompositionControlViewModel = new CompareRecipeDimensionCompositionControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_Composition_Grid, template));
            _dimensionConsolidatedCompositionControlViewModel = new CompareRecipeDimensionConsolidatedCompositionControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_ConsolidatedComposition_Grid, template));
            _dimensionAnalysisControlViewModel = new CompareRecipeDimensionAnalysisControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_Analysis_Grid, template));
            _dimensionPriceControlViewModel = new CompareRecipeDimensionPriceControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_Price_Grid, template));
            _externalSumControlViewModel = new CompareRecipeExternalSumControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_ExternalSum_Grid, template));
            _dimensionExternalSumControlViewModel = new CompareRecipeDimensionExternalSumControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_ExternalSum_Grid, template));
            _externalRatioControlViewModel = new CompareRecipeExternalRatioControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_ExternalRatio_Grid, template));
            _dimensionExternalRatioControlViewModel = new CompareRecipeDimensionExternalRatioControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_ExternalRatio_Grid, template));
            _externalCombinationControlViewModel = new CompareRecipeExternalCombinationControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_ExternalCombination_Grid, template));
            _dimensionExternalCombinationControlViewModel = new CompareRecipeDimensionExternalCombinationControlViewModel(_viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_ExternalCombination_Grid, template));
            
            _overviewControlViewModel = new CompareRecipeOverviewControlViewModel(this, _viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_Overview_Grid, template));
            _dimensionOverviewControlViewModel = new CompareRecipeDimensionOverviewControlViewModel(this, _viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareDimensionRecipe_Dialog_Overview_Grid, template));
            _frameworkOverviewControlViewModel = new CompareRecipeFrameworkOverviewControlViewModel(this, _viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Recipe_CompareRecipe_Dialog_FrameworkOverview_GridWithBands, template), _sharedState);
            
            _declarationControlViewModel = new CompareRecipeDeclarationControlViewModel(_viewModelHelper, _sharedState);
            _dimensionDeclarationControlViewModel = new CompareRecipeDimensionDeclarationControlViewModel(_viewModelHelper, _sharedState);

            // Exposing the same instances through the generic tab interface lets Compare refresh
            // them without knowing the concrete types.
            CompositionControlViewModel = _compositionControlViewModel;
            ConsolidatedCompositionControlViewModel = _consolidatedCompositionControlViewModel;
            AnalysisControlViewModel = _analysisControlViewModel;
            InputParametersControlViewModel = _inputParametersControlViewModel;
            ResultParametersControlViewModel = _resultParametersControlViewModel;
            PriceControlViewModel = _priceControlViewModel;
            FrameworkCompositionControlViewModel = _frameworkCompositionControlViewModel;
            FrameworkAnalysisControlViewModel = _frameworkAnalysisControlViewModel;
            DimensionCompositionControlViewModel = _dimensionCompositionControlViewModel;
            DimensionConsolidatedCompositionControlViewModel = _dimensionConsolidatedCompositionControlViewModel;
            DimensionAnalysisControlViewModel = _dimensionAnalysisControlViewModel;
            DimensionPriceControlViewModel = _dimensionPriceControlViewModel;
            ExternalSumControlViewModel = _externalSumControlViewModel;
            DimensionExternalSumControlViewModel = _dimensionExternalSumControlViewModel;
            ExternalRatioControlViewModel = _externalRatioControlViewModel;
            DimensionExternalRatioControlViewModel = _dimensionExternalRatioControlViewModel;
            ExternalCombinationControlViewModel = _externalCombinationControlViewModel;
            DimensionExternalCombinationControlViewModel = _dimensionExternalCombinationControlViewModel;
            OverviewControlViewModel = _overviewControlViewModel;
            DimensionOverviewControlViewModel = _dimensionOverviewControlViewModel;
            FrameworkOverviewControlViewModel = _frameworkOverviewControlViewModel;

            DeclarationControlViewModel = _declarationControlViewModel;
            DimensionDeclarationControlViewModel = _dimensionDeclarationControlViewModel;
        }

        public WindowUserSetting WindowUserSetting { get; }

        /// <summary>
        /// Besides its own change, the setter raises changes for DisplayToken so the window title
        /// follows a replaced recipe.
        /// </summary>
        public Recipe SourceRecipe
        {
            get => _sourceRecipe;
            private set
            {
                if (Equals(_sourceRecipe, value))
                {
                    return;
                }

                _sourceRecipe = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayToken)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(_filterUserSettings)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceRecipe)));
            }
        }

        /// <summary>
        /// Switched to true once, on the first compare that passes validation; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                {
                    return;
                }

                _solutionAvailable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SolutionAvailable)));
            }
        }

        public bool CompareEnabled
        {
            get => _compareEnabled;
            private set
            {
                if (_compareEnabled == value)
                {
                    return;
                }

                _compareEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareEnabled)));
            }
        }

        public FormulaTranslatedEnumHelper TranslatedEnumHelper { get; }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> SourceTypeFormContext
        {
            get => _sourceTypeFormContext;
            private set
            {
                if (Equals(_sourceTypeFormContext, value))
                {
                    return;
                }

                _sourceTypeFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceTypeFormContext)));
            }
        }

        public string SourceTypeName
        {
            get => _sourceTypeName;
            private set
            {
                if (string.Equals(_sourceTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sourceTypeName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceTypeName)));
            }
        }

        public string SourceFormulaText
        {
            get => _sourceFormulaText;
            private set
            {
                if (string.Equals(_sourceFormulaText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sourceFormulaText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceFormulaText)));
            }
        }

        /// <summary>
        /// True only after the source's active product was fetched and deserialized to a non-null
        /// object; it enables the source type choice and the reuse of the loaded product as a
        /// target.
        /// </summary>
        public bool SourceHasActiveProduct
        {
            get => _sourceHasActiveProduct;
            private set
            {
                if (_sourceHasActiveProduct == value)
                {
                    return;
                }

                _sourceHasActiveProduct = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SourceHasActiveProduct)));
            }
        }

        public NorrorelObservableCollection<BestmixCompareRecipeType> AllSourceTypes
        {
            get => _allSourceTypes;
            private set
            {
                if (Equals(_allSourceTypes, value))
                {
                    return;
                }

                _allSourceTypes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllSourceTypes)));
            }
        }

        public ListProductMaster TargetProductMaster
        {
            get => _targetProductMaster;
            private set
            {
                if (Equals(_targetProductMaster, value))
                {
                    return;
                }

                _targetProductMaster = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetProductMaster)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> TargetTypeFormContext
        {
            get => _targetTypeFormContext;
            private set
            {
                if (Equals(_targetTypeFormContext, value))
                {
                    return;
                }

                _targetTypeFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetTypeFormContext)));
            }
        }

        public string TargetTypeName
        {
            get => _targetTypeName;
            private set
            {
                if (string.Equals(_targetTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetTypeName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetTypeName)));
            }
        }

        /// <summary>
        /// Computed with no backing field, so the setters of IsTargetRecipe and IsTargetProduct
        /// raise its change themselves.
        /// </summary>
        public bool IsTargetRecipeOrProduct => IsTargetRecipe || IsTargetProduct;

        public bool IsFrameworkCompare
        {
            get => _isFrameworkCompare;
            private set
            {
                if (_isFrameworkCompare == value)
                {
                    return;
                }

                _isFrameworkCompare = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsFrameworkCompare)));
            }
        }

        /// <summary>
        /// Raises changes for the two computed properties that depend on it before its own, so
        /// bindings on IsTargetRecipeOrProduct and ShowIngredientPricelist refresh together with
        /// it.
        /// </summary>
        public bool IsTargetProduct
        {
            get => _isTargetProduct;
            private set
            {
                if (_isTargetProduct == value)
                {
                    return;
                }

                _isTargetProduct = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTargetRecipeOrProduct)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowIngredientPricelist)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTargetProduct)));
            }
        }

        public bool IsTargetRecipe
        {
            get => _isTargetRecipe;
            private set
            {
                if (_isTargetRecipe == value)
                {
                    return;
                }

                _isTargetRecipe = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTargetRecipeOrProduct)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowIngredientPricelist)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTargetRecipe)));
            }
        }

        /// <summary>
        /// Only ShowIngredientPricelist depends on this flag, so it raises that change and not the
        /// one for IsTargetRecipeOrProduct.
        /// </summary>
        public bool IsTargetDimensions
        {
            get => _isTargetDimension;
            private set
            {
                if (_isTargetDimension == value)
                {
                    return;
                }

                _isTargetDimension = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowIngredientPricelist)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTargetDimensions)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> TargetProductFormContext
        {
            get => _targetProductFormContext;
            private set
            {
                if (Equals(_targetProductFormContext, value))
                {
                    return;
                }

                _targetProductFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetProductFormContext)));
            }
        }

        public NorrorelObservableCollection<ListProductMaster> AllTargetProductMasters
        {
            get => _allTargetProductMasters;
            private set
            {
                if (Equals(_allTargetProductMasters, value))
                {
                    return;
                }

                _allTargetProductMasters = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllTargetProductMasters)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> TargetVersionFormContext
        {
            get => _targetVersionFormContext;
            private set
            {
                if (Equals(_targetVersionFormContext, value))
                {
                    return;
                }

                _targetVersionFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetVersionFormContext)));
            }
        }

        public ListProduct TargetVersion
        {
            get => _targetVersion;
            private set
            {
                if (Equals(_targetVersion, value))
                {
                    return;
                }

                _targetVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetVersion)));
            }
        }

        /// <summary>
        /// Used as the dynamic fixed filter of the version lookup; it is set to the selected
        /// product master's id after versions load and cleared when no version is available.
        /// </summary>
        public NorrorelFilter<ListProduct> VersionFilter
        {
            get => _versionFilter;
            private set
            {
                if (Equals(_versionFilter, value))
                {
                    return;
                }

                _versionFilter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VersionFilter)));
            }
        }

        public NorrorelObservableCollection<ListProduct> AllTargetVersions
        {
            get => _allTargetVersions;
            private set
            {
                if (Equals(_allTargetVersions, value))
                {
                    return;
                }

                _allTargetVersions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllTargetVersions)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> TargetRecipeFormContext
        {
            get => _targetRecipeFormContext;
            private set
            {
                if (Equals(_targetRecipeFormContext, value))
                {
                    return;
                }

                _targetRecipeFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetRecipeFormContext)));
            }
        }

        public ListRecipe TargetRecipe
        {
            get => _targetRecipe;
            private set
            {
                if (Equals(_targetRecipe, value))
                {
                    return;
                }

                _targetRecipe = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetRecipe)));
            }
        }

        public NorrorelObservableCollection<ListRecipe> AllTargetRecipes
        {
            get => _allTargetRecipes;
            private set
            {
                if (Equals(_allTargetRecipes, value))
                {
                    return;
                }

                _allTargetRecipes = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllTargetRecipes)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> TargetDimensionsFormContext
        {
            get => _targetFormContext;
            private set
            {
                if (Equals(_targetFormContext, value))
                {
                    return;
                }

                _targetFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetDimensionsFormContext)));
            }
        }

        /// <summary>
        /// The setter compares list references, so OnTargetDimensionChanged checks the contents
        /// with IsEqualTo first and then assigns a new list.
        /// </summary>
        public List<ListDimension> TargetDimensions
        {
            get => _targetDimensions;
            private set
            {
                if (Equals(_targetDimensions, value))
                {
                    return;
                }

                _targetDimensions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetDimensions)));
            }
        }

        public NorrorelObservableCollection<ListDimension> AllTargetDimensions
        {
            get => _allTargetDimensions;
            private set
            {
                if (Equals(_allTargetDimensions, value))
                {
                    return;
                }

                _allTargetDimensions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllTargetDimensions)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> IngredientPricelistFormContext
        {
            get => _ingredientPricelistFormContext;
            private set
            {
                if (Equals(_ingredientPricelistFormContext, value))
                {
                    return;
                }

                _ingredientPricelistFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IngredientPricelistFormContext)));
            }
        }

        public ListIngredientPricelist IngredientPricelist
        {
            get => _ingredientPriceList;
            private set
            {
                if (Equals(_ingredientPriceList, value))
                {
                    return;
                }

                _ingredientPriceList = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IngredientPricelist)));
            }
        }

        public NorrorelObservableCollection<ListIngredientPricelist> AllIngredientPricelists
        {
            get => _allIngredientPricelists;
            private set
            {
                if (Equals(_allIngredientPricelists, value))
                {
                    return;
                }

                _allIngredientPricelists = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllIngredientPricelists)));
            }
        }

        /// <summary>
        /// Built by ApplyPricelistCustomerFilter from the source and target customers and read by
        /// the pricelist lookup as its fixed filter.
        /// </summary>
        public NorrorelFilter<ListIngredientPricelist> IngredientPricelistFilter
        {
            get => _ingredientPricelistFilter;
            private set
            {
                if (Equals(_ingredientPricelistFilter, value))
                {
                    return;
                }

                _ingredientPricelistFilter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IngredientPricelistFilter)));
            }
        }

        public NorrorelFormContext2<CompareRecipeDialogViewModel> ConfigurationFormContext
        {
            get => _configurationFormContext;
            private set
            {
                if (Equals(_configurationFormContext, value))
                {
                    return;
                }

                _configurationFormContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfigurationFormContext)));
            }
        }

        public NorrorelObservableCollection<ListConfiguration> AllConfigurations
        {
            get => _allConfigurations;
            private set
            {
                if (Equals(_allConfigurations, value))
                {
                    return;
                }

                _allConfigurations = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllConfigurations)));
            }
        }

        public ListConfiguration Configuration
        {
            get => _configuration;
            private set
            {
                if (Equals(_configuration, value))
                {
                    return;
                }

                _configuration = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Configuration)));
            }
        }

        /// <summary>
        /// Its Settings flags are read by RegisterTabsToShow and Compare, so it must be set before
        /// the first compare; InitializeConfigurations ensures that.
        /// </summary>
        public Configuration SelectedConfiguration
        {
            get => _selectedConfiguration;
            private set
            {
                if (Equals(_selectedConfiguration, value))
                {
                    return;
                }

                _selectedConfiguration = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedConfiguration)));
            }
        }

        /// <summary>
        /// The five visibility flags come from the caller or, for prices, from permissions, and
        /// never change afterwards.
        /// </summary>
        public bool IsParametersVisible { get; }

        public bool IsCompositionVisible { get; }
        
        public bool IsConsolidatedCompositionVisible { get; }

        public bool IsPriceVisible { get; }

        public bool IsDeclarationVisible { get; }

        // hides most pricelist, but Gridcontext is always visible
        public bool ShowIngredientPricelist => Permissions.ShowPrices && (IsTargetRecipeOrProduct || IsTargetDimensions);

        /// <summary>
        /// Created once in CreateShellControls and runs Compare asynchronously.
        /// </summary>
        public ICommand CompareCommand
        {
            get => _compareCommand;
            private set
            {
                if (Equals(_compareCommand, value))
                {
                    return;
                }

                _compareCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareCommand)));
            }
        }

        /// <summary>
        /// Invoked once when the dialog closes and then cleared, so a second deactivation with
        /// close does not call it again.
        /// </summary>
        public Action CloseCallback
        {
            get => _closeCallback;
            private set
            {
                if (Equals(_closeCallback, value))
                {
                    return;
                }

                _closeCallback = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CloseCallback)));
            }
        }

        public List<DialogButton> DialogButtons
        {
            get => _dialogButtons;
            set
            {
                if (Equals(_dialogButtons, value))
                {
                    return;
                }

                _dialogButtons = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DialogButtons)));
            }
        }

        /// <summary>
        /// Public setter; besides the handlers here, the nutrient setters below raise it without
        /// checking SolutionAvailable.
        /// </summary>
        public bool IsOutOfSync
        {
            get => _isOutOfSync;
            set
            {
                if (_isOutOfSync == value)
                {
                    return;
                }

                _isOutOfSync = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOutOfSync)));
            }
        }

        /// <summary>
        /// These interface views point to the same objects as the private fields, so a refresh
        /// through one is seen through the other.
        /// </summary>
        public ICompareRecipeTabViewModel<CompareRecipeCompositionRowCollection, CompareRecipeCompositionRow> CompositionControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeConsolidatedCompositionRowCollection, CompareRecipeConsolidatedCompositionRow> ConsolidatedCompositionControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeAnalysisRowCollection, CompareRecipeAnalysisRow> AnalysisControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeInputParametersRowCollection, CompareRecipeInputParametersRow> InputParametersControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeResultParametersRowCollection, CompareRecipeResultParametersRow> ResultParametersControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipePriceRowCollection, CompareRecipePriceRow> PriceControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeFrameworkCompositionRowCollection, CompareRecipeFrameworkCompositionRow> FrameworkCompositionControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeFrameworkAnalysisRowCollection, CompareRecipeFrameworkAnalysisRow> FrameworkAnalysisControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionCompositionRowCollection, CompareRecipeDimensionCompositionRow> DimensionCompositionControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionConsolidatedCompositionRowCollection, CompareRecipeDimensionConsolidatedCompositionRow> DimensionConsolidatedCompositionControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionAnalysisRowCollection, CompareRecipeDimensionAnalysisRow> DimensionAnalysisControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionPriceRowCollection, CompareRecipeDimensionPriceRow> DimensionPriceControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow> ExternalSumControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow> DimensionExternalSumControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow> ExternalRatioControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow> DimensionExternalRatioControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeExternalConstraintRowCollection, CompareRecipeExternalConstraintRow> ExternalCombinationControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow> DimensionExternalCombinationControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeOverviewRowCollection, CompareRecipeOverviewRow> OverviewControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionOverviewRowCollection, CompareRecipeDimensionOverviewRow> DimensionOverviewControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeFrameworkOverviewRowCollection, CompareRecipeFrameworkOverviewRow> FrameworkOverviewControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDeclarationRowCollection, CompareRecipeDeclarationRow> DeclarationControlViewModel { get; }
        public ICompareRecipeTabViewModel<CompareRecipeDimensionDeclarationRowCollection, CompareRecipeDimensionDeclarationRow> DimensionDeclarationControlViewModel { get; }

        #region GetUserTemplateKey

        /// <summary>
        /// Builds a key per source recipe in the compare category by joining the key name and the
        /// recipe id; for a key named Filter and recipe 42 the name is Filter_42.
        /// </summary>
        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(
                BestmixUserSettingCategory.CompareRecipe,
                $"{userSettingKey.Name}_{SourceRecipe.Id}");
        }
        /// <summary>
        /// Recomputed on each access from the current SourceRecipe, so after the recipe is replaced
        /// the filter setting is read and written under the new recipe's id.
        /// </summary>
        private NorrorelUserSettingKey _filterUserSettings => GetOrCreateUserTemplateKey(UserSettingKey.CompareRecipe_UniversalFilter);
        /// <summary>
        /// Builds a key shared by all recipes that use the same template. A template linked to a
        /// user settings table uses that table's id and the user settings table type name;
        /// otherwise the template's own id and the domain type name of its runtime type are used. A
        /// null template throws.
        /// </summary>
        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, IFormulaRelatedTemplate formulaRelatedTemplate)
        {
            if (formulaRelatedTemplate is null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Tried to get a settings key for which {nameof(formulaRelatedTemplate)} is required but was null. Please verify!");
            }

            // For a template with UserSettingsTableId 7 and key name Grid the name becomes Grid_7
            // followed by the user settings table type name, so templates sharing that table share
            // the layout.
            if (formulaRelatedTemplate.UserSettingsTableId != null)
            {
                return NorrorelUserSettingKey.GetOrCreateKey(
                    BestmixUserSettingCategory.Recipe,
                    $"{userSettingKey.Name}_{formulaRelatedTemplate.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}");
            }

            return NorrorelUserSettingKey.GetOrCreateKey(
                BestmixUserSettingCategory.Recipe,
                $"{userSettingKey.Name}_{formulaRelatedTemplate.Id}_{NorrorelDomainType.GetByType(formulaRelatedTemplate.GetType()).Name}");
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Collections must exist before the shell controls, because the lookups capture those
        /// collection instances. FilterViewName must be read before ApplyInitialState, since
        /// InitializeSource builds the filter dropdown from it; with no stored value the All filter
        /// name is used.
        /// </summary>
        public override async Task OnInitialized()
        {
            InitializeCollections();
            CreateShellControls();
            FilterViewName = UserSettingsService.Data.GetValueForKey(_filterUserSettings.Name) ?? BestmixCompareRecipeFilter.All.Name;

            await ApplyInitialState();
        }

        /// <summary>
        /// Swaps in the refreshed recipe and the new translated enum key only; the source formula
        /// already held in the shared state, the targets and the out of sync flag are left as they
        /// were.
        /// </summary>
        public Task OnAfterEntityRefreshed(Recipe sourceRecipe, FormulaTranslatedEnumHelper translatedEnumHelper)
        {
            SourceRecipe = sourceRecipe;
            _sharedState.TranslatedEnumKey = translatedEnumHelper.Token;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates empty collections that later steps fill with AddRange; the lookups built in
        /// CreateShellControls hold these very instances, so they must not be replaced afterwards.
        /// </summary>
        private void InitializeCollections()
        {
            AllSourceTypes = new NorrorelObservableCollection<BestmixCompareRecipeType>(BestmixCompareRecipeType.GetAll());
            AllTargetProductMasters = new NorrorelObservableCollection<ListProductMaster>();
            AllTargetVersions = new NorrorelObservableCollection<ListProduct>();
            AllTargetRecipes = new NorrorelObservableCollection<ListRecipe>();
            TargetDimensions = new List<ListDimension>();
            AllTargetDimensions = new NorrorelObservableCollection<ListDimension>();
            AllIngredientPricelists = new NorrorelObservableCollection<ListIngredientPricelist>();
            AllConfigurations = new NorrorelObservableCollection<ListConfiguration>();
        }

        /// <summary>
        /// Builds the target, pricelist and configuration contexts, the compare command and the OK
        /// button. The source contexts and filters are built later in InitializeSource, because
        /// they depend on whether the source has an active product.
        /// </summary>
        private void CreateShellControls()
        {
            CreateAndSetTargetContexts();
            CreateAndSetPricelistContext();
            CreateAndSetConfigurationFormContext();

            CompareCommand = CreateCompareCommand();
            DialogButtons = CreateOkButton();
        }

        /// <summary>
        /// Resets the result flags, then loads in a fixed order. The source comes first because
        /// InitializeTarget reads SourceHasActiveProduct and the loaded active product;
        /// configurations come last. If any step throws, CompareEnabled stays false.
        /// </summary>
        private async Task ApplyInitialState()
        {
            SolutionAvailable = false;
            CompareEnabled = false;
            IsOutOfSync = false;

            await InitializeSource();
            await InitializeTarget();
            await InitializeDimension();
            await InitializePricelist();
            await InitializeConfigurations();

            CompareEnabled = true;
        }

        /// <summary>
        /// Rebuilds Items from scratch on each compare, in a fixed tab order. A tab is added when
        /// the configuration enables it and, where one applies, the dialog level visibility flag is
        /// also true. For example, a recipe target whose configuration enables only Analysis and
        /// Overview yields Items holding the analysis tab then the overview tab.
        /// </summary>
        private void RegisterTabsToShow()
        {
            Items.Clear();

            // The branches are tried in order recipe or product, framework, dimensions; when no
            // flag is set, Items stays empty. SelectedConfiguration must not be null here.
            if (IsTargetRecipeOrProduct)
            {
                if (IsCompositionVisible && SelectedConfiguration.Settings.Composition)
                {
                    Items.Add(_compositionControlViewModel);
                }
                
                if (IsConsolidatedCompositionVisible && SelectedConfiguration.Settings.ConsolidatedComposition)
                {
                    Items.Add(_consolidatedCompositionControlViewModel);
                }

                if (SelectedConfiguration.Settings.Analysis)
                {
                    Items.Add(_analysisControlViewModel);
                }

                if (IsParametersVisible)
                {
                    if (SelectedConfiguration.Settings.InputParameters)
                    {
                        Items.Add(_inputParametersControlViewModel);
                    }

                    if (SelectedConfiguration.Settings.ResultParameters)
                    {
                        Items.Add(_resultParametersControlViewModel);
                    }
                }

                if (IsPriceVisible && SelectedConfiguration.Settings.Price)
                {
                    Items.Add(_priceControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalSum)
                {
                    Items.Add(_externalSumControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalRatio)
                {
                    Items.Add(_externalRatioControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalCombination)
                {
                    Items.Add(_externalCombinationControlViewModel);
                }

                if (IsDeclarationVisible && SelectedConfiguration.Settings.Declaration)
                {
                    Items.Add(_declarationControlViewModel);
                }

                if (SelectedConfiguration.Settings.Overview)
                {
                    Items.Add(_overviewControlViewModel);
                }
            }
            else if (IsFrameworkCompare)
            {
                // Framework tabs appear only when the source has at least one material or nutrient
                // constraint with a min max or limits command id; otherwise that tab is skipped
                // even if the configuration enables it.
                if (SourceRecipe.MaterialConstraints.Any(x => x.MinMaxCommandId != null || x.LimitsCommandId != null) && SelectedConfiguration.Settings.Composition)
                {
                    Items.Add(_frameworkCompositionControlViewModel);
                }
                if (SourceRecipe.NutrientConstraints.Any(x => x.MinMaxCommandId != null || x.LimitsCommandId != null) && SelectedConfiguration.Settings.Analysis)
                {
                    Items.Add(_frameworkAnalysisControlViewModel);
                }
                if (SelectedConfiguration.Settings.Overview)
                {
                    Items.Add(_frameworkOverviewControlViewModel);
                }
            }
            else if (IsTargetDimensions)
            {
                if (IsCompositionVisible && SelectedConfiguration.Settings.Composition)
                {
                    Items.Add(_dimensionCompositionControlViewModel);
                }

                if (IsConsolidatedCompositionVisible && SelectedConfiguration.Settings.ConsolidatedComposition)
                {
                    Items.Add(_dimensionConsolidatedCompositionControlViewModel);
                }

                if (SelectedConfiguration.Settings.Analysis)
                {
                    Items.Add(_dimensionAnalysisControlViewModel);
                }

                if (IsPriceVisible && SelectedConfiguration.Settings.Price)
                {
                    Items.Add(_dimensionPriceControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalSum)
                {
                    Items.Add(_dimensionExternalSumControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalRatio)
                {
                    Items.Add(_dimensionExternalRatioControlViewModel);
                }

                if (SelectedConfiguration.Settings.ExternalCombination)
                {
                    Items.Add(_dimensionExternalCombinationControlViewModel);
                }

                if (IsDeclarationVisible && SelectedConfiguration.Settings.Declaration)
                {
                    Items.Add(_dimensionDeclarationControlViewModel);
                }

                if (SelectedConfiguration.Settings.Overview)
                {
                    Items.Add(_dimensionOverviewControlViewModel);
                }
            }
        }

        /// <summary>
        /// Fetches the active product of the source's product master when one is linked, then
        /// builds the source type selector and the filter dropdown. Compare calls this again to
        /// reload the product, so both controls are rebuilt then; on a failed response the previous
        /// active product and flag stay as they were.
        /// </summary>
        private async Task InitializeSource()
        {
            if (SourceRecipe.ActiveProductProductMasterId != null)
            {
                FunctionResponse functionResponse =
                    await ApiClient.ExecuteFunction(
                        ApiFunction.GetActiveProductInitializedForClientByMasterId,
                        new Product(),
                        new FunctionArgument().WithInt(SourceRecipe.ActiveProductProductMasterId.Value)
                    );

                if (functionResponse != null && functionResponse.Success)
                {
                    // The flag follows the deserialized result, so an empty result body leaves the
                    // source without an active product.
                    _sourceActiveProduct = functionResponse.Result.Json.FromJson<Product>();
                    SourceHasActiveProduct = _sourceActiveProduct != null;
                }
            }

            CreateAndSetSourceFormulaContexts();
            CreateFilters();
        }

        /// <summary>
        /// Loads the readable product masters, preselects a target, then loads the readable recipes
        /// for the recipe lookup. The reference recipe wins when it is readable and either not
        /// blocked or the user may ignore blocked recipes; otherwise the master of the source's
        /// active product is preselected if it is in the list.
        /// </summary>
        private async Task InitializeTarget()
        {
            IList<ListProductMaster> productMasters = await ApiClient.GetListObjects<ListProductMaster>(
                new ApiFilter
                {
                    { nameof(ListProductMaster.HasReadPermission), "True" }
                });
            AllTargetProductMasters.AddRange(productMasters);

            if (SourceRecipe.ReferenceRecipeId != null
                && SourceRecipe.ReferenceRecipe.HasReadPermission
                && (!SourceRecipe.ReferenceRecipe.BlockedRecipe || _hasPermissionIgnoreBlockedRecipes))
            {
                // Switching the type with no master selected only clears the target; the recipe
                // change that follows then loads the reference recipe, because TargetRecipe is
                // still null and differs from it. Neither call marks the dialog out of sync.
                await OnTargetTypeChanged(
                    BestmixCompareRecipeType.Recipe.Name,
                    false
                );
                await OnTargetRecipeChanged(
                    SourceRecipe.ReferenceRecipe,
                    false,
                    false
                );
            }
            else
            {
                if (SourceHasActiveProduct)
                {
                    // SingleOrDefault yields null when the master is not readable and throws if
                    // the list holds the same id twice.
                    ListProductMaster targetProductMaster = AllTargetProductMasters
                        .SingleOrDefault(productMaster => productMaster.Id == _sourceActiveProduct.ProductMasterId);
                    if (targetProductMaster is not null)
                    {
                        await OnTargetProductChanged(
                            targetProductMaster,
                            false,
                            false
                        );
                    }
                }
            }

            IList<ListRecipe> recipes = await ApiClient.GetListObjects<ListRecipe>(
                new ApiFilter
                {
                    { nameof(ListRecipe.HasReadPermission), "True" }
                });

            // Without the ignore permission, blocked recipes are removed so they cannot be picked
            // as a target.
            if (!_hasPermissionIgnoreBlockedRecipes)
            {
                recipes = recipes.Where(x => !x.BlockedRecipe).ToList();
            }

            // The source recipe is excluded by id, so it cannot be compared with itself as a
            // recipe target.
            AllTargetRecipes.AddRange(
                recipes
                    .Where(recipe => recipe.Id != SourceRecipe.Id)
            );
        }

        /// <summary>
        /// Only readable dimensions are offered; the list is loaded once and not filtered further.
        /// </summary>
        private async Task InitializeDimension()
        {
            var allDimensions = await ApiClient.GetListObjects<ListDimension>(
                new ApiFilter
                {
                    { nameof(ListDimension.HasReadPermission), "True" }
                });

            AllTargetDimensions.AddRange(allDimensions);
        }

        private async Task InitializePricelist()
        {
            var availablePricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(
                new ApiFilter
                {
                    { nameof(ListIngredientPricelist.HasReadPermission), "True" }
                }
            );

            AllIngredientPricelists.AddRange(availablePricelists);

            // Preselects the source recipe's pricelist when it is among the readable ones,
            // otherwise sets null; SetPricelist also stores the choice in the shared state.
            SetPricelist(AllIngredientPricelists.SingleOrDefault(pricelist => pricelist.Id == SourceRecipe.IngredientPricelistId));
        }

        /// <summary>
        /// Offers only configurations of the compare recipe composed type and restores the last one
        /// the user chose, which OnDeactivated saves as a JSON integer. When nothing is stored or
        /// the stored id is not in the list, a default configuration is built instead.
        /// </summary>
        private async Task InitializeConfigurations()
        {
            List<ListConfiguration> allCompareRecipeConfigurations = (await ApiClient.GetListObjects<ListConfiguration>())
                .Where(x => x.ConfigurationComposedTypeName == BestmixConfigurationComposedType.CompareRecipe.Name)
                .ToList();

            AllConfigurations.AddRange(allCompareRecipeConfigurations);

            string userSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.Configuration_Recipe_CompareRecipe_Dialog.Name);

            // User setting with the last chosen configuration
            if (userSetting is not null)
            {
                int lastChosenConfigurationId = userSetting.FromJson<int>();
                Configuration = AllConfigurations.FirstOrDefault(x => x.Id == lastChosenConfigurationId);
            }

            if (Configuration is not null)
            {
                // The list entry holds only summary data, so the full configuration with its
                // Settings is taken from the domain object cache.
                SelectedConfiguration = await SharedBusinessServices.DomainObjectCache.Cache<Configuration>(Configuration.Id, true);
            }
            else 
            {
                SelectedConfiguration = await CreateNewRecipeCompareConfiguration();
            }
        }

        /// <summary>
        /// A blocked source shows an error but is still stored; Compare checks again and refuses to
        /// run. The pricelist customer filter is reapplied because it depends on both formulas.
        /// </summary>
        private void SetSource(Formula sourceFormula)
        {
            if (HasBlockedFormulas(sourceFormula))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleForBlockedMaterials, BestmixToken.UILabel_CompareRecipe, MsgBoxButton.Ok, MsgBoxImage.Error);
            }
            _sharedState.SourceFormula = sourceFormula;
            ApplyPricelistCustomerFilter();
        }

        /// <summary>
        /// Accepts null to clear the target: HasBlockedFormulas returns false for null and the
        /// customer filter returns early while either formula is missing.
        /// </summary>
        private void SetTarget(Formula targetFormula)
        {
            if (HasBlockedFormulas(targetFormula))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleForBlockedMaterials, BestmixToken.UILabel_CompareRecipe, MsgBoxButton.Ok, MsgBoxImage.Error);
            }
            _sharedState.TargetFormula = targetFormula;
            ApplyPricelistCustomerFilter();
        }
        
        /// <summary>
        /// For dimension targets. A null or empty list marks the target phase dirty; otherwise the
        /// first blocked formula shows a single error and marks it dirty, and a list with no
        /// blocked formula clears the flag. The list is stored in every case, even when it is null
        /// or blocked.
        /// </summary>
        private void SetTargets(List<Formula> targetFormulas)
        {
            if (targetFormulas.IsNullOrEmpty())
            {
                _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
            }
            else
            {
                var hasBlockedFormula = false;
                foreach (var formula in targetFormulas)
                {
                    if (HasBlockedFormulas(formula))
                    {
                        hasBlockedFormula = true;
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleForBlockedMaterials, BestmixToken.UILabel_CompareRecipe, MsgBoxButton.Ok, MsgBoxImage.Error);
                        _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                        break;
                    }
                }
            
                if (!hasBlockedFormula)
                {
                    _sharedState.TargetPhase.ClearDirty(CompareFormulaPhase.InitializedForClient);
                }
            }

            _sharedState.TargetDimensionFormulas = targetFormulas;
        }
        
        /// <summary>
        /// Returns false for null and for users with the ignore-blocked permission, which is
        /// queried on each call; otherwise it asks BlockedRecipeHelper whether any included formula
        /// is blocked.
        /// </summary>
        private bool HasBlockedFormulas(Formula formula)
        {
            return formula is not null && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) && BlockedRecipeHelper.HasBlockedIncludedFormulas(formula);
        }

        /// <summary>
        /// Stops at the first blocked formula and returns false for an empty list. A null list
        /// would fail in the loop, so Compare checks for null or empty before calling it.
        /// </summary>
        private bool HasBlockedFormulas(List<Formula> formulas)
        {
            foreach (var formula in formulas)
            {
                if (HasBlockedFormulas(formula))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Entry point for edits made outside the dialog; passing true when an included ingredient
        /// changed arms the reload of the target recipe and of the products on the next compare.
        /// </summary>
        public void OnFormulaChanged(bool includedIngredientEdited)
        {
            NotifyRefreshNeeded(includedIngredientEdited);
        }

        /// <summary>
        /// Both reload flags are set together by NotifyRefreshNeeded and consumed separately in
        /// Compare.
        /// </summary>
        private bool _reloadTargetRecipeNeeded = false;
        private bool _reloadProductNeeded = false;
        /// <summary>
        /// Holds the RecalculateProductAnalysis setting of the last compare, so a switch from on to
        /// off also forces a product reload.
        /// </summary>
        private bool _previousRecalculateProductAnalysis = false;

        /// <summary>
        /// Has no effect before the first compare. After it, any change marks the result out of
        /// sync, and an included ingredient edit also arms both reload flags; for example, editing
        /// an ingredient before the first compare leaves IsOutOfSync false.
        /// </summary>
        private void NotifyRefreshNeeded(bool includedIngredientEdited = false)
        {
            if (SolutionAvailable)
            {
                IsOutOfSync = true;
                if (includedIngredientEdited)
                {
                    _reloadTargetRecipeNeeded = _reloadProductNeeded = true;
                }
            }
        }

        #endregion Initialization

        #region Source Contexts

        /// <summary>
        /// With an active product, the source may be any type except Dimensions and Framework;
        /// without one, only the recipe type is offered and the field is disabled. A change goes
        /// through OnSourceTypeChanged and marks the result out of sync.
        /// </summary>
        private void CreateAndSetSourceFormulaContexts()
        {
            SourceFormulaText = SourceRecipe.DisplayValue;

            var removedTypes = new BestmixCompareRecipeType[]
            {
                BestmixCompareRecipeType.Dimensions,
                BestmixCompareRecipeType.Framework
            };

            var allSourceTypes = SourceHasActiveProduct
                                ? BestmixCompareRecipeType.GetAllExcept(removedTypes)
                                : BestmixCompareRecipeType.GetRecipe();

            var sourceTypeFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = true,
                LabelWidth = 100
            };
            sourceTypeFormContext.AddFieldEnumLookup(
                    BestmixToken.UILabel_Compare,
                    x => x.SourceTypeName,
                    allSourceTypes,
                    sourceTypeName => OnSourceTypeChanged(sourceTypeName, true),
                    DisplayWidth.Huge150
                )
                .WithDynamicIsEnabled(() => SourceHasActiveProduct);

            SourceTypeFormContext = sourceTypeFormContext;
        }

        /// <summary>
        /// Builds one filter dropdown listing all compare filters, with the current FilterViewName
        /// checked and All as the default, then wraps it in the single filter button. FilterEdited
        /// is called once so the button shows the restored selection.
        /// </summary>
        private void CreateFilters()
        {
            var allFilterButtons = new NorrorelMenuItemCollection();
            var filterDropdownContext = new NorrorelFilterDropdownContext();
            filterDropdownContext.AddEnumFilterCheckFieldsOr(
                BestmixCompareRecipeFilter.GetAll(),
                BestmixCompareRecipeFilter.GetByName(FilterViewName),
                BestmixToken.UiLabel_FilterView,
                OnFilterFieldEdited
            );

            filterDropdownContext.DefaultFilterValues.Add(BestmixCompareRecipeFilter.All);

            MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
            // The selected values are kept per key in a set, so the second add of the same name
            // further down changes nothing.
            filterDropdownContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            filterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(FilterViewName);
            CompareRecipeFilterDropdownContext = filterDropdownContext;
            var filterButton = new NorrorelMenuFilterButton(CompareRecipeFilterDropdownContext);
            filterButton.Filtercontext.FilterEdited();
            allFilterButtons.Add(filterButton);

            CompareRecipeButtons = allFilterButtons;

            if (FilterViewName != null)
            {
                CompareRecipeFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(FilterViewName);
            }
        }

        /// <summary>
        /// Keeps a single selected filter name, saves it under the per recipe key, and pushes it to
        /// the tabs only when a result exists. The first filter button is always present because
        /// CreateFilters adds it.
        /// </summary>
        private Task OnFilterFieldEdited(FilterArgs arg)
        {
            var filterName = arg.FilterFieldName;
            FilterViewName = filterName;
            CompareRecipeFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
            CompareRecipeFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(FilterViewName);

            UserSettingsService.Data.SetValueForKey(_filterUserSettings.Name, FilterViewName);

            if (SolutionAvailable)
            {
                ApplyFilters();
            } 
            
            CompareRecipeButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pushes the same filter name to the tabs of the active target kind. Composition,
        /// consolidated composition and declaration tabs follow their visibility flags; the others
        /// get the filter whether or not they are in Items.
        /// </summary>
        private void ApplyFilters()
        {
            if (IsTargetRecipeOrProduct)
            {
                if (IsCompositionVisible)
                {
                    _compositionControlViewModel.ApplyFilter(FilterViewName);
                }
                
                if (IsConsolidatedCompositionVisible)
                {
                    _consolidatedCompositionControlViewModel.ApplyFilter(FilterViewName);
                }
                _analysisControlViewModel.ApplyFilter(FilterViewName);
                _externalSumControlViewModel.ApplyFilter(FilterViewName);
                _externalRatioControlViewModel.ApplyFilter(FilterViewName);
                _externalCombinationControlViewModel.ApplyFilter(FilterViewName);
                if (IsDeclarationVisible)
                {
                    _declarationControlViewModel.ApplyFilter(FilterViewName);
                }
                _overviewControlViewModel.ApplyFilter(FilterViewName);
                _inputParametersControlViewModel.ApplyFilter(FilterViewName);
                _resultParametersControlViewModel.ApplyFilter(FilterViewName);
                _priceControlViewModel.ApplyFilter(FilterViewName);
                
            }
            else if (IsFrameworkCompare)
            {
                _frameworkCompositionControlViewModel.ApplyFilter(FilterViewName);
                _frameworkAnalysisControlViewModel.ApplyFilter(FilterViewName);
                _frameworkOverviewControlViewModel.ApplyFilter(FilterViewName);
            }
            else if (IsTargetDimensions)
            {
                if (IsCompositionVisible)
                {
                    _dimensionCompositionControlViewModel.ApplyFilter(FilterViewName);
                }
                if (IsConsolidatedCompositionVisible)
                {
                    _dimensionConsolidatedCompositionControlViewModel.ApplyFilter(FilterViewName);
                }
                _dimensionAnalysisControlViewModel.ApplyFilter(FilterViewName);
                _dimensionExternalSumControlViewModel.ApplyFilter(FilterViewName);
                _dimensionExternalRatioControlViewModel.ApplyFilter(FilterViewName);
                _dimensionExternalCombinationControlViewModel.ApplyFilter(FilterViewName);
                if (IsDeclarationVisible)
                {
                    _dimensionDeclarationControlViewModel.ApplyFilter(FilterViewName);
                }
                _dimensionPriceControlViewModel.ApplyFilter(FilterViewName);
                _dimensionOverviewControlViewModel.ApplyFilter(FilterViewName);
            }
        }

        #endregion

        #region Target Contexts

        /// <summary>
        /// Picks the source formula by type name: the recipe itself or the loaded active product.
        /// The product type is offered only when an active product exists, so _sourceActiveProduct
        /// is set on that path; any other name throws.
        /// </summary>
        private Task OnSourceTypeChanged(string sourceTypeName, bool notifyRefreshNeeded)
        {
            if (notifyRefreshNeeded)
            {
                NotifyRefreshNeeded();
            }
            SourceTypeName = sourceTypeName;

            if (SourceTypeName == BestmixCompareRecipeType.Recipe.Name)
            {
                SetSource(SourceRecipe);
            }
            else if (SourceTypeName == BestmixCompareRecipeType.Product.Name)
            {
                SetSource(_sourceActiveProduct);
            }
            else
            {
                throw new NotImplementedException("BestmixCompareRecipeType " + SourceTypeName);
            }

            // The displayed text is read back from the shared state, so it shows whatever
            // SetSource stored.
            SourceFormulaText = _sharedState.SourceFormula.DisplayValue;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts with Product as the target kind, then trims the type list: Framework is removed
        /// when the source has no push/pull data, Dimensions when the feature is missing or
        /// disabled in the settings. The type field is required only while the target is a recipe
        /// or a product.
        /// </summary>
        private void CreateAndSetTargetContexts()
        {
            IsTargetProduct = true;
            IsTargetRecipe = false;
            IsTargetDimensions = false;
            IsFrameworkCompare = false;
            var availableTargetTypes = BestmixCompareRecipeType.GetAll();
            if (!SourceRecipe.HasPushPullData)
            {
                availableTargetTypes.Remove(BestmixCompareRecipeType.Framework);
            }

            if (!Permissions.HasFeature(BestmixFeature.Dimension) || !_applicationSettings.UseDimensions)
            {
                availableTargetTypes.Remove(BestmixCompareRecipeType.Dimensions);
            }

            var targetTypeFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = true,
                LabelWidth = 100
            };
            targetTypeFormContext
                .AddFieldEnumLookup(
                    BestmixToken.UILabel_With,
                    x => x.TargetTypeName,
                    availableTargetTypes,
                    targetTypeName => OnTargetTypeChanged(targetTypeName, true),
                    DisplayWidth.Huge150
                )
                .WithDynamicIsRequired(() => IsTargetRecipeOrProduct);

            TargetTypeFormContext = targetTypeFormContext;

            TargetProductFormContext = CreateTargetProductContext();
            TargetVersionFormContext = CreateTargetVersionContext();
            TargetRecipeFormContext = CreateTargetRecipeContext();
            TargetDimensionsFormContext = CreateTargetDimensionContext();
        }

        /// <summary>
        /// Sets the four kind flags from the name, then adapts the target. Product with a master
        /// reloads that master forcibly; any other type with a master tries to pick a recipe linked
        /// to it; with no master, the version or the recipe is cleared along with the target.
        /// </summary>
        private async Task OnTargetTypeChanged(string targetTypeName, bool notifyRefreshNeeded)
        {
            if (notifyRefreshNeeded)
            {
                NotifyRefreshNeeded();
            }
            TargetTypeName = targetTypeName;

            IsTargetProduct = TargetTypeName == BestmixCompareRecipeType.Product.Name;
            IsTargetRecipe = TargetTypeName == BestmixCompareRecipeType.Recipe.Name;
            IsTargetDimensions = TargetTypeName == BestmixCompareRecipeType.Dimensions.Name;
            IsFrameworkCompare = TargetTypeName == BestmixCompareRecipeType.Framework.Name;

            if (IsTargetProduct && TargetProductMaster is not null)
            {
                await OnTargetProductChanged(TargetProductMaster, true, false);
            }
            else if (!IsTargetProduct && TargetProductMaster is not null)
            {
                // Product Master -> Recipe
                TargetRecipe = AllTargetRecipes.FirstOrDefault(recipe => recipe.ActiveProductProductMasterId == TargetProductMaster.Id);

                // Dimensions and Framework also take this branch when a master is set. For
                // example, switching from product master M to Recipe picks the first listed recipe
                // whose active product master is M and loads it; if none exists the target is
                // cleared.
                if (TargetRecipe is null)
                {
                    SetTarget(null);
                }
                else
                {
                    await OnTargetRecipeChanged(
                        TargetRecipe,
                        true,
                        false
                    );
                }
            }
            else
            {
                if (IsTargetProduct)
                {
                    TargetVersion = null;
                }
                else if (TargetRecipe is not null)
                {
                    TargetRecipe = null;
                }

                SetTarget(null);
            }
        }

        /// <summary>
        /// Copies the InitializedForClient dirty flag of the source active product phase onto the
        /// target phase, used when the target is that very product object.
        /// </summary>
        private void SyncTargetPhaseToSourceActiveProduct()
        {
            if (_sharedState.SourceActiveProductPhase.IsDirty(CompareFormulaPhase.InitializedForClient))
            {
                _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
            }
            else
            {
                _sharedState.TargetPhase.ClearDirty(CompareFormulaPhase.InitializedForClient);
            }
        }

        /// <summary>
        /// Both the grid selection and the lookup edit route to OnTargetProductChanged without
        /// forcing, so picking the master already selected does nothing, while a different one
        /// marks the result out of sync.
        /// </summary>
        private NorrorelFormContext2<CompareRecipeDialogViewModel> CreateTargetProductContext()
        {
            var targetFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = false,
                NoValidationRequired = false
            };

            var gridContextLookupEdit = GridContextBuilder.CreateLookupEditContext(AllTargetProductMasters);
            gridContextLookupEdit
                   .AddSelectFromListSingle(
                       this,
                       () => AllTargetProductMasters,
                       productMaster => OnTargetProductChanged(
                           productMaster,
                           false,
                           true
                       ));

            targetFormContext.AddFieldLookupedit(
                                  NorrorelTranslateToken.Empty,
                                  x => x.TargetProductMaster,
                                  gridContextLookupEdit,
                                  DisplayWidth.OneAndAHalf600,
                                  false,
                                  productMaster => OnTargetProductChanged(
                                      productMaster,
                                      false,
                                      true
                                  )
                              )
                              .WithDynamicIsRequired(() => IsTargetRecipeOrProduct)
                              .WithShowFailureIndicator(false);

            return targetFormContext;
        }

        /// <summary>
        /// Builds the version lookup over AllTargetVersions, shows the Version member and applies
        /// VersionFilter each time it is read. Clearing is hidden and null input refused, so a
        /// version cannot be emptied from the field.
        /// </summary>
        private NorrorelFormContext2<CompareRecipeDialogViewModel> CreateTargetVersionContext()
        {
            // A separate settings instance is created here from the client context; only its
            // UseRecipeVersions flag is read.
            ApplicationSettings applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            var targetFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = false,
                NoValidationRequired = false
            };

            var versionGridContext = BestmixFormContextBuilderExtensions.CreateProductVersionGridContext();
            var gridContextLookupEdit = GridContextBuilder.HydrateLookupEditContext(versionGridContext, () => AllTargetVersions);
            gridContextLookupEdit.LookupDisplayMember = nameof(ListProduct.Version);
            gridContextLookupEdit.DynamicFixedFilter = () => VersionFilter;
            gridContextLookupEdit
                   .AddSelectFromListSingle(
                       this,
                       () => AllTargetVersions,
                       targetVersion => OnTargetVersionChanged(
                           targetVersion,
                           true
                       ));

            // The visibility argument is computed once here; CreateAndSetTargetContexts has
            // already set IsTargetProduct to true before this runs.
            targetFormContext.AddFieldLookupedit(
                           NorrorelTranslateToken.Field_Version,
                           x => x.TargetVersion,
                           gridContextLookupEdit,
                           DisplayWidth.Default150,
                           false,
                           targetVersion => OnTargetVersionChanged(
                               targetVersion,
                               true
                           )
                       )
                  .WithHideClear(true)
                  .WithAllowNullInput(false)
                  .WithDynamicIsRequired(() => IsTargetRecipeOrProduct)
                  .WithShowFailureIndicator(false)
                  .WithIsVisible(IsTargetProduct || applicationSettings.UseRecipeVersions);

            return targetFormContext;
        }

        /// <summary>
        /// Runs only when the master differs or a refresh is forced. A null master clears the
        /// target; the source's own master reuses the already loaded active product; any other
        /// master is fetched on a background task. Afterwards the versions of that master are
        /// loaded, unless no target formula resulted.
        /// </summary>
        private async Task OnTargetProductChanged(
            ListProductMaster targetProductMaster,
            bool forceRefresh,
            bool notifyRefreshNeeded)
        {
            if (TargetProductMaster != targetProductMaster || forceRefresh)
            {
                // Always refresh on version change. User expects a difference in version target comparison when they select another one
                if (notifyRefreshNeeded) { NotifyRefreshNeeded(); }
                TargetProductMaster = targetProductMaster;

                if (TargetProductMaster is null)
                {
                    SetTarget(null);
                    _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                }
                else if (SourceHasActiveProduct && TargetProductMaster.Id == _sourceActiveProduct.ProductMasterId)
                {
                    // The target becomes the same object as the source active product, so its
                    // phase mirrors the source product phase instead of being marked dirty.
                    SetTarget(_sourceActiveProduct);
                    // #12840: Use active product phase for first active product in a relation. 
                    // All other versions (so target) should use this phase too.
                    SyncTargetPhaseToSourceActiveProduct();
                }
                else
                {
                    // #12872 - Can take a while and releases the UI thread to show a spinner
                    await Task.Run(async () =>
                    {
                        // The flag lets Compare wait until this fetch has stored its target.
                        _isPrefechRunning = true;
                        FunctionResponse functionResponse = await ApiClient.ExecuteFunction(
                            ApiFunction.GetActiveProductInitializedForClientByMasterId,
                            new Product(),
                            new FunctionArgument().WithInt(TargetProductMaster.Id)
                        );

                        if (functionResponse != null && functionResponse.Success)
                        {
                            SetTarget(functionResponse.Result.Json.FromJson<Product>());
                        }
                        else
                        {
                            SetTarget(null);
                        }

                        // Always set for this activity
                        _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                        _isPrefechRunning = false;
                    });
                }

                // With no target formula, the version list, selected version and filter are
                // cleared so no stale versions of another master remain.
                if (_sharedState.TargetFormula is null)
                {
                    AllTargetVersions.Clear();
                    TargetVersion = null;
                    VersionFilter = null;
                }
                else
                {
                    // #12872 - Can take a while and releases the UI thread to show a spinner
                    await Task.Run(async () =>
                    {
                        _isPrefechRunning = true;
                        FunctionResponse functionResponse = await ApiClient.ExecuteFunction(
                            ApiFunction.GetProductsLinkedToMaster,
                            new Product(),
                            functionArgument: new FunctionArgument().WithInt(TargetProductMaster.Id));

                        // A failed response yields an empty list, which leads to the no-version
                        // path below.
                        List<ListProduct> temp = functionResponse != null && functionResponse.Success
                            ? functionResponse.Result.Json.FromJson<List<ListProduct>>()
                            : new List<ListProduct>();
                        // Versions are ordered ascending before one is chosen; for versions 3, 1,
                        // 2 with none active, the list becomes 1, 2, 3 and version 3 is selected.
                        IOrderedEnumerable<ListProduct> products = temp.OrderBy(p => p.Version);
                        AllTargetVersions.ReplaceAll(products);
                        // SingleOrDefault throws if more than one version is flagged active.
                        TargetVersion = AllTargetVersions.SingleOrDefault(product => product.ActiveVersion);

                        if (TargetVersion is null && AllTargetVersions.Any())
                        {
                            // no active version found > check for last version in the list
                            TargetVersion = AllTargetVersions.Last();
                        }

                        // With a version selected, the lookup is filtered to this master; without
                        // one the filter is cleared and the target removed.
                        if (TargetVersion is not null)
                        {
                            VersionFilter = new NorrorelFilter<ListProduct>(x => x.ProductMasterId, NorrorelFilterOperator.Equal, TargetProductMaster.Id);
                        }
                        else
                        {
                            VersionFilter = null;
                            SetTarget(null);
                        }
                        _isPrefechRunning = false;
                    });
                }
            }
        }

        /// <summary>
        /// Runs only for a different version. Null clears the target; the source's active product
        /// is reused by id; any other version is fetched on a background task through
        /// SetTargetProduct.
        /// </summary>
        private async Task OnTargetVersionChanged(
            ListProduct targetVersion,
            bool notifyRefreshNeeded)
        {
            if (TargetVersion != targetVersion)
            {
                if (notifyRefreshNeeded) { NotifyRefreshNeeded(); }
                TargetVersion = targetVersion;
                if (TargetVersion is null)
                {
                    SetTarget(null);
                    _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                }
                else if (SourceHasActiveProduct && TargetVersion.Id == _sourceActiveProduct.Id)
                {
                    SetTarget(_sourceActiveProduct);
                    // #12840: Use active product phase for first active product in a relation. 
                    // All other versions (so target) should use this phase too.
                    SyncTargetPhaseToSourceActiveProduct();
                }
                else
                {
                    // #12872 - Can take a while and releases the UI thread to show a spinner
                    await Task.Run(async () =>
                    {
                        _isPrefechRunning = true;
                        await SetTargetProduct(TargetVersion.Id);
                        _isPrefechRunning = false;
                    });
                }
            }
        }

        /// <summary>
        /// Fetches one product by id and stores it as the target, or clears the target on failure.
        /// The phase is marked dirty either way, and Compare also uses this to reload a product
        /// target.
        /// </summary>
        private async Task SetTargetProduct(int id)
        {
            FunctionResponse functionResponse = await ApiClient.ExecuteFunction(ApiFunction.GetProductInitializedForClientByProductId, new Product(), new FunctionArgument().WithInt(id));
            if (functionResponse != null && functionResponse.Success)
            {
                SetTarget(functionResponse.Result.Json.FromJson<Product>());
            }
            else
            {
                SetTarget(null);
            }
            _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
        }

        /// <summary>
        /// Both selection paths call OnTargetRecipeChanged without forcing and with an out of sync
        /// notification, like the product lookup.
        /// </summary>
        private NorrorelFormContext2<CompareRecipeDialogViewModel> CreateTargetRecipeContext()
        {
            var targetFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = false,
                NoValidationRequired = false
            };

            var gridContextLookupEdit = GridContextBuilder.CreateLookupEditContext(AllTargetRecipes);
            gridContextLookupEdit
                   .AddSelectFromListSingle(
                       this,
                       () => AllTargetRecipes,
                       recipe => OnTargetRecipeChanged(
                           recipe,
                           false,
                           true
                       ));

            targetFormContext.AddFieldLookupedit(
                                  NorrorelTranslateToken.Empty,
                                  x => x.TargetRecipe,
                                  gridContextLookupEdit,
                                  DisplayWidth.OneAndAHalf600,
                                  false,
                                  recipe => OnTargetRecipeChanged(
                                      recipe,
                                      false,
                                      true
                                  )
                              )
                              .WithDynamicIsRequired(() => IsTargetRecipeOrProduct)
                              .WithShowFailureIndicator(false);

            return targetFormContext;
        }

        /// <summary>
        /// Runs only when the recipe differs or a refresh is forced. A null recipe clears the
        /// target; otherwise the recipe is fetched on a background task. The target phase is marked
        /// dirty on both paths, after the load has finished.
        /// </summary>
        private async Task OnTargetRecipeChanged(
            ListRecipe targetRecipe,
            bool forceRefresh,
            bool notifyRefreshNeeded)
        {
            if (TargetRecipe != targetRecipe || forceRefresh)
            {
                // Always refresh on version change. User expects a difference in version target comparison when they select another one
                if (notifyRefreshNeeded) { NotifyRefreshNeeded(); }
                TargetRecipe = targetRecipe;

                if (TargetRecipe is null)
                {
                    SetTarget(null);
                }
                else
                {
                    // #12872 - Can take a while and releases the UI thread to show a spinner
                    await Task.Run(async () =>
                    {
                        _isPrefechRunning = true;
                        await SetTargetRecipe(TargetRecipe.Id);
                        _isPrefechRunning = false;
                    });
                }

                // Always set for this activity
                _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
            }
        }

        /// <summary>
        /// Requests the recipe whose id is TargetRecipe.Id, then keeps the product master selection
        /// in line with that recipe's active product, setting the property directly so no version
        /// list is loaded. A failed response clears the target.
        /// </summary>
        private async Task SetTargetRecipe(int id)
        {
            FunctionResponse functionResponse = await ApiClient.ExecuteFunction(
                ApiFunction.GetRecipeInitializedForClientByRecipeId,
                new Recipe(),
                new FunctionArgument().WithInt(TargetRecipe.Id)
            );

            if (functionResponse != null && functionResponse.Success)
            {

                var recipe = functionResponse.Result.Json.FromJson<Recipe>();
                if (recipe.ActiveProductProductMasterId != null)
                {
                    // The master is replaced only when its id differs, so the instance already
                    // selected in the lookup is kept when it matches.
                    if (recipe.ActiveProductProductMasterId != TargetProductMaster?.Id)
                    {
                        TargetProductMaster = ApiClient.ListObjectCache.Get<ListProductMaster>(recipe.ActiveProductProductMasterId.Value, true);
                    }
                }
                else
                {
                    TargetProductMaster = null;
                }

                SetTarget(recipe);
            }
            else
            {
                SetTarget(null);
            }
        }

        /// <summary>
        /// A checked combo bound to TargetDimensions; the callback keeps only ListDimension items
        /// and passes null through when the selection is null. It is required only for a dimension
        /// target.
        /// </summary>
        private NorrorelFormContext2<CompareRecipeDialogViewModel> CreateTargetDimensionContext()
        {
            var targetFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = false,
                NoValidationRequired = false
            };

            targetFormContext.AddFieldTokenCheckedComboBox(
                                  NorrorelTranslateToken.Empty,
                                  x => x.TargetDimensions,
                                  DisplayWidth.OneAndAHalf600,
                                  () => AllTargetDimensions,
                                  dimensions => OnTargetDimensionChanged(dimensions?.OfType<ListDimension>(), true)
                              )
                              .WithDynamicIsRequired(() => IsTargetDimensions)
                              .WithShowFailureIndicator(false)
                              .WithAllowNullInput(false);

            return targetFormContext;
        }

        /// <summary>
        /// Runs only when the chosen set differs by content. It drops the single target formula,
        /// stores the new list and, for a non-empty selection, builds one target formula per
        /// dimension on a background task.
        /// </summary>
        private async Task OnTargetDimensionChanged(IEnumerable<ListDimension> dimensions, bool notifyRefreshNeeded)
        {
            if (!TargetDimensions.IsEqualTo(dimensions))
            {
                if (notifyRefreshNeeded) { NotifyRefreshNeeded(); }
                _sharedState.TargetFormula = null;
                TargetDimensions = dimensions?.ToList();

                // An empty or null selection stores a null list and marks the target phase dirty
                // through SetTargets.
                if (TargetDimensions.IsNullOrEmpty())
                {
                    SetTargets(null);
                }
                else
                {
                    // #12872 - Can take a while and releases the UI thread to show a spinner
                    await Task.Run(async () =>
                    {
                        _isPrefechRunning = true;
                        // clone recipe
                        // apply dimension
                        // set formula
                        List<Formula> dimensionFormulas = new List<Formula>();
                        // For dimensions A and B this builds two clones of the source recipe, one
                        // with A applied and one with B, stored in selection order as the
                        // dimension target formulas.
                        foreach (ListDimension dimension in dimensions)
                        {
                            Recipe clone = SourceRecipe.Clone();
                            // Included sub recipes are cleared before the dimension is applied and
                            // rebuilt after it, so they match the dimension applied to the clone.
                            clone.IncludedSubRecipes?.Clear();
                            await _formulaDimensionHelper.ApplyFormulaDimension(clone, dimension.Id);
                            await _updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(clone);
                            dimensionFormulas.Add(clone);
                        }

                        SetTargets(dimensionFormulas);
                        _isPrefechRunning = false;
                    });
                }
            }
        }

        #endregion Target Contexts

        #region Pricelist Context

        /// <summary>
        /// The pricelist lookup applies IngredientPricelistFilter each time it is read, so a filter
        /// set later by ApplyPricelistCustomerFilter takes effect without rebuilding this context.
        /// The field is required while prices are shown for the current target kind.
        /// </summary>
        private void CreateAndSetPricelistContext()
        {
            var pricelistFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = true,
                LabelWidth = 100,
                NoValidationRequired = false
            };

            var gridContextLookupEdit = GridContextBuilder.CreateLookupEditContext(AllIngredientPricelists);

            gridContextLookupEdit.DynamicFixedFilter = () => IngredientPricelistFilter;
            gridContextLookupEdit.AddSelectFromListSingle(
                this,
                () => AllIngredientPricelists,
                ingredientPricelist => OnIngredientPricelistChanged(ingredientPricelist, true)
            );

            pricelistFormContext.AddFieldLookupedit(
                                    BestmixToken.Field_Pricelist,
                                    x => x.IngredientPricelist,
                                    gridContextLookupEdit,
                                    DisplayWidth.OneAndAHalf600,
                                    false,
                                    ingredientPricelist => OnIngredientPricelistChanged(ingredientPricelist, true)
                                ).WithDynamicIsRequired(() => ShowIngredientPricelist)
                                .WithShowFailureIndicator(false);

            IngredientPricelistFormContext = pricelistFormContext;
        }

        /// <summary>
        /// Ignores a reselect of the current pricelist; otherwise it marks the result out of sync
        /// and stores the new choice.
        /// </summary>
        private Task OnIngredientPricelistChanged(ListIngredientPricelist ingredientPricelist, bool notifyRefreshNeeded)
        {
            if (IngredientPricelist != ingredientPricelist)
            {
                if (notifyRefreshNeeded) { NotifyRefreshNeeded(); }
                SetPricelist(ingredientPricelist);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs only when both source and target formulas are set. It limits pricelists to customer
        /// ids built from -1 plus the customer of each formula that has one, and drops the current
        /// pricelist when its customer is not among them.
        /// </summary>
        private void ApplyPricelistCustomerFilter()
        {
            if (_sharedState.SourceFormula is null || _sharedState.TargetFormula is null)
            {
                return;
            }

            // For a source with customer 5 and a target without one the list is -1 and 5, so a
            // selected pricelist of customer 8 is cleared.
            var customerIds = new List<int>() { -1 };
            if (_sharedState.SourceFormula.HasCustomer)
            {
                customerIds.Add(_sharedState.SourceFormula.CustomerId);
            }

            if (_sharedState.TargetFormula.HasCustomer)
            {
                customerIds.Add(_sharedState.TargetFormula.CustomerId);
            }

            // Filter on common customers.
            IngredientPricelistFilter = new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, customerIds, false);
            if (IngredientPricelist is not null && !customerIds.Contains(IngredientPricelist.CustomerId))
            {
                SetPricelist(null);
            }
        }

        /// <summary>
        /// Keeps the bound property and the shared state in step; every pricelist change in this
        /// class goes through here.
        /// </summary>
        private void SetPricelist(ListIngredientPricelist ingredientPricelist)
        {
            IngredientPricelist = ingredientPricelist;
            _sharedState.IngredientPricelist = IngredientPricelist;
        }

        #endregion Pricelist Context

        #region Configuration Context
        /// <summary>
        /// Both the grid selection and the lookup edit call OnConfigurationChanged with a
        /// notification.
        /// </summary>
        public void CreateAndSetConfigurationFormContext()
        {
            NorrorelFormContext2<CompareRecipeDialogViewModel> configurationFormContext = new NorrorelFormContext2<CompareRecipeDialogViewModel>(this)
            {
                ShowLabels = true,
                LabelWidth = 100
            };

            var gridContextLookupEdit = GridContextBuilder.CreateLookupEditContext(AllConfigurations);
            gridContextLookupEdit.AddSelectFromListSingle(
                this,
                () => AllConfigurations,
                configuration => OnConfigurationChanged(configuration, true)

            );
            configurationFormContext.AddFieldLookupedit(
                BestmixToken.UiLabel_Configuration,
                entity => entity.Configuration,
                gridContextLookupEdit,
                DisplayWidth.Default300,
                false,
                configuration => OnConfigurationChanged(configuration, true)
                );
            ConfigurationFormContext = configurationFormContext;
        }

        /// <summary>
        /// Has no equality check, so any change marks the result out of sync. A null choice falls
        /// back to a new default configuration, which keeps SelectedConfiguration non-null.
        /// </summary>
        private async Task OnConfigurationChanged(ListConfiguration configuration, bool notifyRefreshNeeded)
        {
            if (notifyRefreshNeeded)
            {
                NotifyRefreshNeeded();
            }

            Configuration = configuration;
            if (configuration is not null)
            {
                SelectedConfiguration = await SharedBusinessServices.DomainObjectCache.Cache<Configuration>(configuration.Id, true);
            }
            else
            {
                SelectedConfiguration = await CreateNewRecipeCompareConfiguration();
            }
        }

        private async Task<Configuration> CreateNewRecipeCompareConfiguration()
        {
            Configuration configuration = new Configuration();
            // The composed type is set through the shared function before the settings are filled.
            await ExecuteSharedFunction(SharedFunction.SetConfigurationComposedType, configuration, new FunctionArgument().WithEnum(BestmixConfigurationComposedType.CompareRecipe));

            // Hard coded default configuration
            configuration.Settings.Composition = true;
            configuration.Settings.ConsolidatedComposition = true;
            configuration.Settings.Analysis = true;
            configuration.Settings.InputParameters = true;
            configuration.Settings.ResultParameters = true;
            configuration.Settings.Price = true;
            configuration.Settings.ExternalSum = true;
            configuration.Settings.ExternalRatio = true;
            configuration.Settings.ExternalCombination = true;
            configuration.Settings.Declaration = true;
            configuration.Settings.Overview = true;
            // RecalculateProductAnalysis is left as the new object has it.
            configuration.Settings.MatchOnCode = false;

            return configuration;
        }
        #endregion

        #region Compare

        /// <summary>
        /// Wraps Compare in an asynchronous command; the parameter is ignored.
        /// </summary>
        private ICommand CreateCompareCommand()
        {
            return CommandBuilder.CreateAsync(_ => Compare());
        }

        /// <summary>
        /// Waits for pending loads, checks that the inputs needed for the target kind are present
        /// and not blocked, then registers the tabs, reloads formulas if required, prepares the
        /// data and refreshes each tab. It ends by reapplying the filter.
        /// </summary>
        private async Task Compare()
        {
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // Polls every 10 ms while a background load runs; the wait cursor and busy
                // indicator are disposed as soon as the wait ends, before validation.
                while (_isPrefechRunning)
                {
                    await Task.Delay(10);
                }
            }
            
            // Recalculates validity with required checks so the fields show their state; blocking
            // is decided by the shared state checks below, not by these results.
            IngredientPricelistFormContext.CalculateValidity(validateRequired: true);
            TargetRecipeFormContext.CalculateValidity(validateRequired: true);
            TargetProductFormContext.CalculateValidity(validateRequired: true);
            TargetVersionFormContext.CalculateValidity(validateRequired: true);
            TargetDimensionsFormContext.CalculateValidity(validateRequired: true);

            // What to show?
            if (IsTargetRecipeOrProduct)
            {
                // A recipe or product compare needs both formulas, plus a pricelist while prices
                // are shown.
                if (_sharedState.SourceFormula is null || _sharedState.TargetFormula is null ||
                    (_sharedState.IngredientPricelist is null && ShowIngredientPricelist))
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields, BestmixToken.UILabel_CompareRecipe);
                    return;
                }
            }
            if (IsTargetDimensions)
            {
                // Since && binds tighter than ||, this reads as missing source, or missing
                // pricelist while prices are shown.
                if (_sharedState.SourceFormula is null || _sharedState.IngredientPricelist is null && ShowIngredientPricelist)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields, BestmixToken.UILabel_CompareRecipe);
                    return;
                }
            }
            // A blocked formula warned about when it was selected stops the compare here.
            if (IsTargetRecipeOrProduct && (HasBlockedFormulas(_sharedState.SourceFormula) || HasBlockedFormulas(_sharedState.TargetFormula)))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleForBlockedMaterials, BestmixToken.UILabel_CompareRecipe, MsgBoxButton.Ok, MsgBoxImage.Error);
                return;
            }
            // A dimension compare needs at least one dimension formula; this check must stay
            // before the list overload of HasBlockedFormulas, which cannot take a null list.
            if (IsTargetDimensions && _sharedState.TargetDimensionFormulas.IsNullOrEmpty())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields, BestmixToken.UILabel_CompareRecipe);
                return;
            }
            if (IsTargetDimensions && (HasBlockedFormulas(_sharedState.SourceFormula) || HasBlockedFormulas(_sharedState.TargetDimensionFormulas)))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleForBlockedMaterials, BestmixToken.UILabel_CompareRecipe, MsgBoxButton.Ok, MsgBoxImage.Error);
                return;
            }

            // Cleared only after validation passed, so a refused compare leaves the out of sync
            // hint in place.
            IsOutOfSync = false;

            // This prevents showing a collapsed tab which produces an error
            RegisterTabsToShow();

            // Always recalculate when within the Target Recipe or Target Product group
            if (IsTargetRecipeOrProduct)
            {
                // Target Recipe
                // The user could choose another active product while using the dialog
                if (_reloadTargetRecipeNeeded && _sharedState.TargetFormula is Recipe)
                {
                    // Consumes the reload flag armed by an included ingredient edit; the flag is
                    // reset on the next line even when the target is not a recipe.
                    await SetTargetRecipe(_sharedState.TargetFormula.Id);
                    _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                }
                _reloadTargetRecipeNeeded = false;

                // Source or Target Product
                if (_previousRecalculateProductAnalysis && !SelectedConfiguration.Settings.RecalculateProductAnalysis ||
                    _reloadProductNeeded && SelectedConfiguration.Settings.RecalculateProductAnalysis)
                {
                    // Source Active Product
                    if (_sourceActiveProduct is not null)
                    {
                        // InitializeSource replaces the active product with a new object, so the
                        // old reference is kept to find which side pointed at it and repoint that
                        // side to the new one.
                        Product prevSourceActiveProduct = _sourceActiveProduct;
                        await InitializeSource();

                        // Products are reloaded when the recalculation setting was switched off
                        // since the last compare, or when an ingredient edit armed the reload
                        // while recalculation is on. With recalculation off the armed flag stays
                        // set until a later compare runs with it on.
                        if (_sharedState.TargetFormula == prevSourceActiveProduct)
                        {
                            SetTarget(_sourceActiveProduct);
                        }
                        if (_sharedState.SourceFormula == prevSourceActiveProduct)
                        {
                            SetSource(_sourceActiveProduct);
                        }
                    }

                    // Target Product
                    if (_sharedState.TargetFormula is Product && _sharedState.TargetFormula != _sourceActiveProduct)
                    {
                        // A product target other than the source active product is fetched again
                        // by its id.
                        await SetTargetProduct(_sharedState.TargetFormula.Id);
                    }
                    _reloadProductNeeded = false;
                }

                // #12840 Use active product phase for first active product in a relation. 
                // All other versions (so target) should use this phase too.
                if (_sharedState.TargetFormula is Product)
                {
                    // Product sides get their phase marked dirty on each compare.
                    _sharedState.TargetPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                }
                if (_sharedState.SourceFormula is Product)
                {
                    _sharedState.SourceActiveProductPhase.MakeDirty(CompareFormulaPhase.InitializedForClient);
                }

                // Stored before the refresh, so the next compare can see whether the setting
                // changed.
                _previousRecalculateProductAnalysis = SelectedConfiguration.Settings.RecalculateProductAnalysis;

                // The helper prepares the compare data before any tab refreshes. The framework and
                // dimension branches below call only InitializeNutrientSelectionCollections.
                await _viewModelHelper.InitializeDataForCompare(SourceTypeName, SelectedConfiguration.Settings.RecalculateProductAnalysis);
                await _viewModelHelper.InitializeNutrientSelectionCollections(_nutrientSelectionTable?.Id);
                // Tabs refresh one after another in a fixed order. Price and declaration tabs are
                // skipped unless both their visibility flag and the configuration allow them; the
                // others are called even when they are not in Items.
                await CompositionControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await ConsolidatedCompositionControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await AnalysisControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await InputParametersControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await ResultParametersControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                if (IsPriceVisible && SelectedConfiguration.Settings.Price)
                {
                    await PriceControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                }
                await ExternalSumControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await ExternalRatioControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await ExternalCombinationControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                if (IsDeclarationVisible && SelectedConfiguration.Settings.Declaration)
                {
                    await DeclarationControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                }
                await OverviewControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
            }
            else if (IsFrameworkCompare)
            {
                await _viewModelHelper.InitializeNutrientSelectionCollections(_nutrientSelectionTable?.Id);
                await FrameworkCompositionControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await FrameworkAnalysisControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await FrameworkOverviewControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
            }
            else if (IsTargetDimensions)
            {
                await _viewModelHelper.InitializeNutrientSelectionCollections(_nutrientSelectionTable?.Id);
                await DimensionCompositionControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await DimensionConsolidatedCompositionControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await DimensionAnalysisControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                if (IsPriceVisible && SelectedConfiguration.Settings.Price)
                {
                    await DimensionPriceControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                }
                await DimensionExternalSumControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await DimensionExternalRatioControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                await DimensionExternalCombinationControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                if (IsDeclarationVisible && SelectedConfiguration.Settings.Declaration)
                {
                    await DimensionDeclarationControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
                }
                await DimensionOverviewControlViewModel.RefreshInstantlyOrDelayed(SelectedConfiguration);
            }
            else
            {
                // Reached only when no target kind flag is set, which follows from a type name
                // none of the flags match.
                throw new NotImplementedException(TargetTypeName + " logic is not implemented yet");
            }

            // The first successful compare shows the result and activates the first registered
            // tab; later compares keep the tab the user is on.
            if (!SolutionAvailable)
            {
                SolutionAvailable = true;
                if (Items.Any())
                {
                    await ActivateItemAsync(Items.First());
                }
            }
            
            // Filters are applied after the refresh so the new rows are filtered too.
            ApplyFilters();
        }

        /// <summary>
        /// The table id is read on the next compare; until then the result is marked out of sync,
        /// even before any compare.
        /// </summary>
        public void SetNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            _nutrientSelectionTable = nutrientSelectionTable;
            IsOutOfSync = true;
        }

        public void SetNutrientView(string nutrientViewName)
        {
            _sharedState.NutrientViewName = nutrientViewName;
            IsOutOfSync = true;
        }

        /// <summary>
        /// Copies the pairs into a list in the shared state; a null argument throws from ToList.
        /// </summary>
        public void SetNutrientIdsWithValueType(IEnumerable<Tuple<int, string>> nutrientIdsWithValueType)
        {
            _sharedState.NutrientIdsWithValueType = nutrientIdsWithValueType.ToList();
            IsOutOfSync = true;
        }

        /// <summary>
        /// Only the names of the chosen value types are kept in the shared state.
        /// </summary>
        public void SetSelectedNutrientValueTypeNames(List<BestmixFormulaNutrientValueType> selectedNutrientValueTypes)
        {
            _sharedState.SelectedNutrientValueTypeNames = selectedNutrientValueTypes.Select(x => x.Name).ToList();
            IsOutOfSync = true;
        }

        #endregion

        #region OK

        /// <summary>
        /// A single OK button that closes the dialog through TryCloseAsync.
        /// </summary>
        private List<DialogButton> CreateOkButton()
        {
            return new List<DialogButton>
            {
                new DialogButton(NorrorelTranslateToken.Ok, CommandBuilder.CreateAsync(_ => TryCloseAsync()), ButtonColorStyle.Danger, false, true, true)
            };
        }
        #endregion
        #region Overrides

        /// <summary>
        /// On close, invokes the callback once, clears it, and saves the selected configuration's
        /// id under the key InitializeConfigurations reads next time; the base deactivation runs in
        /// both cases.
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            if (close)
            {
                CloseCallback?.Invoke();
                CloseCallback = null;

                UserSettingsService.Data.SetValueForKey(UserSettingKey.Configuration_Recipe_CompareRecipe_Dialog.Name, SelectedConfiguration.Id.ToJson());
            }

            await base.OnDeactivated(close);
        }

        #endregion
    }
}

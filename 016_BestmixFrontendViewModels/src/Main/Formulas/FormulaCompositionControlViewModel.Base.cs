/*
 * Sets up a view model that presents a formula's composition in a grid, with its state, its
 * permission delegates and its startup sequence. The public constructor only stores its arguments
 * and derives a few flags from where the formula was opened. WithFunctionPermissions then replaces
 * the permission delegates, and Initialize reads the user settings, builds the composition and the
 * grid and form contexts, and applies the filters. Initialize reads several permission delegates
 * once, so WithFunctionPermissions has to run first for those reads to see the real permissions.
 * OnActivated and OnDeactivated attach and detach the handler for changes to the Composition
 * collection.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
    {
        /// <summary>
        /// Starts unlocked, so the concentrate checkbox can be used until something in the class
        /// locks it.
        /// </summary>
        private bool _isConcentrateCheckBoxUnlocked = true;

        /// <summary>
        /// Holds the typed ids of materials that are waiting to be added to the composition.
        /// </summary>
        List<NorrorelTypedId> _materialsToAdd = new();

        /// <summary>
        /// Starts as an already completed task, so awaiting it before any material processing has
        /// been started returns at once.
        /// </summary>
        private Task _processMaterialsToAddTask = Task.CompletedTask;

        /// <summary>
        /// The composition starts out editable, selectable and visible; each of these three flags
        /// is independent of the others.
        /// </summary>
        private bool _isCompositionEditable = true;
        private bool _isCompositionSelectable = true;
        private bool _isCompositionVisible = true;

        /// <summary>
        /// Both collections are get-only and created once per instance, so callers must clear or
        /// refill them rather than replace them; FilteredComposition is the view that
        /// FilterComposition works on at the end of Initialize.
        /// </summary>
        public CompositionRowCollection Composition { get; } = new ();
        public CompositionRowCollection FilteredComposition { get; } = new ();

        /// <summary>
        /// The material filter defaults to the name of the "All" entry of
        /// BestmixRecipeFilterMaterials.
        /// </summary>
        private string _compositionFilterName = BestmixRecipeFilterMaterials.All.Name;

        /// <summary>
        /// Every permission delegate returns true until WithFunctionPermissions replaces it, so an
        /// instance that is never given permissions treats each function as allowed.
        /// </summary>
        private Func<bool> _hasFunctionMakeAllAvailable = () => true;
        private Func<bool> _hasFunctionMakeMaterialAvailable = () => true;
        private Func<bool> _hasFunctionMakeMaterialUnAvailable = () => true;
        private Func<bool> _hasFunctionNutrientControl = () => true;
        private Func<bool> _hasFunctionEnzymeEvaluation = () => true;
        private Func<bool> _hasFunctionCreateRecipe = () => true;
        private Func<bool> _hasFunctionCreateCustomerSpecificSubRecipe = () => true;
        private Func<bool> _hasFunctionUpdateRecipe = () => true;
        private Func<bool> _hasFunctionMergeToNewSubRecipe = () => true;
        private Func<bool> _hasFunctionMergeToCustomerSpecificSubRecipe = () => true;
        private Func<bool> _hasFunctionMergeToExistingSubRecipe = () => true;
        private Func<bool> _hasFunctionEditMaterial = () => true;
        private Func<bool> _hasFunctionEditIngredientOverlay = () => true;
        private Func<bool> _hasFunctionReplaceByIngredient = () => true;
        private Func<bool> _hasFunctionReplaceByRecipe = () => true;
        private Func<bool> _HasFunctionCopyAndAddSubRecipe = () => true;
        private Func<bool> _HasFunctionCopyAndReplaceSubRecipe = () => true;
        private Func<bool> _HasFunctionRemoveMaterial = () => true;
        private Func<bool> _hasFunctionEditMinMaxRestrictions = () => true;
        private Func<bool> _isFunctionShowPrice = () => true;
        private Func<bool> _hasFunctionAddAllMaterialOfFormulaCategoryProportionally = () => true;
        private Func<bool> _HasFunctionRemoveMaterialsProportionally = () => true;
        private Func<bool> _hasFunctionOption_RootOptimization = () => true;
        private Func<bool> _hasFunctionColumnRootMinMax = () => true;

        /// <summary>
        /// Initial count of 1, so at most one caller can hold this semaphore at a time; it
        /// serializes changes to the composition.
        /// </summary>
        private SemaphoreSlim _semaphoreCompositionManipulation = new(1);

        /// <summary>
        /// Add and copy SubRecipe capabilities
        /// </summary>
        public Func<bool> HasFunctionCopyAndAddSubRecipe { get => _HasFunctionCopyAndAddSubRecipe; private set { if (Equals(_HasFunctionCopyAndAddSubRecipe, value)) { return; } _HasFunctionCopyAndAddSubRecipe = value; OnPropertyChanged(nameof(HasFunctionCopyAndAddSubRecipe)); } }

        /// <summary>
        /// Replace by SubRecipe
        /// </summary>
        public Func<bool> HasFunctionCopyAndReplaceSubRecipe { get => _HasFunctionCopyAndReplaceSubRecipe; private set { if (Equals(_HasFunctionCopyAndReplaceSubRecipe, value)) { return; } _HasFunctionCopyAndReplaceSubRecipe = value; OnPropertyChanged(nameof(HasFunctionCopyAndReplaceSubRecipe)); } }

        /// <summary>
        /// Remove Material
        /// </summary>
        public Func<bool> HasFunctionRemoveMaterial { get => _HasFunctionRemoveMaterial; private set { if (Equals(_HasFunctionRemoveMaterial, value)) { return; } _HasFunctionRemoveMaterial = value; OnPropertyChanged(nameof(HasFunctionRemoveMaterial)); } }

        /// <summary>
        /// Manage lower and upper limits
        /// </summary>
        public Func<bool> HasFunctionManageLowerAndUpperLimits { get => _hasFunctionEditMinMaxRestrictions; set { if (Equals(_hasFunctionEditMinMaxRestrictions, value)) { return; } _hasFunctionEditMinMaxRestrictions = value; OnPropertyChanged(nameof(HasFunctionManageLowerAndUpperLimits)); } }

        /// <summary>
        /// Show Prices
        /// </summary>
        public Func<bool> HasFunctionShowPrices { get => _isFunctionShowPrice; set { if (Equals(_isFunctionShowPrice, value)) { return; } _isFunctionShowPrice = value; OnPropertyChanged(nameof(HasFunctionShowPrices)); } }

        /// <summary>
        /// Can Add materials proportionally
        /// </summary>
        public Func<bool> HasFunctionAddMaterialsProportionally { get => _hasFunctionAddAllMaterialOfFormulaCategoryProportionally; set { if (Equals(_hasFunctionAddAllMaterialOfFormulaCategoryProportionally, value)) { return; } _hasFunctionAddAllMaterialOfFormulaCategoryProportionally = value; OnPropertyChanged(nameof(HasFunctionAddMaterialsProportionally)); } }

        /// <summary>
        /// Can Remove materials proportionally
        /// </summary>
        public Func<bool> HasFunctionRemoveMaterialsProportionally { get => _HasFunctionRemoveMaterialsProportionally; set { if (Equals(_HasFunctionRemoveMaterialsProportionally, value)) { return; } _HasFunctionRemoveMaterialsProportionally = value; OnPropertyChanged(nameof(HasFunctionRemoveMaterialsProportionally)); } }

        /// <summary>
        /// Like the other permission properties, the setter returns early when Equals finds the
        /// delegate unchanged. Delegate equality compares both target and method, so a new lambda
        /// instance always raises the property change.
        /// </summary>
        public Func<bool> HasFunctionOptionRootOptimization { get => _hasFunctionOption_RootOptimization; set { if (Equals(_hasFunctionOption_RootOptimization, value)) { return; } _hasFunctionOption_RootOptimization = value; OnPropertyChanged(nameof(HasFunctionOptionRootOptimization)); } }

        /// <summary>
        /// Show column HasFunctionColumnRootMinMax 
        /// </summary>
        public Func<bool> HasFunctionColumnRootMinMax { get => _hasFunctionColumnRootMinMax; set { if (Equals(_hasFunctionColumnRootMinMax, value)) { return; } _hasFunctionColumnRootMinMax = value; OnPropertyChanged(nameof(HasFunctionColumnRootMinMax)); } }

        /// <summary>
        /// Builds an instance for the project-usage screen. It has no shared formula, is not a
        /// concentrate, has no newly added materials and no own-material or swing helpers, and uses
        /// the Total automation id part. Because FormulaOpenedFrom.UsageInProject is passed,
        /// _isUsedInProject becomes true, and GetUserSettingsKeyMaterialsFilter then takes its key
        /// from the controller. TF is its own type parameter and does not depend on the class's
        /// TFormula.
        /// </summary>
        public static FormulaCompositionControlViewModel<TF> CreateInstanceForProject<TF>(
            IFormulaCompositionController controller,
            List<NorrorelGridTemplateSetting> compositionGridTemplateSettings) where TF : Formula, IDomainObject, new()
        {
            return new FormulaCompositionControlViewModel<TF>(controller, null, false, FormulaOpenedFrom.UsageInProject, compositionGridTemplateSettings, [], null, null, FormulaCompositionControlAutomationIdPart.Total);
        }

        /// <summary>
        /// Runs before every public construction through this(). It takes the current
        /// ObjectIdCounter value as the instance id, then increments the counter, and reads the
        /// reference external constraint id from a fresh ApplicationSettings.
        /// </summary>
        private FormulaCompositionControlViewModel()
        {
            _instanceId = ObjectIdCounter++;
            _referenceExternalConstraintId = new ApplicationSettings(ClientContext).ReferenceExternalConstraintId;
        }

        /// <summary>
        /// Only stores its arguments and derives flags; nothing is loaded here. Loading happens in
        /// Initialize, which must be awaited before the composition is usable.
        /// </summary>
        public FormulaCompositionControlViewModel(IFormulaCompositionController controller,
            ISharedFormula? sharedFormula,
            bool isConcentrate,
            FormulaOpenedFrom formulaOpenedFrom,
            List<NorrorelGridTemplateSetting> compositionGridTemplateSettings,
            HashSet<NorrorelTypedId> newlyAddedMaterialTypedIds,
            OwnMaterialsHelper? ownMaterialsHelper,
            RecipeSwingHelper? recipeSwingHelper,
            FormulaCompositionControlAutomationIdPart automationIdPart) : this()
        {
            Controller = controller;

            _sharedFormula = sharedFormula;
            _isConcentrate = isConcentrate;
            _formulaOpenedFrom = formulaOpenedFrom;
            // The formula counts as opened from a multiblend when it was opened as either the
            // multiblend main recipe or a multiblend sub recipe.
            _isOpenedFromMultiblend = _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
            // A composition opened from a multiblend is always read-only; in every other case it
            // starts editable.
            _isReadOnly = _isOpenedFromMultiblend;
            _isUsedInProject = formulaOpenedFrom == FormulaOpenedFrom.UsageInProject;

            // Evaluated only once, here in the constructor. The `is` test yields false when
            // Formula is null, and this flag does not change if Formula is assigned later.
            _isMainRation = Formula is Ration;

            _newlyAddedMaterialTypedIds = newlyAddedMaterialTypedIds;
            ApplicationSettings = new ApplicationSettings(ClientContext);
            WorkingDataSet = new WorkingDataSet(ClientContext);
            CompositionGridTemplateSettings = compositionGridTemplateSettings;
            _ownMaterialsHelper = ownMaterialsHelper;
            _recipeSwingHelper = recipeSwingHelper;
            _automationIdPart = automationIdPart;
            // The flyout helper receives this instance before the constructor has finished, so it
            // should not rely on any state that Initialize sets up.
            _materialsFlyoutHelper = new FormulaCompositionControlMaterialsFlyoutHelper(this);

            _solverModelOptimizationType = default;
        }


        /// <summary>
        /// Initialize the composition view model
        /// </summary>
        /// <param name="buildOtherComposition">Callback to refresh the other view</param>
        /// <param name="compositionViewName">Composition view of this composition.</param>
        /// <param name="setCompositionViewName">Callback if the user changes the composition view (callback ties views together)</param>
        /// <param name="ingredientIdsAssignedToSite">The list of ingredientIds assigned to the site of this composition, if any</param>
        public async Task Initialize(Func<Task> buildOtherComposition,
            string compositionViewName, Func<string, Task> setCompositionViewName, Func<Task>? onMaterialCompositionChanged = null, List<int> ingredientIdsAssignedToSite = null)
        {
            // Initialize runs in a fixed order: filters, then user settings, then the composition,
            // then decimals, then the grid and form contexts, then colours, and finally filtering.
            // The performance timer brackets this whole sequence.
            FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized-start");

            // Runs even when Formula is null, so the filter state is set up before anything else
            // reads it.
            ApplyCompositionFilters();

            // When there is no formula, every settings read and the composition build are skipped.
            // The decimal places, the grid and form contexts, the row colours and the filtering
            // below still run.
            if (Formula != null)
            {
                // Resets the previous state first, so calling Initialize again does not mix old
                // rows with new ones.
                Clear(initialized: true);
                IsNewlyCreatedEntity = Formula.IsNew;

                BuildOtherComposition = buildOtherComposition;
                CompositionViewName = compositionViewName;

                SetCompositionViewName = setCompositionViewName;

                _onMaterialCompositionChanged = onMaterialCompositionChanged;

                IngredientIdsAssignedToSite = ingredientIdsAssignedToSite;

                // Materials filter
                var materialViewName = UserSettingsService.Data.GetValueForKey(GetUserSettingsKeyMaterialsFilter().Name);
                // A saved materials filter replaces the current MaterialViewName only when one
                // exists; otherwise the current value is kept.
                if (materialViewName != null)
                {
                    MaterialViewName = materialViewName;
                }

                // Concentrate and non-concentrate compositions store their availability filters
                // under separate user-setting keys.
                NorrorelUserSettingKey keyMaterialAvailabilityFilter = _isConcentrate
                    ? UserSettingKey.Formula_ConcComposition_AvailabilityFilter
                    : UserSettingKey.Formula_Composition_AvailabilityFilter;

                // With no saved value, the availability filter falls back to the "All" entry of
                // BestmixFormulaViewAvailability.
                MaterialAvailabilityName = UserSettingsService.Data.GetValueForKey(Controller.GetOrCreateUserTemplateKey(keyMaterialAvailabilityFilter).Name) ?? BestmixFormulaViewAvailability.All.Name;

                CheckIngredientAvailabilityApplication();

                // The setting is stored as a JSON boolean and defaults to true when it is missing.
                // Recipes use the recipe key; every other formula type uses the ration key.
                AutomaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(Formula is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;

                AutomaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(Formula is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;

                _applyItemsPerLevelColorRows = UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.TreeGridColor_ApplyItemsPerLevelColorRows.Name).FromJson<bool?>() ?? true;
                // The level highlight colours are read only when per-level row colouring is
                // enabled; otherwise both colour fields keep their current values.
                if (_applyItemsPerLevelColorRows)
                {
                    _levelHighlightEvenRowColor = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightEvenRow.Name));
                    _levelHighlightAlternateRowColor = NorrorelColor.FromHexValueOrName(UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightAlternateRow.Name));
                }

                // ORs six sub-recipe permission delegates, evaluated once at this point. If any
                // one of them returns true, sub-recipes can be managed. A permission change after
                // Initialize is not reflected here.
                _hasFunctionManageSubRecipes = HasFunctionCreateRecipe() || HasFunctionCreateCustomerSpecificSubRecipe() || HasFunctionUpdateRecipe() || HasFunctionMergeToNewSubRecipe() || HasFunctionMergeToCustomerSpecificSubRecipe() || HasFunctionMergeToExistingSubRecipe();

                // The composition is built for every opening context except project usage without
                // read access. For example, with UsageInProject and HasAccessRead false, the build
                // is skipped and the composition stays empty.
                if (_formulaOpenedFrom != FormulaOpenedFrom.UsageInProject || HasAccessRead)
                {
                    await BuildComposition();
                }

                await UpdateConsolidatedExtraConstraintIsDefined();
            }

            // Reads the same setting twice: once to test it for null and once to parse it. Rations
            // use the ration key and every other formula the recipe key, and the default is 4
            // decimals when nothing is saved.
            _compositionDecimals = UserSettingsService.Data.GetValueForKey(Formula is Ration ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name) != null ? UserSettingsService.Data.GetValueForKey(Formula is Ration ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>() : 4;

            // Price values default to 2 decimals when no general setting is saved.
            _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name) != null ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name).FromJson<int>() : 2;

            // Runs after both decimal counts are read, so the grid and form contexts are built
            // with the user's precision.
            await BuildCompositionGridContext();

            await BuildCompositionFormContexts();

            SetCompositionRowColors();

            FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized-end");

            // Filtering comes last, so FilteredComposition reflects the composition built above
            // and the filters loaded from the user settings.
            FilterComposition();
        }

        public void OnGridControlGotFocus(object gridContext)
        {
            // Without a shared formula, the focus change is not recorded anywhere.
            if (_sharedFormula != null)
            {
                // The cast throws InvalidCastException if the view passes anything that is not an
                // INorrorelGridContext.
                _sharedFormula.LastGridThatHadFocus = (INorrorelGridContext)gridContext;
                // Records that the focus is in the composition section, alongside the grid that
                // last had it.
                _sharedFormula.LastFocusedScreenSection = EFocusedScreenSection.FormulaComposition;
            }
        }

        public override Task OnActivated()
        {
            // The handler is attached only while the view model is active and is detached again in
            // OnDeactivated.
            Composition.CollectionChanged += OnCompositionChanged;

            return Task.CompletedTask;
        }

        public override Task OnDeactivated(bool close)
        {
            // Detaching here pairs with OnActivated, so an inactive view model does not react to
            // changes in the composition.
            Composition.CollectionChanged -= OnCompositionChanged;

            // The delay timer is stopped only when a delay helper exists; when the helper is null,
            // nothing happens.
            if (_delayHelper != null) { _delayHelper.StopTimer(); }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces all 24 permission delegates and returns this, so the call can be chained onto
        /// construction. Each key is read with the dictionary indexer, so a missing key throws
        /// KeyNotFoundException, and the assignments made before it stay in place. The
        /// HasFunctionCreateRecipe property is filled from the HasFunctionCreateNewRecipe key.
        /// </summary>
        public FormulaCompositionControlViewModel<TFormula> WithFunctionPermissions(
            Dictionary<FunctionPermissionDelegateName, Func<bool>> functionPermissions)
        {
            HasFunctionMakeAllAvailable = functionPermissions[FunctionPermissionDelegateName.HasFunctionMakeAllAvailable];
            HasFunctionMakeMaterialAvailable = functionPermissions[FunctionPermissionDelegateName.HasFunctionMakeMaterialAvailable];
            HasFunctionMakeMaterialUnAvailable = functionPermissions[FunctionPermissionDelegateName.HasFunctionMakeMaterialUnAvailable];
            HasFunctionNutrientControl = functionPermissions[FunctionPermissionDelegateName.HasFunctionNutrientControl];
            HasFunctionEnzymeEvaluation = functionPermissions[FunctionPermissionDelegateName.HasFunctionEnzymeEvaluation];
            HasFunctionCreateRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionCreateNewRecipe];
            HasFunctionCreateCustomerSpecificSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionCreateCustomerSpecificSubRecipe];
            HasFunctionUpdateRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionUpdateRecipe];
            HasFunctionMergeToNewSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionMergeToNewSubRecipe];
            HasFunctionMergeToCustomerSpecificSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionMergeToCustomerSpecificSubRecipe];
            HasFunctionMergeToExistingSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionMergeToExistingSubRecipe];
            HasFunctionEditMaterial = functionPermissions[FunctionPermissionDelegateName.HasFunctionEditMaterial];
            HasFunctionEditIngredientOverlay = functionPermissions[FunctionPermissionDelegateName.HasFunctionEditIngredientOverlay];
            HasFunctionReplaceByIngredient = functionPermissions[FunctionPermissionDelegateName.HasFunctionReplaceByIngredient];
            HasFunctionReplaceByRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionReplaceByRecipe];
            HasFunctionCopyAndAddSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionCopyAndAddSubRecipe];
            HasFunctionCopyAndReplaceSubRecipe = functionPermissions[FunctionPermissionDelegateName.HasFunctionCopyAndReplaceSubRecipe];
            HasFunctionRemoveMaterial = functionPermissions[FunctionPermissionDelegateName.HasFunctionRemoveMaterial];
            HasFunctionManageLowerAndUpperLimits = functionPermissions[FunctionPermissionDelegateName.HasFunctionManageLowerAndUpperLimits];
            HasFunctionShowPrices = functionPermissions[FunctionPermissionDelegateName.HasFunctionShowPrices];
            HasFunctionAddMaterialsProportionally = functionPermissions[FunctionPermissionDelegateName.HasFunctionAddMaterialsProportionally];
            HasFunctionRemoveMaterialsProportionally = functionPermissions[FunctionPermissionDelegateName.HasFunctionRemoveMaterialsProportionally];
            HasFunctionOptionRootOptimization = functionPermissions[FunctionPermissionDelegateName.HasFunctionOptionRootOptimization];
            HasFunctionColumnRootMinMax = functionPermissions[FunctionPermissionDelegateName.HasFunctionColumnRootMinMax];

            return this;
        }

        /// <summary>
        /// Project usage takes its key from the controller under
        /// FP_Edit_Formulas_CompositionFilter; every other context uses the key from
        /// GetOrCreateUserTemplateKeyForFilter. Initialize reads the saved materials filter under
        /// this key.
        /// </summary>
        protected NorrorelUserSettingKey GetUserSettingsKeyMaterialsFilter()
        {
            return _isUsedInProject ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_CompositionFilter) : GetOrCreateUserTemplateKeyForFilter();
        }
    }
}

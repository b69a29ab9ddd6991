/*
 * Builds a wizard page that shows a deviation report for one formula, split into up to eight tabs
 * whose presence is decided by the shared report configuration. OnInitialized reads the stored
 * material filter, may swap the comparison source for the recipe's active product, builds each
 * enabled child view model, and then registers the tabs, pushes the deviation type and applies the
 * filter, in that order. The order matters because those later steps touch only children whose
 * visibility flag is set, and those children are built just before. The shared configuration is
 * both read and written: the chosen deviation type is stored back into it. The material filter is
 * saved in user settings under a key tied to the formula's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.Report
{
    /// <summary>
    /// Wizard page that also acts as the wizard finisher, through the button text properties,
    /// FinishFast and OnFinish.
    /// </summary>
    public class DeviationReportViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        /// <summary>
        /// Shared report configuration. It supplies the tab flags, ValidateType and ValidateWith,
        /// and it receives the chosen deviation type. When HasPendingChanges is set, activating the
        /// page triggers a full rebuild.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_DeviationReport;
        /// <summary>
        /// The go-to-finish button reuses the page's own display token.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
        public bool FinishFast => false;

        /// <summary>
        /// The child tab view models are plain public fields that raise no change notification.
        /// Each stays null until OnInitialized builds it, and it is built only when its matching
        /// Is...Visible flag is true, so every later use checks that flag first.
        /// </summary>
        public DeviationReportCompositionControlViewModel CompositionControlViewModel;
        public DeviationReportConsolidatedCompositionControlViewModel ConsolidatedCompositionControlViewModel;
        public DeviationReportAnalysisControlViewModel AnalysisControlViewModel;
        public DeviationReportExternalSumViewModel ExternalSumViewModel;
        public DeviationReportExternalRatioViewModel ExternalRatioViewModel;
        public DeviationReportExternalCombinationViewModel ExternalCombinationViewModel;
        public DeviationReportDeclarationViewModel DeclarationViewModel;
        public DeviationReportOverviewViewModel OverviewViewModel;

        /// <summary>
        /// Passed on to the analysis and overview builders.
        /// </summary>
        private Main.Formulas.Controller.FormulaEditController _recipeController;
        /// <summary>
        /// Checked for a RecipeEditViewModel so the declaration tab can take that editor's
        /// declaration data.
        /// </summary>
        private ViewModelBase _viewModelBase;

        /// <summary>
        /// Key of the single entry in the dropdown's SelectedFilterValues.
        /// CreateDeviationReportButtons sets it to UiLabel_FilterView.
        /// </summary>
        private NorrorelEnum _materialViewToken;
        public NorrorelEnum MaterialViewToken
        {
            get => _materialViewToken;
            private set
            {
                if (Equals(_materialViewToken, value))
                    return;

                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        /// <summary>
        /// Name of the selected material filter. It starts as All until OnInitialized loads the
        /// stored value, and every child receives it through ApplyFilter.
        /// </summary>
        private string _materialViewName = BestmixDeviationReportFilter.All.Name;
        public string MaterialViewName
        {
            get => _materialViewName;
            set
            {
                // Ordinal comparison, so a notification is raised only when the name differs
                // character for character.
                if (string.Equals(_materialViewName, value, StringComparison.Ordinal))
                    return;

                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        /// <summary>
        /// Holds the single filter button. OnFilterFieldEdited depends on it having been built.
        /// </summary>
        private NorrorelMenuItemCollection _deviationReportButtons;
        public NorrorelMenuItemCollection DeviationReportButtons
        {
            get => _deviationReportButtons;
            set
            {
                if (Equals(_deviationReportButtons, value))
                    return;

                _deviationReportButtons = value;
                OnPropertyChanged(nameof(DeviationReportButtons));
            }
        }

        /// <summary>
        /// Replaced with a new context each time CreateDeviationReportButtons runs.
        /// </summary>
        private NorrorelFilterDropdownContext _deviationReportFilterDropdownContext;
        public NorrorelFilterDropdownContext DeviationReportFilterDropdownContext
        {
            get => _deviationReportFilterDropdownContext;
            private set
            {
                if (Equals(_deviationReportFilterDropdownContext, value))
                    return;

                _deviationReportFilterDropdownContext = value;
                OnPropertyChanged(nameof(DeviationReportFilterDropdownContext));
            }
        }

        /// <summary>
        /// Recomputed on every access from SourceFormula.Id, so SourceFormula must be non-null. For
        /// a formula with Id 42, the key name is the setting's Name followed by "_42" in the
        /// DeviationReport category.
        /// </summary>
        private NorrorelUserSettingKey _filterUserSettings =>
            GetOrCreateUserTemplateKey(UserSettingKey.DeviationReport_UniversalFilter);

        /// <summary>
        /// The tab flags are set from configuration on each OnInitialized. They gate building, tab
        /// registration, deviation type propagation and filtering.
        /// </summary>
        private bool _isCompositionVisible;
        public bool IsCompositionVisible
        {
            get => _isCompositionVisible;
            private set
            {
                if (_isCompositionVisible == value)
                    return;

                _isCompositionVisible = value;
                OnPropertyChanged(nameof(IsCompositionVisible));
            }
        }

        private bool _isConsolidatedCompositionVisible;
        public bool IsConsolidatedCompositionVisible
        {
            get => _isConsolidatedCompositionVisible;
            private set
            {
                if (_isConsolidatedCompositionVisible == value)
                    return;

                _isConsolidatedCompositionVisible = value;
                OnPropertyChanged(nameof(IsConsolidatedCompositionVisible));
            }
        }

        private bool _isAnalysisVisible;
        public bool IsAnalysisVisible
        {
            get => _isAnalysisVisible;
            private set
            {
                if (_isAnalysisVisible == value)
                    return;

                _isAnalysisVisible = value;
                OnPropertyChanged(nameof(IsAnalysisVisible));
            }
        }

        private bool _isExternalSumVisible;
        public bool IsExternalSumVisible
        {
            get => _isExternalSumVisible;
            private set
            {
                if (_isExternalSumVisible == value)
                    return;

                _isExternalSumVisible = value;
                OnPropertyChanged(nameof(IsExternalSumVisible));
            }
        }

        private bool _isExternalRatioVisible;
        public bool IsExternalRatioVisible
        {
            get => _isExternalRatioVisible;
            private set
            {
                if (_isExternalRatioVisible == value)
                    return;

                _isExternalRatioVisible = value;
                OnPropertyChanged(nameof(IsExternalRatioVisible));
            }
        }

        private bool _isExternalCombinationVisible;
        public bool IsExternalCombinationVisible
        {
            get => _isExternalCombinationVisible;
            private set
            {
                if (_isExternalCombinationVisible == value)
                    return;

                _isExternalCombinationVisible = value;
                OnPropertyChanged(nameof(IsExternalCombinationVisible));
            }
        }

        private bool _isDeclarationVisible;
        public bool IsDeclarationVisible
        {
            get => _isDeclarationVisible;
            private set
            {
                if (_isDeclarationVisible == value)
                    return;

                _isDeclarationVisible = value;
                OnPropertyChanged(nameof(IsDeclarationVisible));
            }
        }

        private bool _isOverviewVisible;
        public bool IsOverviewVisible
        {
            get => _isOverviewVisible;
            private set
            {
                if (_isOverviewVisible == value)
                    return;

                _isOverviewVisible = value;
                OnPropertyChanged(nameof(IsOverviewVisible));
            }
        }

        /// <summary>
        /// Holds the Name of a BestmixDeviationType. It is bound through DeviationTypeFormContext
        /// and stays null until InitializeDeviationType runs.
        /// </summary>
        private string _deviationType;
        public string DeviationType
        {
            get => _deviationType;
            private set
            {
                if (string.Equals(_deviationType, value, StringComparison.Ordinal))
                    return;

                _deviationType = value;
                OnPropertyChanged(nameof(DeviationType));
            }
        }

        /// <summary>
        /// Created once in the constructor and never rebuilt by initialization.
        /// </summary>
        private NorrorelFormContext2<DeviationReportViewModel> _deviationTypeFormContext;
        public NorrorelFormContext2<DeviationReportViewModel> DeviationTypeFormContext
        {
            get => _deviationTypeFormContext;
            private set
            {
                if (Equals(_deviationTypeFormContext, value))
                    return;

                _deviationTypeFormContext = value;
                OnPropertyChanged(nameof(DeviationTypeFormContext));
            }
        }

        private Formula _sourceFormula;

        public Formula SourceFormula
        {
            get => _sourceFormula;
            // Also raises a notification named after _filterUserSettings, because that key is
            // derived from the formula Id.
            private set
            {
                if (Equals(_sourceFormula, value))
                    return;

                _sourceFormula = value;
                OnPropertyChanged(nameof(_filterUserSettings));
                OnPropertyChanged(nameof(SourceFormula));
            }
        }

        /// <summary>
        /// Combines the setting's name with SourceFormula.Id, so each formula keeps its own stored
        /// filter choice.
        /// </summary>
        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.DeviationReport, $"{userSettingKey.Name}_{SourceFormula.Id}");
        }

        /// <summary>
        /// The entity is cast with as, so an entity that is not a Formula leaves SourceFormula
        /// null. The deviation type form is created here, before any data is loaded.
        /// </summary>
        public DeviationReportViewModel(ISharedConfiguration sharedState, IDomainObject entity, Main.Formulas.Controller.FormulaEditController controller, ViewModelBase viewModelBase)
        {
            _sharedState = sharedState;
            SourceFormula = entity as Formula;
            _recipeController = controller;
            _viewModelBase = viewModelBase;
            DeviationTypeFormContext = CreateDeviationTypeElement();
        }

        /// <summary>
        /// Reruns the whole initialization only when the shared configuration reports pending
        /// changes. Otherwise the tabs built earlier are kept as they are.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_sharedState.HasPendingChanges)
                await OnInitialized();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // A missing stored value comes back as null and falls back to the All filter.
            string filterValue = UserSettingsService.Data.GetValueForKey(_filterUserSettings.Name);
            MaterialViewName = filterValue ?? BestmixDeviationReportFilter.All.Name;

            // Both sides start as the edited formula. The target always stays the edited formula;
            // only the source may be replaced.
            Formula sourceFormula = SourceFormula;
            Formula targetFormula = SourceFormula;

            // In ActiveProduct mode the comparison source is the recipe's active product. If
            // SourceFormula is not a Recipe, has no active product, or the lookup fails, the
            // source becomes an empty new Product.
            if (_sharedState.Configuration.Settings.ValidateType == BestmixRecipeCompositionDisplayType.ActiveProduct.Name)
                sourceFormula = await GetActiveProductFormula(SourceFormula as Recipe);

            IsCompositionVisible = _sharedState.Configuration.Settings.Composition;
            IsConsolidatedCompositionVisible = _sharedState.Configuration.Settings.ConsolidatedComposition;
            IsAnalysisVisible = _sharedState.Configuration.Settings.Analysis;
            // The external sum, ratio and combination tabs and the declaration tab need
            // ValidateWith to equal RecipeConstraints as well as their own flag. For example, with
            // ExternalSum true but another ValidateWith, that tab stays hidden and is never built.
            IsExternalSumVisible = _sharedState.Configuration.Settings.ExternalSum && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            IsExternalRatioVisible = _sharedState.Configuration.Settings.ExternalRatio && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
            IsExternalCombinationVisible = _sharedState.Configuration.Settings.ExternalCombination && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
	        IsDeclarationVisible = _sharedState.Configuration.Settings.Declaration && _sharedState.Configuration.Settings.ValidateWith == BestmixValidateWithConstraints.RecipeConstraints.Name;
	        IsOverviewVisible = _sharedState.Configuration.Settings.Overview;

            // The children are built one after another, each awaited, and only when enabled.
            if (IsCompositionVisible)
                CompositionControlViewModel = await DeviationReportCompositionControlViewModel.Build(_sharedState, sourceFormula, targetFormula);

            if (IsConsolidatedCompositionVisible)
                ConsolidatedCompositionControlViewModel = await DeviationReportConsolidatedCompositionControlViewModel.Build(_sharedState, sourceFormula, targetFormula);

            if (IsAnalysisVisible)
                AnalysisControlViewModel = await DeviationReportAnalysisControlViewModel.Build(_sharedState, sourceFormula, targetFormula, _recipeController);

            if (IsExternalSumVisible)
                ExternalSumViewModel = await DeviationReportExternalSumViewModel.Build(_sharedState, sourceFormula, targetFormula);
            
            if (IsExternalRatioVisible)
                ExternalRatioViewModel = await DeviationReportExternalRatioViewModel.Build(_sharedState, sourceFormula, targetFormula);

            if (IsExternalCombinationVisible)
                ExternalCombinationViewModel = await DeviationReportExternalCombinationViewModel.Build(_sharedState, sourceFormula, targetFormula);

            if (IsDeclarationVisible)
            {
                var declarationFormula = sourceFormula;
                // When hosted in a recipe editor with a RecipeDeclarationViewModel, its ingredient
                // list is initialized first and its entity is cloned. The report then works on a
                // copy of that declaration rather than on sourceFormula.
                if (_viewModelBase is RecipeEditViewModel recipeEditViewModel && recipeEditViewModel.FormulaDeclarationViewModel is RecipeDeclarationViewModel recipeDeclarationViewModel)
                {
                    await recipeDeclarationViewModel.InitializeListOfIngredients();
                    declarationFormula = NorrorelCloner.Clone(recipeDeclarationViewModel.Entity);
                }

                DeclarationViewModel = await DeviationReportDeclarationViewModel.Build(_sharedState, declarationFormula, targetFormula); 
            }

            if (IsOverviewVisible)
                OverviewViewModel = await DeviationReportOverviewViewModel.Build(this, _sharedState, sourceFormula, targetFormula,
                    _recipeController);

            // These steps must follow the building above, since each touches the built children.
            // The button step uses the MaterialViewName loaded at the start.
            RegisterTabsToShow();
            await InitializeDeviationType();
            CreateDeviationReportButtons();
            ApplyFilters();
        }

        /// <summary>
        /// Always reports success. It is virtual so a derived page can veto finishing.
        /// </summary>
        public virtual async Task<bool> OnFinish()
        {
            return await Task.FromResult(true);
        }

        private void RegisterTabsToShow()
        {
            // Clearing first keeps repeated initializations from adding the same tabs twice. Tabs
            // are added in a fixed order, composition first and overview last.
            Items.Clear();

            if (IsCompositionVisible)
                Items.Add(CompositionControlViewModel);

            if (IsConsolidatedCompositionVisible)
                Items.Add(ConsolidatedCompositionControlViewModel);

            if (IsAnalysisVisible)
                Items.Add(AnalysisControlViewModel);

            if (IsExternalSumVisible)
                Items.Add(ExternalSumViewModel);

            if (IsExternalRatioVisible)
                Items.Add(ExternalRatioViewModel);

            if (IsExternalCombinationVisible)
                Items.Add(ExternalCombinationViewModel);

            if (IsDeclarationVisible)
                Items.Add(DeclarationViewModel);

            if (IsOverviewVisible)
                Items.Add(OverviewViewModel);
        }

        private async Task InitializeDeviationType()
        {
            // Falls back to AbsoluteAndPercentual when the configuration, its settings or the
            // stored type is null. It then pushes the resulting flags to the children.
            DeviationType = _sharedState.Configuration?.Settings?.DeviationType ?? BestmixDeviationType.AbsoluteAndPercentual.Name;

            await OnDeviationTypeChanged(DeviationType);
        }

        private NorrorelFormContext2<DeviationReportViewModel> CreateDeviationTypeElement()
        {
            // ShowLabels makes the form show the UiLabel_Deviation caption next to the lookup.
            var context = new NorrorelFormContext2<DeviationReportViewModel>(this)
            {
                ShowLabels = true
            };

            var allDeviationTypes = NorrorelEnum.GetAll<BestmixDeviationType>();

            // Offers every BestmixDeviationType, is bound to DeviationType, and calls
            // OnDeviationTypeChanged when the user picks a value.
            context.AddFieldEnumLookup(BestmixToken.UiLabel_Deviation, x => x.DeviationType, allDeviationTypes, OnDeviationTypeChanged, DisplayWidth.Width300, false);

            return context;
        }

        /// <summary>
        /// Maps a type name to two column flags and writes the choice back to the shared settings,
        /// so a later rebuild restores it. For example, "Percentual" gives absolute false and
        /// percentual true. A name matching no case leaves both flags false and the settings
        /// unchanged.
        /// </summary>
        private async Task OnDeviationTypeChanged(string sourceTypeName)
        {
            bool IsAbsoluteDeviationVisible = false;
            bool IsPercentualDeviationVisible = false;

            switch (sourceTypeName)
            {
                // The cases use nameof, so a match needs each type's Name to equal its member
                // name.
                case nameof(BestmixDeviationType.Absolute):
                    IsAbsoluteDeviationVisible = true;
                    IsPercentualDeviationVisible = false;
                    _sharedState.Configuration.Settings.DeviationType = BestmixDeviationType.Absolute.Name;
                    break;
                case nameof(BestmixDeviationType.Percentual):
                    IsAbsoluteDeviationVisible = false;
                    IsPercentualDeviationVisible = true;
                    _sharedState.Configuration.Settings.DeviationType = BestmixDeviationType.Percentual.Name;
                    break;
                case nameof(BestmixDeviationType.AbsoluteAndPercentual):
                    IsAbsoluteDeviationVisible = true;
                    IsPercentualDeviationVisible = true;
                    _sharedState.Configuration.Settings.DeviationType = BestmixDeviationType.AbsoluteAndPercentual.Name;
                    break;
            }

            // Each visible child receives the same pair of flags.
            if (IsCompositionVisible)
                await CompositionControlViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);

            if (IsConsolidatedCompositionVisible)
                await ConsolidatedCompositionControlViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);

            if (IsAnalysisVisible)
                await AnalysisControlViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);

            if (IsExternalSumVisible)
                await ExternalSumViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);
            
            if (IsExternalRatioVisible)
                await ExternalRatioViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);
            
            if (IsExternalCombinationVisible)
                await ExternalCombinationViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);

            if (IsDeclarationVisible)
                await DeclarationViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);

            if (IsOverviewVisible)
                await OverviewViewModel.SetDeviationType(IsAbsoluteDeviationVisible, IsPercentualDeviationVisible);
        }

        /// <summary>
        /// Loads the recipe's active product through the API by its product master id and
        /// deserializes the JSON result into a Product. The product is then initialized with the
        /// FormulaInitialize shared function and, when configured, its analysis is recalculated.
        /// Any missing id or failed call yields an empty new Product.
        /// </summary>
        private async Task<Formula> GetActiveProductFormula(Recipe sourceRecipe)
        {
            Product activeProduct = null;

            if (sourceRecipe?.ActiveProductProductMasterId != null)
            {
                var activeProductResult = await ApiClient.ExecuteFunction(ApiFunction.GetActiveProductInitializedForClientByMasterId, new Product(), new FunctionArgument().WithInt(sourceRecipe.ActiveProductProductMasterId.Value));

                if (activeProductResult != null && activeProductResult.Success)
                {
                    activeProduct = activeProductResult.Result.Json.FromJson<Product>();
                }
            }

            if (activeProduct != null)
            {
                Formula formula = activeProduct;               
                // An unset override falls back to the batch weight. For example, a null override
                // with BatchWeight 1000 becomes 1000.
                formula.BatchWeightOverride = formula.BatchWeightOverride ?? formula.BatchWeight;

                ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
                // The application setting applies only to formulas that are not Products, and
                // product material removal is fixed to false here.
                bool shouldRemoveMaterialsWithoutPermissions = formula is not Product &&
                                                               applicationSettings
                                                                   .RemoveFormulaMaterialsWithoutPermission;

                var shouldRemoveProductMaterialsWithoutPermissions = false;

                // Must be non-null, because the key overload below throws NorrorelException
                // otherwise.
                var formulaRelatedTemplate = formula.FormulaRelatedData.FormulaRelatedTemplate;

                var displayOnEndProductKey =
                    GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct,
                        formulaRelatedTemplate);

                var calculateAnalysisOnEndKey =
                    GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_UpdateConstraintsOption,
                        formulaRelatedTemplate);

                var formulaInitializeArg = FormulaInitializeArg.HydrateArg(formula, isRecipe: formula is Recipe,
                    shouldRemoveProductMaterialsWithoutPermissions, shouldRemoveMaterialsWithoutPermissions,
                    displayOnEndProductKey,
                    calculateAnalysisOnEndKey, UserSettingsService, avoidCalculationPrice: false, formulaSetSnapshot: false, refreshFormulaRelatedData: false);

                // Set after hydration, so it overrides whatever HydrateArg derived from the user
                // setting.
                formulaInitializeArg.CalculateAnalysisOnEndProduct = false;

                // Awaited so the product is initialized before any analysis recalculation below.
                await ExecuteSharedFunction(SharedFunction.FormulaInitialize, formula, formulaInitializeArg);
                    
                FormulaHelper formulaHelper = new FormulaHelper(new BestmixSharedBusinessServices(SharedBusinessServices));

                // Recalculates only when the analysis tab is enabled and
                // DoRecalculateAnalysisValues is set. The returned formula replaces the
                // initialized one.
                if (_sharedState.Configuration.Settings.Analysis && _sharedState.Configuration.Settings.DoRecalculateAnalysisValues)
                    formula = await formulaHelper.RecalculateAnalysisForProduct(formula as Product);

                return formula;
            }

            return new Product();
        }

        /// <summary>
        /// Builds a key in the Recipe category. It prefers the template's UserSettingsTableId when
        /// set; for table id 7 the name is the setting's Name, "_7_" and the UserSettingsTable
        /// domain type. Otherwise it uses the template's own Id and the name of its domain type.
        /// </summary>
        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, IFormulaRelatedTemplate formulaRelatedTemplate)
        {
            if (formulaRelatedTemplate == null)
                throw new Norrorel.Framework.Exceptions.NorrorelException(NorrorelExceptionCode.ToRefactor, $"Tried to get a settings key for which {nameof(formulaRelatedTemplate)} is required but was null. Please verify!");

            if (formulaRelatedTemplate.UserSettingsTableId != null)
            {
                return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, $"{userSettingKey.Name}_{formulaRelatedTemplate.UserSettingsTableId.Value}_{BestmixDomainType.UserSettingsTable}");
            }
            else
            {
                return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe, $"{userSettingKey.Name}_{formulaRelatedTemplate.Id}_{NorrorelDomainType.GetByType(formulaRelatedTemplate.GetType()).Name}");
            }
        }

        private void CreateDeviationReportButtons()
        {
            // A new collection and filter context are created on each call, replacing the earlier
            // ones.
            var items = new NorrorelMenuItemCollection();

            var deviationReportFilters = new NorrorelFilterDropdownContext();

            // The dropdown lists every non-value filter option and preselects the entry matching
            // MaterialViewName.
            deviationReportFilters.AddEnumFilterCheckFieldsOr(BestmixDeviationReportFilter.GetAllNonValue(),
                BestmixDeviationReportFilter.GetByName(MaterialViewName),
                BestmixToken.UiLabel_FilterView, OnFilterFieldEdited);

            deviationReportFilters.DefaultFilterValues.Add(BestmixDeviationReportFilter.All);
            MaterialViewToken = BestmixToken.UiLabel_FilterView;
            // The selection set under MaterialViewToken holds exactly one name, the current
            // filter.
            deviationReportFilters.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            deviationReportFilters.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            DeviationReportFilterDropdownContext = deviationReportFilters;

            var deviationReportFilterMenuItem =
                new NorrorelMenuFilterButton(DeviationReportFilterDropdownContext);
            // Tells the filter context its state changed, so the button reflects the preselected
            // value.
            deviationReportFilterMenuItem.Filtercontext.FilterEdited();

            items.Add(deviationReportFilterMenuItem);

            DeviationReportButtons = items;
        }

        /// <summary>
        /// Stores the chosen filter name, resets the selection to just that name, saves it under
        /// the formula's key, and applies it to the children. It then refreshes the button. First()
        /// throws if CreateDeviationReportButtons has not yet built the filter button.
        /// </summary>
        private Task OnFilterFieldEdited(FilterArgs arg)
        {
            MaterialViewName = arg.FilterFieldName;
            DeviationReportFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
            DeviationReportFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            UserSettingsService.Data.SetValueForKey(_filterUserSettings.Name, MaterialViewName);

            ApplyFilters();
            DeviationReportButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            return Task.CompletedTask;
        }


        /// <summary>
        /// Passes the current filter name to each visible child. Hidden children may never have
        /// been built, so they are skipped.
        /// </summary>
        private void ApplyFilters()
        {
            if (IsCompositionVisible)
                CompositionControlViewModel.ApplyFilter(MaterialViewName);

            if (IsConsolidatedCompositionVisible)
                ConsolidatedCompositionControlViewModel.ApplyFilter(MaterialViewName);
            
            if (IsAnalysisVisible)
                AnalysisControlViewModel.ApplyFilter(MaterialViewName);

            if (IsExternalSumVisible)
                ExternalSumViewModel.ApplyFilter(MaterialViewName);
            
            if (IsExternalRatioVisible)
                ExternalRatioViewModel.ApplyFilter(MaterialViewName);
            
            if (IsExternalCombinationVisible)
                ExternalCombinationViewModel.ApplyFilter(MaterialViewName);

            if (IsDeclarationVisible)
                DeclarationViewModel.ApplyFilter(MaterialViewName);

            if (IsOverviewVisible)
                OverviewViewModel.ApplyFilter(MaterialViewName);
        }
    }
}

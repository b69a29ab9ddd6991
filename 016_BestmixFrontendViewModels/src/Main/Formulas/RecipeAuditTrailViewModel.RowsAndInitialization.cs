/*
 * Holds the bindable state of the recipe audit trail dialog and sets it up. The constructor stores
 * the recipe and helpers, reads the application settings, and creates the history view model.
 * OnInitialized then prepares every detail grid and builds the filter subtabs from settings and
 * permissions. It then loads the audit records together with whichever converters the enabled
 * sections need, loads the declaration and swing-period data, and only then builds _rowHelper and
 * applies the filters. SetDetailScreen depends on that finished state: it finds the audit record
 * behind a history entry and refills every row list from _rowHelper.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.AuditTrail;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Business.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
        private bool _showClaimsNavigation;
        /// <summary>
        /// Bound visibility flag for the claims navigation. The setter is private, so only this
        /// class can change it, and it notifies only on an actual change.
        /// </summary>
        public bool ShowClaimsNavigation
        {
            get => _showClaimsNavigation;
            private set
            {
                if (_showClaimsNavigation == value) return;

                _showClaimsNavigation = value;
                OnPropertyChanged(nameof(ShowClaimsNavigation));
            }
        }

        private AuditTrailFilters _filters;
        /// <summary>
        /// Holds the subtab list built by InitializeFilters. Adding to Filters.RecipeSubtabs later
        /// does not raise a change for Filters itself, because only replacing the instance goes
        /// through this setter.
        /// </summary>
        public AuditTrailFilters Filters
        {
            get => _filters;
            private set
            {
                // Equals here compares the filter instances, so a fresh AuditTrailFilters notifies
                // unless its type overrides equality.
                if (Equals(_filters, value)) return;
                _filters = value;
                OnPropertyChanged(nameof(Filters));
            }
        }

        private List<AuditTrailGeneralInformationHistoryGridDataRow>? _generalInformationRows;
        /// <summary>
        /// Each row list below follows the same pattern. Because List&lt;T&gt; does not override
        /// Equals, the check is reference equality. Assigning a new list always notifies, even when
        /// its contents match, while changing the current list in place never notifies.
        /// SetDetailScreen relies on this by assigning fresh lists from _rowHelper on every
        /// selection.
        /// </summary>
        public List<AuditTrailGeneralInformationHistoryGridDataRow>? GeneralInformationRows
        {
            get => _generalInformationRows;
            set
            {
                // Assigning the same instance again returns early, so no redundant refresh reaches
                // the grid.
                if (Equals(_generalInformationRows, value)) return;
                _generalInformationRows = value;
                OnPropertyChanged(nameof(GeneralInformationRows));
            }
        }

        private List<AuditTrailMaterialConstraintsHistoryGridDataRow>? _materialConstraintsRows;
        public List<AuditTrailMaterialConstraintsHistoryGridDataRow>? MaterialConstraintsRows
        {
            get => _materialConstraintsRows;
            set
            {
                if (Equals(_materialConstraintsRows, value)) return;
                _materialConstraintsRows = value;
                OnPropertyChanged(nameof(MaterialConstraintsRows));
            }
        }

        private List<AuditTrailMainMaterialConstraintsHistoryGridDataRow>? _mainMaterialConstraintsRows;
        public List<AuditTrailMainMaterialConstraintsHistoryGridDataRow>? MainMaterialConstraintsRows
        {
            get => _mainMaterialConstraintsRows;
            set
            {
                if (Equals(_mainMaterialConstraintsRows, value)) return;
                _mainMaterialConstraintsRows = value;
                OnPropertyChanged(nameof(MainMaterialConstraintsRows));
            }
        }

        private List<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow>? _consolidatedMaterialConstraintsRows;
        public List<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow>? ConsolidatedMaterialConstraintsRows
        {
            get => _consolidatedMaterialConstraintsRows;
            set
            {
                if (Equals(_consolidatedMaterialConstraintsRows, value)) return;
                _consolidatedMaterialConstraintsRows = value;
                OnPropertyChanged(nameof(ConsolidatedMaterialConstraintsRows));
            }
        }

        private List<AuditTrailExtraMaterialConstraintsHistoryGridDataRow>? _extraMaterialConstraintsRows;
        public List<AuditTrailExtraMaterialConstraintsHistoryGridDataRow>? ExtraMaterialConstraintsRows
        {
            get => _extraMaterialConstraintsRows;
            set
            {
                if (Equals(_extraMaterialConstraintsRows, value)) return;
                _extraMaterialConstraintsRows = value;
                OnPropertyChanged(nameof(ExtraMaterialConstraintsRows));
            }
        }

        private List<AuditTrailRecipeAnalysisHistoryGridDataRow>? _analysisRows;
        public List<AuditTrailRecipeAnalysisHistoryGridDataRow>? AnalysisRows
        {
            get => _analysisRows;
            set
            {
                if (Equals(_analysisRows, value)) return;
                _analysisRows = value;
                OnPropertyChanged(nameof(AnalysisRows));
            }
        }

        private List<AuditTrailNutrientConstraintsHistoryGridDataRow>? _nutrientConstraintsRows;
        public List<AuditTrailNutrientConstraintsHistoryGridDataRow>? NutrientConstraintsRows
        {
            get => _nutrientConstraintsRows;
            set
            {
                if (Equals(_nutrientConstraintsRows, value)) return;
                _nutrientConstraintsRows = value;
                OnPropertyChanged(nameof(NutrientConstraintsRows));
            }
        }

        private List<AuditTrailParametersHistoryGridDataRow>? _parametersRows;
        public List<AuditTrailParametersHistoryGridDataRow>? ParametersRows
        {
            get => _parametersRows;
            set
            {
                if (Equals(_parametersRows, value)) return;
                _parametersRows = value;
                OnPropertyChanged(nameof(ParametersRows));
            }
        }

        private List<AuditTrailParameterSettingsHistoryGridDataRow>? _parameterSettingsRows;
        public List<AuditTrailParameterSettingsHistoryGridDataRow>? ParameterSettingsRows
        {
            get => _parameterSettingsRows;
            set
            {
                if (Equals(_parameterSettingsRows, value)) return;
                _parameterSettingsRows = value;
                OnPropertyChanged(nameof(ParameterSettingsRows));
            }
        }

        private List<AuditTrailSwingHistoryGridDataRow>? _swingRows;
        public List<AuditTrailSwingHistoryGridDataRow>? SwingRows
        {
            get => _swingRows;
            set
            {
                if (Equals(_swingRows, value)) return;
                _swingRows = value;
                OnPropertyChanged(nameof(SwingRows));
            }
        }

        private List<AuditTrailAllergensHistoryGridDataRow>? _allergenRows;
        public List<AuditTrailAllergensHistoryGridDataRow>? AllergenRows
        {
            get => _allergenRows;
            set
            {
                if (Equals(_allergenRows, value)) return;
                _allergenRows = value;
                OnPropertyChanged(nameof(AllergenRows));
            }
        }

        private List<AuditTrailRecipeDeclarationHistoryGridDataRow>? _recipeDeclarationRows;
        public List<AuditTrailRecipeDeclarationHistoryGridDataRow>? RecipeDeclarationRows
        {
            get => _recipeDeclarationRows;
            set
            {
                if (Equals(_recipeDeclarationRows, value)) return;
                _recipeDeclarationRows = value;
                OnPropertyChanged(nameof(RecipeDeclarationRows));
            }
        }

        private List<AuditTrailRecipeListOfIngredientsHistoryGridDataRow>? _listOfIngredientsRows;
        public List<AuditTrailRecipeListOfIngredientsHistoryGridDataRow>? ListOfIngredientsRows
        {
            get => _listOfIngredientsRows;
            set
            {
                if (Equals(_listOfIngredientsRows, value)) return;
                _listOfIngredientsRows = value;
                OnPropertyChanged(nameof(ListOfIngredientsRows));
            }
        }

        private List<AuditTrailProductionParametersHistoryGridDataRow>? _productionParametersRows;
        public List<AuditTrailProductionParametersHistoryGridDataRow>? ProductionParametersRows
        {
            get => _productionParametersRows;
            set
            {
                if (Equals(_productionParametersRows, value)) return;
                _productionParametersRows = value;
                OnPropertyChanged(nameof(ProductionParametersRows));
            }
        }

        private List<AuditTrailRecipeCompositionHistoryGridDataRow>? _compositionRows;
        public List<AuditTrailRecipeCompositionHistoryGridDataRow>? CompositionRows
        {
            get => _compositionRows;
            set
            {
                if (Equals(_compositionRows, value)) return;
                _compositionRows = value;
                OnPropertyChanged(nameof(CompositionRows));
            }
        }

        private List<AuditTrailClaimsHistoryGridDataRow>? _claimRows;
        public List<AuditTrailClaimsHistoryGridDataRow>? ClaimRows
        {
            get => _claimRows;
            set
            {
                if (Equals(_claimRows, value)) return;
                _claimRows = value;
                OnPropertyChanged(nameof(ClaimRows));
            }
        }

        private int _selectedSubTab;
        /// <summary>
        /// Plain integer index of the selected detail subtab. No range check is made, so any int is
        /// accepted and stored.
        /// </summary>
        public int SelectedSubTab
        {
            get => _selectedSubTab;
            set
            {
                if (_selectedSubTab == value) return;
                _selectedSubTab = value;
                OnPropertyChanged(nameof(SelectedSubTab));
            }
        }

        private bool _showDetailScreen;
        /// <summary>
        /// Starts true, set directly in the constructor. SetDetailScreen sets it false whenever no
        /// audit record matches the chosen history entry.
        /// </summary>
        public bool ShowDetailScreen
        {
            get => _showDetailScreen;
            set
            {
                if (_showDetailScreen == value) return;
                _showDetailScreen = value;
                OnPropertyChanged(nameof(ShowDetailScreen));
            }
        }

        private INorrorelFilter? _analysisFilter;
        /// <summary>
        /// Nullable filter for the analysis grid. Null is a valid value, and changes notify only
        /// when Equals reports a difference.
        /// </summary>
        public INorrorelFilter? AnalysisFilter
        {
            get => _analysisFilter;
            set
            {
                if (Equals(_analysisFilter, value)) return;
                _analysisFilter = value;
                OnPropertyChanged(nameof(AnalysisFilter));
            }
        }

        private AuditTrailHistoryViewModel _historyViewModel;
        /// <summary>
        /// Assigned once in the constructor with this instance and the API client, so the history
        /// list can call back into this dialog.
        /// </summary>
        public AuditTrailHistoryViewModel HistoryViewModel
        {
            get => _historyViewModel;
            set
            {
                if (Equals(_historyViewModel, value)) return;
                _historyViewModel = value;
                OnPropertyChanged(nameof(HistoryViewModel));
            }
        }

        /// <summary>
        /// Runs before OnInitialized. It sets up only the values that need no API call, and all
        /// loading is deferred to OnInitialized.
        /// </summary>
        public RecipeAuditTrailViewModel(Recipe recipe, FormulaTranslatedEnumHelper translatedEnumHelper,
            RecipeSwingVisualValueHelper swingVisualValueHelper)
        {
            // Written to the field rather than the property, so no change notification fires
            // during construction.
            _showDetailScreen = true;
            // The application settings are read through ClientContext. Every section switch
            // checked later in OnInitialized, LoadAdditionalData and InitializeFilters comes from
            // this object.
            _applicationSettings = new(ClientContext);
            _recipe = recipe;

            _translatedEnumHelper = translatedEnumHelper;
            _swingVisualValueHelper = swingVisualValueHelper;

            // The title combines the translated domain-type name, lower-cased with the UI
            // language's capitalization, and the recipe's display value. If no translation exists,
            // the null-conditional passes null as the first parameter.
            DialogTitle = BestmixToken.UILabel_AuditTrailTitle.WithParams(recipe.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(), recipe.DisplayValue);
            UseModernStyle = false;
            // Whether a reason for change is shown follows the RecipeAuditTrailAskReasonForChange
            // setting.
            ShowReasonForChange = _applicationSettings.RecipeAuditTrailAskReasonForChange;

            HistoryViewModel = new AuditTrailHistoryViewModel(this, ApiClient);
        }

        /// <summary>
        /// The order is fixed. Grid contexts and filters are set first. Then the records and the
        /// converters load concurrently, LoadAdditionalData reads _auditRecords, the row helper is
        /// built from the loaded locals, and ApplyFilters runs last.
        /// </summary>
        public override async Task OnInitialized()
        {
            // The grid contexts are set before any data arrives, so the grids are configured even
            // when later loading fails.
            SetDetailViewGeneralInformationGridContext();
            SetDetailViewMaterialConstraintsGridContext();
            SetDetailViewMainMaterialConstraintsGridContext();
            SetDetailViewConsolidatedMaterialConstraintsGridContext();
            SetDetailViewExtraMaterialConstraintsGridContext();
            SetDetailViewAnalysisGridContext();
            SetDetailViewNutrientConstraintsGridContext();
            SetDetailViewParametersGridContext();
            SetDetailViewParameterSettingsGridSettings();
            SetDetailViewSwingGridContext();
            SetDetailViewDeclarationGridContext();
            SetDetailViewListOfIngredientsGridContext();
            SetDetailViewProductionParametersGridContext();
            SetDetailViewAllergensGridContext();
            SetDetailViewCompositionGridContext();
            SetDetailViewClaimsGridContext();

            // InitializeFilters runs before the records load, because the subtab list depends only
            // on settings and permissions.
            InitializeFilters();

            // These locals stay null unless their loader runs. A section that is switched off
            // therefore hands null to the row helper, and the null-forgiving operators further
            // down only silence the compiler.
            UnitConverterNutrient? unitConverterNutrient = null;
            UnitConverterComposition? unitCompositionConverter = null;
            ParameterValueHelper? parameterValueHelper = null;
            UnitConverterWeightOrVolumeOrOther? unitConverterWeight = null;
            // The audit records are always loaded, while each converter below is added only when a
            // section that uses it is enabled.
            var tasks = new List<Task> { LoadAuditRecordsAsync() };

            // Needed by material constraints, nutrient constraints or analysis values. For
            // example, with only analysis enabled, this loader runs and the composition loader
            // does not.
            if (_applicationSettings.RecipeAuditTrailMaterialConstraints ||
                _applicationSettings.RecipeAuditTrailNutrientConstraints ||
                _applicationSettings.RecipeAuditTrailAnalysisValues)
            {
                tasks.Add(InitializeUnitConverterNutrient());
            }

            // Needed by material constraints, composition or parameter settings. Material
            // constraints therefore trigger both this loader and the nutrient converter loader.
            if (_applicationSettings.RecipeAuditTrailMaterialConstraints ||
                _applicationSettings.RecipeAuditTrailComposition ||
                _applicationSettings.RecipeAuditTrailParameterSettings)
            {
                tasks.Add(InitializeUnitCompositionConverter());
            }

            // Only the parameters section needs the parameter value helper. Its permission is not
            // checked here, only the setting.
            if (_applicationSettings.RecipeAuditTrailParameters)
            {
                tasks.Add(InitializeParameterValueHelper());
            }

            // Only the allergens section needs the weight, volume or other unit converter.
            if (_applicationSettings.RecipeAuditTrailAllergens)
            {
                tasks.Add(InitializeUnitConverterWeight());
            }

            // Everything in the list runs concurrently. If any task throws, the await rethrows and
            // nothing after it runs, so _rowHelper stays unassigned.
            await Task.WhenAll(tasks);

            // Runs after WhenAll because it reads _auditRecords, which LoadAuditRecordsAsync
            // fills.
            await LoadAdditionalData();

            // Built only after every loader has finished, because the loaders assign these locals
            // through the closures. Building it earlier would capture nulls even for enabled
            // sections.
            _rowHelper = new RecipeAuditTrailRowHelper(
                _recipe,
                _applicationSettings,
                _translatedEnumHelper,
                unitCompositionConverter!,
                unitConverterNutrient!,
                parameterValueHelper!,
                _swingVisualValueHelper,
                unitConverterWeight!,
                ApiClient,
                ClientContext);

            // Applied last, once both the records and the row helper exist.
            ApplyFilters();

            // The loaders assign the locals above; each helper is built for the working data
            // set's unit system, as in the ingredient audit trail.
            async Task LoadAuditRecordsAsync()
            {
                // Fetches the recipe's audit records by its integer Id and stores them in
                // _auditRecords for LoadAdditionalData and the filtering.
                _auditRecords = await ApiClient.ExecuteFunction<List<AuditRecord<AuditRecipeChanges>>>(ApiFunction.GetAuditRecordsForRecipe,
                    new FunctionArgument().WithInt(_recipe.Id), BestmixDomainType.Recipe);
            }

            async Task InitializeUnitConverterNutrient()
            {
                unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            }

            async Task InitializeUnitCompositionConverter()
            {
                unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            }

            async Task InitializeParameterValueHelper()
            {
                parameterValueHelper = await ParameterValueHelperFactory.Create(new BestmixSharedBusinessServices(SharedBusinessServices));
            }

            async Task InitializeUnitConverterWeight()
            {
                unitConverterWeight = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            }
        }

        /// <summary>
        /// Precondition: _filteredAuditRecords and _rowHelper must already be set, since neither is
        /// null-checked here. Calling this before OnInitialized has finished would throw.
        /// </summary>
        public void SetDetailScreen(AuditTrailHistoryEntry historyEntry)
        {
            // The entry is matched to a record by modification time, change type and entity id
            // together. If several records match, FirstOrDefault takes the first in filtered
            // order. A null historyEntry does not throw here, because each comparison is then made
            // against null.
            var auditRecord = _filteredAuditRecords!.Select(x => x.Item2).FirstOrDefault(x => x.ModifiedOn == historyEntry?.AuditModifiedOn &&
                                                                                              x.ChangeType == historyEntry?.ChangeType &&
                                                                                              x.EntityId == historyEntry?.EntityId);

            // When nothing matches, the row lists keep their previous contents and only the detail
            // screen is hidden.
            if (auditRecord is not null)
            {
                ShowDetailScreen = true;

                // The stored reason is a token code that is translated and prefixed with the
                // translated label. The ! means a code with no token is not guarded.
                ReasonForChange = $"{BestmixToken.UILabel_ReasonForChange.TokenTranslatedValue}: {NorrorelTranslateToken.FromCode(auditRecord.ReasonForChange)!.TokenTranslatedValue}";

                SetDetailScreenTile(auditRecord);
                SetCopiedFromHeader(auditRecord);

                // Each section gets a fresh list from the row helper, together with the permission
                // that section depends on. The permission passed is not always the one its name
                // suggests. Analysis and nutrient constraints reuse the composition permission.
                GeneralInformationRows = _rowHelper.GetGeneralInformationRows(auditRecord);
                MaterialConstraintsRows = _rowHelper.GetMaterialConstraintsRows(auditRecord, HasCompositionPermission);
                MainMaterialConstraintsRows = _rowHelper.GetMainMaterialConstraintsRows(auditRecord, HasCompositionPermission);

                // Consolidated and extra constraints have their own permissions, matching the
                // separate checks in InitializeFilters.
                ConsolidatedMaterialConstraintsRows = _rowHelper.GetConsolidatedMaterialConstraintsRows(auditRecord, HasConsolidatedCompositionPermission);
                ExtraMaterialConstraintsRows = _rowHelper.GetExtraMaterialConstraintsRows(auditRecord, HasExternalConstraintsPermission);

                AnalysisRows = _rowHelper.GetAnalysisRows(auditRecord, HasCompositionPermission);
                NutrientConstraintsRows = _rowHelper.GetNutrientConstraintsRows(auditRecord, HasCompositionPermission);

                ParametersRows = _rowHelper.GetParametersRows(auditRecord, HasParametersPermission);
                // Parameter settings take the working data set's swing period instead of a
                // permission. That period is loaded only when the parameter settings setting is
                // on.
                ParameterSettingsRows = _rowHelper.GetParameterSettingsRows(auditRecord, _wdsSwingPeriod);
                SwingRows = _rowHelper.GetSwingRows(auditRecord, HasSwingPermission);

                // Both declaration lists use the data LoadAdditionalData preloaded. That data is
                // fetched only when the declaration setting and permission are both true.
                RecipeDeclarationRows = _rowHelper.GetDeclarationRows(auditRecord, HasRecipeDeclarationPermission, _declarationSetDataBySetId);
                ListOfIngredientsRows = _rowHelper.GetListOfIngredientsRows(auditRecord, HasRecipeDeclarationPermission, _listOfIngredientsRelatedData);

                ProductionParametersRows = _rowHelper.GetProductionParametersRows(auditRecord, HasProductionParametersPermission);

                AllergenRows = _rowHelper.GetAllergenRows(auditRecord, HasAllergensFunctionPermission);

                CompositionRows = _rowHelper.GetCompositionRows(auditRecord, HasCompositionPermission);
                ClaimRows = _rowHelper.GetClaimRows(auditRecord, HasClaimsFunctionPermission);

                // Runs after every row list is assigned, so the visibility decision sees the
                // current record's rows.
                SetSubTabsVisibility();
            }
            else
            {
                ShowDetailScreen = false;
            }
        }

        /// <summary>
        /// Loads the data that depends on the already fetched audit records or the working data
        /// set. Each part is loaded only for a section that is enabled.
        /// </summary>
        private async Task LoadAdditionalData()
        {
            var additionalDataHelper = new RecipeAuditTrailAdditionalDataHelper(this);
            // Declaration data needs both the setting and the permission, the same condition
            // InitializeFilters uses for the two declaration subtabs.
            if (_applicationSettings.RecipeAuditTrailDeclaration && HasRecipeDeclarationPermission)
            {
                // The two loads run one after the other, and both are derived from _auditRecords.
                _declarationSetDataBySetId = await additionalDataHelper.InitializeIngredientDeclarationSetData(_auditRecords);
                _listOfIngredientsRelatedData = await additionalDataHelper.InitializeListOfIngredientsData(_auditRecords);
            }

            if (_applicationSettings.RecipeAuditTrailParameterSettings)
            {
                // The swing period is read from a new WorkingDataSet built from ClientContext.
                // GetParameterSettingsRows later receives it.
                _wdsSwingPeriod = new WorkingDataSet(ClientContext).SwingPeriod;
            }
        }

        /// <summary>
        /// Builds the subtab list in the order of the checks below, so the list order follows this
        /// method, not the enum. For example, with only general information and composition enabled
        /// and the composition permission granted, the list is General then Composition.
        /// </summary>
        private void InitializeFilters()
        {
            // A new instance replaces any earlier filters, so calling this again starts from an
            // empty subtab list.
            Filters = new AuditTrailFilters();
            if (_applicationSettings.RecipeAuditTrailGeneralInformation)
            {
                // General information is gated by the setting alone, with no permission check.
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.General);
            }

            if (_applicationSettings.RecipeAuditTrailParameters && HasParametersPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Parameters);
            }

            // Parameter settings reuse the parameters permission.
            if (_applicationSettings.RecipeAuditTrailParameterSettings && HasParametersPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.ParameterSettings);
            }

            if (_applicationSettings.RecipeAuditTrailComposition && HasCompositionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Composition);
            }

            // One setting adds two subtabs here. The consolidated and extra variants below need
            // the same setting but their own permissions.
            if (_applicationSettings.RecipeAuditTrailMaterialConstraints && HasCompositionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.MaterialConstraints);
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.MainMaterialConstraints);
            }

            if (_applicationSettings.RecipeAuditTrailMaterialConstraints && HasConsolidatedCompositionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.ConsolidatedMaterialConstraints);
            }

            if (_applicationSettings.RecipeAuditTrailMaterialConstraints && HasExternalConstraintsPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.ExtraMaterialConstraints);
            }

            // Swing is shown when either material or nutrient constraints are enabled, and only
            // with the swing permission.
            if ((_applicationSettings.RecipeAuditTrailMaterialConstraints ||
                _applicationSettings.RecipeAuditTrailNutrientConstraints) && HasSwingPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Swing);
            }

            if (_applicationSettings.RecipeAuditTrailAnalysisValues && HasCompositionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Analysis);
            }

            if (_applicationSettings.RecipeAuditTrailNutrientConstraints && HasCompositionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.NutrientConstraints);
            }

            if (_applicationSettings.RecipeAuditTrailAllergens && HasAllergensFunctionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Allergens);
            }

            if (_applicationSettings.RecipeAuditTrailClaims && HasClaimsFunctionPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.Claims);
            }

            // Like material constraints, one condition adds two subtabs, declaration and list of
            // ingredients.
            if (_applicationSettings.RecipeAuditTrailDeclaration && HasRecipeDeclarationPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.RecipeDeclaration);
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.ListOfIngredients);
            }

            if (_applicationSettings.RecipeAuditTrailProductionParameters && HasProductionParametersPermission)
            {
                Filters.RecipeSubtabs.Add(AuditTrailRecipeSubTabs.ProductionParameters);
            }

            // The filter form context is created last, after every subtab has been added to
            // Filters.
            FilterFormContext = CreateFilterFormContext();
        }
    }
}

/*
 * A view model for editing one Configuration entity's settings. It inherits
 * EditViewModelPartBase<Configuration> and exposes a ConfigurationSettings object, read through
 * Entity. This declaration holds its state: which tabs and sub-tabs are visible, which fields are
 * read-only, which sections are incomplete or invalid, and the form and grid contexts that the
 * view binds to. Every property setter follows one guard: if the value is unchanged, it returns;
 * otherwise it stores the value and calls OnPropertyChanged with the property's own name. Changing
 * IsOpenedFromWizard also re-announces a set of wizard-dependent "required" properties, so
 * bindings re-read them.
 */
using System.Collections.Generic;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        /// <summary>
        /// Both fields are readonly, so they can only be assigned while the instance is being
        /// constructed; every member of this partial class shares the same two objects for the
        /// instance's lifetime.
        /// </summary>
        private readonly ApplicationSettings _appSettings;
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Backing store for IsDirty. It changes only through the internal setter, which raises a
        /// notification only when the value actually flips.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Backing store for IsOpenedFromWizard; the setter for that property re-notifies many
        /// dependent properties whenever this value changes.
        /// </summary>
        private bool _isOpenedFromWizard;
        private int _selectedTabIndex;

        /// <summary>
        /// Zero-based tab positions, the same kind of integer that SelectedTabIndex holds. The
        /// named tabs sit at 0, 8, 9 and 10, so any code comparing against SelectedTabIndex depends
        /// on these exact positions.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexParameters = 8;
        private const int TabIndexActionsForm = 9;
        private const int TabIndexPostProcessingGeneralForm = 10;

        /// <summary>
        /// Backing store for IsShowReportPreviewEnabled. Its setter is private, so only this class
        /// decides when the preview can be shown.
        /// </summary>
        private bool _isShowReportPreviewEnabled;

        /// <summary>
        /// One visibility flag per settings section. Each backs a public property with a private
        /// setter, so the view can read the flag but only this class can change it.
        /// </summary>
        private bool _generalSettingsVisible;
        private bool _compositionSettingsVisible;
        private bool _analysisSettingsVisible;
        private bool _allergensSettingsVisible;
        private bool _claimsSettingsVisible;
        private bool _reportParameterSettingsVisible;
        private bool _copyDimensionSettingsVisible;

        /// <summary>
        /// Form contexts for the main settings sections. Each is exposed as a property that skips
        /// the assignment and the notification when the new context equals the current one.
        /// </summary>
        private INorrorelFormContext _generalSettingsFormContext;
        private INorrorelFormContext _compositionFormContext;
        private INorrorelFormContext _analysisSettingsFormContext;
        private INorrorelFormContext _allergensSettingsFormContext;
        private INorrorelFormContext _claimsSettingsFormContext;
        /// <summary>
        /// The report-parameter and copy-dimension sections are held as grid contexts, not form
        /// contexts.
        /// </summary>
        private INorrorelGridContext _reportParameterSettingsGridContext;
        private INorrorelGridContext _copyDimensionSettingsGridContext;

        /// <summary>
        /// State for the parameter-settings section. The read-only flag here also drives the
        /// inverse property AlternativeEquationIsNotReadOnly.
        /// </summary>
        private bool _parameterSettingsVisible;
        private bool _alternativeEquationIsReadOnly;
        private INorrorelFormContext _parameterSettingsFormContext;

        /// <summary>
        /// Post-processing contexts. The actions section is a grid context, and the rest are form
        /// contexts, matching the typed properties that expose them.
        /// </summary>
        private INorrorelFormContext _postProcessingGeneralSettingsFormContext;
        private INorrorelGridContext _postProcessingActionsSettingsGridContext;
        private INorrorelFormContext _postProcessingReportConfigurationSettingsFormContext;
        private INorrorelFormContext _postProcessingIngredientSettingsFormContext;
        private INorrorelFormContext _postProcessingProductSettingsFormContext;
        private INorrorelFormContext _postProcessingMultiblendActionsSettingsFormContext;

        /// <summary>
        /// Unlike most contexts here, the tab-settings grid is stored as the concrete generic
        /// NorrorelGridContext&lt;TabSettingRow&gt;, so this class can work with its rows as
        /// TabSettingRow values.
        /// </summary>
        private NorrorelGridContext<TabSettingRow> _tabSettingsGridContext;
        private bool _tabSettingsVisible;
        private bool _tabSettingsIsIncomplete;
        /// <summary>
        /// Tracks whether the tab-settings grid is still loading. It sits beside a filter that is
        /// kept as state, so the same filter object can be reused.
        /// </summary>
        private bool _isTabSettingsGridLoading;
        private INorrorelFilter _tabSettingsFilter;

        /// <summary>
        /// Visibility and completeness flags for the export section and its custom-field
        /// sub-sections, paired one visible flag per sub-section.
        /// </summary>
        private bool _exportSettingsVisible;
        private bool _exportSettingsIsIncomplete;
        private bool _exportCustomFieldSettingsVisible;
        private bool _exportDiscountCustomFieldSettingsVisible;
        private bool _exportInforma8CustomFieldSettingsVisible;
        private bool _exportNutritionComponentCustomFieldSettingsVisible;
        private bool _exportLimsCustomFieldSettingsVisible;
        private bool _recipeLabelSettingsVisible;
        private bool _recipeLabelSettingsIsIncomplete;

        /// <summary>
        /// The available ingredient save-as choices and the current selection are kept as two
        /// separate lists. Both are null until they are assigned.
        /// </summary>
        private List<BestmixIngredientSaveAs> _ingredientSaveAsOptions;
        private List<BestmixIngredientSaveAs> _ingredientSaveAsSelection;

        /// <summary>
        /// Read-only and visibility flags for the ingredient and recalculation options. Each is a
        /// plain field, so it changes without notification unless it is set through a notifying
        /// property.
        /// </summary>
        private bool _ingredientSaveAsVisible;
        private bool _ingredientSaveAsIsReadOnly;
        private bool _ingredientPrintValueVisible;
        private bool _ingredientPricelistVisible;
        private bool _updateIngredientPricelistIsReadOnly;
        private bool _recalculateRecipePricesIsReadOnly;
        private bool _postProcessingIsReadOnly;
        private bool _evaporationIsReadOnly;
        private bool _parameterSettingsIsIncomplete;
        private bool _reportParameterSettingsIsIncomplete;
        private bool _copyDimensionSettingsIsIncomplete;

        /// <summary>
        /// The view model, form context and visibility/completeness state of whichever tab is
        /// currently selected.
        /// </summary>
        private IConfigurationSettingTabViewModel _selectedTabViewModel;
        private INorrorelFormContext _selectedTabFormContext;
        private bool _selectedTabSettingsVisible;
        private bool _selectedTabSettingsIsIncomplete;

        /// <summary>
        /// The parent view model and the shared configuration state are readonly. They are fixed at
        /// construction and are not replaced while this instance lives.
        /// </summary>
        private readonly INorrorelViewModel _parentViewModel;
        private readonly ISharedConfiguration _sharedState;
        private bool _actionsSettingsFormVisible;
        private INorrorelFormContext _actionsSettingsFormContext;
        private bool _changeAnimalTypeUpdateProductsIsReadOnly;
        private bool _changeSiteUpdateProductsIsReadOnly;
        /// <summary>
        /// The logon site currently chosen. It is a ListSite value, and it is null until one is
        /// assigned.
        /// </summary>
        private ListSite _selectedLogonSite;

        /// <summary>
        /// Visibility and read-only flags for the change-animal-type, change-site, change-status,
        /// scheme-name and unit-system options.
        /// </summary>
        private bool _changeAnimalTypeVisible;
        private bool _changeSiteVisible;
        private bool _changeStatusVisible;
        private bool _changeStatusUpdateProductsIsReadOnly;
        private bool _changeSchemeNameIsReadOnly;
        private bool _changeUnitSystemIsReadOnly;
        private bool _absoluteRecipeTemplateVisible;

        /// <summary>
        /// Backing stores for ShowEvaporation and ShowEvaporationTill, two separate flags that can
        /// be toggled independently.
        /// </summary>
        private bool _showEvaporation;
        private bool _showEvaporationTill;
        /// <summary>
        /// A form field object is held directly. Its value type double? lets the reference nutrient
        /// value be empty (null) as well as numeric.
        /// </summary>
        private NorrorelFormField<double?> _referenceNutrientValueField;
        /// <summary>
        /// A typed filter over ListIngredientPricelist entries, kept as state.
        /// </summary>
        private NorrorelFilter<ListIngredientPricelist> _ingredientPricelistFilter;

        /// <summary>
        /// Tracks whether the report-preview dialog is open, separate from whether showing the
        /// preview is enabled.
        /// </summary>
        private bool _isShowReportPreviewDialogOpened;
        private bool _generalSettingsIsIncomplete;
        private bool _compositionSettingsIsIncomplete;
        private bool _analysisSettingsIsIncomplete;
        private bool _allergensSettingsIsIncomplete;
        /// <summary>
        /// Export form fields are held as objects: a file name as string, and the currency and
        /// price-weight unit as ListUnit values.
        /// </summary>
        private NorrorelFormField<string> _exportFile;
        private NorrorelFormField<ListUnit> _exportCurrency;
        private NorrorelFormField<ListUnit> _exportPriceWeightUnit;

        /// <summary>
        /// Completeness and required flags for the claims, actions and export custom-field
        /// sections. Each "required" flag has a matching "complete" flag.
        /// </summary>
        private bool _claimsSettingsIsIncomplete;
        private bool _actionsSettingsFormIsIncomplete;
        private bool _isExportCustomFieldSettingsRequired;
        private bool _isExportDiscountCustomFieldSettingsRequired;
        private bool _isExportInforma8CustomFieldSettingsRequired;
        private bool _isIsIngredientPrintValueSiteRequired;
        private bool _isExportCustomFieldSettingsComplete;
        private bool _isExportDiscountCustomFieldSettingsComplete;
        private bool _isExportInforma8CustomFieldSettingsComplete;
        private bool _isExportNutritionComponentCustomFieldSettingsRequired;
        private bool _isExportNutritionComponentCustomFieldSettingsComplete;
        private bool _isExportLimsCustomFieldSettingsRequired;
        private bool _isExportLimsCustomFieldSettingsComplete;

        /// <summary>
        /// Required flags for the ingredient print-value site and customer fields, plus the
        /// recipe-label grid typed to RecipeLabelSettingsValue rows.
        /// </summary>
        private bool _isIngredientPrintValueSiteRequired;
        private bool _isIngredientPrintValueCustomerRequired;
        private NorrorelGridContext<RecipeLabelSettingsValue> _recipeLabelSettingsValueGridContext;
        private bool _wizardSharedUseCurrentSession;
        private NorrorelMenuItemCollection _recipeLabelSettingsMenuItems;
        /// <summary>
        /// A nullable id: null means there is no specific recipe-label settings value to load.
        /// </summary>
        private int? _loadRecipeLabelSettingsValueID;
        private bool _isRecipeLabelSettingsValueGridLoading;

        /// <summary>
        /// The multiblend actions grid is typed to PostProcessingMultiblendProductSettings rows. It
        /// is followed by visibility flags for each post-processing sub-tab.
        /// </summary>
        private NorrorelGridContext<PostProcessingMultiblendProductSettings> _postProcessingMultiblendActionsSettingsGridContext;
        private bool _postProcessingGeneralSettingsSubTabVisible;
        private bool _postProcessingSubTabsVisible;
        private bool _postProcessingProductSubTabVisible;
        private bool _postProcessingMultiblendSubTabsVisible;
        /// <summary>
        /// One invalid flag per post-processing form or grid, so each sub-tab's state can be
        /// tracked on its own.
        /// </summary>
        private bool _postProcessingGeneralSettingsFormIsInvalid;
        private bool _postProcessingActionsSettingsFormIsInvalid;
        private bool _postProcessingReportConfigurationSettingsFormIsInvalid;
        private bool _postProcessingIngredientSettingsFormIsInvalid;
        private bool _postProcessingProductSettingsFormIsInvalid;
        private bool _postProcessingMultiblendActionsSettingsFormIsInvalid;

        /// <summary>
        /// Whether the configuration has unsaved edits. Reading it is public, but only code in the
        /// same assembly can change it.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            internal set
            {
                // This guard stops repeated identical writes from firing notifications; for
                // example, setting true twice raises one event, not two.
                if (_isDirty == value) return;
                _isDirty = value;
                OnPropertyChanged(nameof(IsDirty));
            }
        }

        /// <summary>
        /// The settings of the configuration being edited; the form fields bind through it.
        /// </summary>
        public ConfigurationSettings Settings => Entity?.Settings;

        /// <summary>
        /// Whether this settings screen was opened from a wizard. The view can set it, and it
        /// changes which fields count as required.
        /// </summary>
        public bool IsOpenedFromWizard
        {
            get => _isOpenedFromWizard;
            set
            {
                // Returning early on an unchanged value avoids re-raising the long list of
                // dependent notifications below.
                if (_isOpenedFromWizard == value) return;
                _isOpenedFromWizard = value;

                //required fields om te valideren
                OnPropertyChanged(nameof(FieldIsRequiredWizard));
                // Each of these required-flag properties depends on IsOpenedFromWizard, so each is
                // re-announced here; a property left out of this list would keep showing its old
                // required state in bound views.
                OnPropertyChanged(nameof(AnimalTypeIsRequired));
                OnPropertyChanged(nameof(StatusIsRequired));
                OnPropertyChanged(nameof(SiteIsRequired));
                OnPropertyChanged(nameof(AbsoluteRecipeTemplateIsRequired));
                OnPropertyChanged(nameof(UnitSystemRequired));
                OnPropertyChanged(nameof(IsSelectionRequired));
                OnPropertyChanged(nameof(UpdateIngredientPricelistRequiredFromWizard));
                OnPropertyChanged(nameof(RecursiveUpdateRecalculateRecipePricesRequiredFromWizard));

                OnPropertyChanged(nameof(RecursiveUpdatePostProcessingRequiredFromWizard));
                OnPropertyChanged(nameof(IsIngredientPrintValueSiteRequired));
                OnPropertyChanged(nameof(IsIngredientPrintValueCustomerRequired));

                // The property's own notification is raised after all of its dependents.
                OnPropertyChanged(nameof(IsOpenedFromWizard));
            }
        }

        /// <summary>
        /// True when the wizard constructor was asked to run the settings functions on the shared
        /// configuration state; false for the plain edit screen.
        /// </summary>
        private bool UseSharedFunctions { get; }

        /// <summary>
        /// The index of the active tab. It has a public setter, so the view can write it directly;
        /// it is compared in value to the Tab* constants above (0, 8, 9, 10).
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Whether the report preview can be shown. Writing the same value again raises no
        /// notification.
        /// </summary>
        public bool IsShowReportPreviewEnabled
        {
            get => _isShowReportPreviewEnabled;
            private set
            {
                if (_isShowReportPreviewEnabled == value) return;
                _isShowReportPreviewEnabled = value;
                OnPropertyChanged(nameof(IsShowReportPreviewEnabled));
            }
        }

        /// <summary>
        /// Section visibility properties share one shape: a public getter, a private setter and an
        /// equality guard, so a notification is raised only on a real change.
        /// </summary>
        public bool GeneralSettingsVisible
        {
            get => _generalSettingsVisible;
            private set
            {
                if (_generalSettingsVisible == value) return;
                _generalSettingsVisible = value;
                OnPropertyChanged(nameof(GeneralSettingsVisible));
            }
        }

        public bool CompositionSettingsVisible
        {
            get => _compositionSettingsVisible;
            private set
            {
                if (_compositionSettingsVisible == value) return;
                _compositionSettingsVisible = value;
                OnPropertyChanged(nameof(CompositionSettingsVisible));
            }
        }

        public bool AnalysisSettingsVisible
        {
            get => _analysisSettingsVisible;
            private set
            {
                if (_analysisSettingsVisible == value) return;
                _analysisSettingsVisible = value;
                OnPropertyChanged(nameof(AnalysisSettingsVisible));
            }
        }

        public bool AllergensSettingsVisible
        {
            get => _allergensSettingsVisible;
            private set
            {
                if (_allergensSettingsVisible == value) return;
                _allergensSettingsVisible = value;
                OnPropertyChanged(nameof(AllergensSettingsVisible));
            }
        }

        public bool ClaimsSettingsVisible
        {
            get => _claimsSettingsVisible;
            private set
            {
                if (_claimsSettingsVisible == value) return;
                _claimsSettingsVisible = value;
                OnPropertyChanged(nameof(ClaimsSettingsVisible));
            }
        }

        public bool ReportParameterSettingsVisible
        {
            get => _reportParameterSettingsVisible;
            private set
            {
                if (_reportParameterSettingsVisible == value) return;
                _reportParameterSettingsVisible = value;
                OnPropertyChanged(nameof(ReportParameterSettingsVisible));
            }
        }

        public bool CopyDimensionSettingsVisible
        {
            get => _copyDimensionSettingsVisible;
            private set
            {
                if (_copyDimensionSettingsVisible == value) return;
                _copyDimensionSettingsVisible = value;
                OnPropertyChanged(nameof(CopyDimensionSettingsVisible));
            }
        }

        /// <summary>
        /// Form context properties compare with the static Equals(object, object), which returns
        /// true for the same reference or for two nulls, and otherwise calls the instance's Equals.
        /// </summary>
        public INorrorelFormContext GeneralSettingsFormContext
        {
            get => _generalSettingsFormContext;
            private set
            {
                // For example, assigning null when the field is already null returns here, and so
                // does assigning the very same context object; neither raises a notification.
                if (Equals(_generalSettingsFormContext, value)) return;
                _generalSettingsFormContext = value;
                OnPropertyChanged(nameof(GeneralSettingsFormContext));
            }
        }

        public INorrorelFormContext CompositionFormContext
        {
            get => _compositionFormContext;
            private set
            {
                if (Equals(_compositionFormContext, value)) return;
                _compositionFormContext = value;
                OnPropertyChanged(nameof(CompositionFormContext));
            }
        }

        public INorrorelFormContext AnalysisSettingsFormContext
        {
            get => _analysisSettingsFormContext;
            private set
            {
                if (Equals(_analysisSettingsFormContext, value)) return;
                _analysisSettingsFormContext = value;
                OnPropertyChanged(nameof(AnalysisSettingsFormContext));
            }
        }

        public INorrorelFormContext AllergensSettingsFormContext
        {
            get => _allergensSettingsFormContext;
            private set
            {
                if (Equals(_allergensSettingsFormContext, value)) return;
                _allergensSettingsFormContext = value;
                OnPropertyChanged(nameof(AllergensSettingsFormContext));
            }
        }

        public INorrorelFormContext ClaimsSettingsFormContext
        {
            get => _claimsSettingsFormContext;
            private set
            {
                if (Equals(_claimsSettingsFormContext, value)) return;
                _claimsSettingsFormContext = value;
                OnPropertyChanged(nameof(ClaimsSettingsFormContext));
            }
        }

        /// <summary>
        /// Grid contexts are exposed through the INorrorelGridContext interface and use the same
        /// null-aware Equals guard as the form contexts.
        /// </summary>
        public INorrorelGridContext ReportParameterSettingsGridContext
        {
            get => _reportParameterSettingsGridContext;
            private set
            {
                if (Equals(_reportParameterSettingsGridContext, value)) return;
                _reportParameterSettingsGridContext = value;
                OnPropertyChanged(nameof(ReportParameterSettingsGridContext));
            }
        }

        public INorrorelGridContext CopyDimensionSettingsGridContext
        {
            get => _copyDimensionSettingsGridContext;
            private set
            {
                if (Equals(_copyDimensionSettingsGridContext, value)) return;
                _copyDimensionSettingsGridContext = value;
                OnPropertyChanged(nameof(CopyDimensionSettingsGridContext));
            }
        }

        public bool ParameterSettingsVisible
        {
            get => _parameterSettingsVisible;
            private set
            {
                if (_parameterSettingsVisible == value) return;
                _parameterSettingsVisible = value;
                OnPropertyChanged(nameof(ParameterSettingsVisible));
            }
        }

        /// <summary>
        /// Whether the alternative equation input is read-only. Its setter is public, unlike most
        /// flags here.
        /// </summary>
        public bool AlternativeEquationIsReadOnly
        {
            get => _alternativeEquationIsReadOnly;
            set
            {
                if (_alternativeEquationIsReadOnly == value) return;
                _alternativeEquationIsReadOnly = value;
                // AlternativeEquationIsNotReadOnly has no backing field and is computed from this
                // value, so it must be notified by hand whenever this value changes, or views
                // bound to it would go stale.
                OnPropertyChanged(nameof(AlternativeEquationIsNotReadOnly));
                OnPropertyChanged(nameof(AlternativeEquationIsReadOnly));
            }
        }

        /// <summary>
        /// Computed on each read as the inverse of AlternativeEquationIsReadOnly; for example, true
        /// there gives false here.
        /// </summary>
        public bool AlternativeEquationIsNotReadOnly => !AlternativeEquationIsReadOnly;

        public INorrorelFormContext ParameterSettingsFormContext
        {
            get => _parameterSettingsFormContext;
            private set
            {
                if (Equals(_parameterSettingsFormContext, value)) return;
                _parameterSettingsFormContext = value;
                OnPropertyChanged(nameof(ParameterSettingsFormContext));
            }
        }

        /// <summary>
        /// Whether the actions settings form is shown; it is toggled only from inside this class.
        /// </summary>
        public bool ActionsSettingsFormVisible
        {
            get => _actionsSettingsFormVisible;
            private set
            {
                if (_actionsSettingsFormVisible == value) return;
                _actionsSettingsFormVisible = value;
                OnPropertyChanged(nameof(ActionsSettingsFormVisible));
            }
        }

        public INorrorelFormContext ActionsSettingsFormContext
        {
            get => _actionsSettingsFormContext;
            private set
            {
                if (Equals(_actionsSettingsFormContext, value)) return;
                _actionsSettingsFormContext = value;
                OnPropertyChanged(nameof(ActionsSettingsFormContext));
            }
        }

        /// <summary>
        /// Read-only flags for the update-products options tied to changing the animal type or the
        /// site.
        /// </summary>
        public bool ChangeAnimalTypeUpdateProductsIsReadOnly
        {
            get => _changeAnimalTypeUpdateProductsIsReadOnly;
            private set
            {
                if (_changeAnimalTypeUpdateProductsIsReadOnly == value) return;
                _changeAnimalTypeUpdateProductsIsReadOnly = value;
                OnPropertyChanged(nameof(ChangeAnimalTypeUpdateProductsIsReadOnly));
            }
        }

        public bool ChangeSiteUpdateProductsIsReadOnly
        {
            get => _changeSiteUpdateProductsIsReadOnly;
            private set
            {
                if (_changeSiteUpdateProductsIsReadOnly == value) return;
                _changeSiteUpdateProductsIsReadOnly = value;
                OnPropertyChanged(nameof(ChangeSiteUpdateProductsIsReadOnly));
            }
        }

        /// <summary>
        /// Evaporation visibility flags: ShowEvaporation and ShowEvaporationTill are notified
        /// separately, so each binding refreshes on its own.
        /// </summary>
        public bool ShowEvaporation
        {
            get => _showEvaporation;
            private set
            {
                if (_showEvaporation == value) return;
                _showEvaporation = value;
                OnPropertyChanged(nameof(ShowEvaporation));
            }
        }

        public bool ShowEvaporationTill
        {
            get => _showEvaporationTill;
            private set
            {
                if (_showEvaporationTill == value) return;
                _showEvaporationTill = value;
                OnPropertyChanged(nameof(ShowEvaporationTill));
            }
        }

        /// <summary>
        /// Post-processing sub-tab visibility. Each flag is notified only when it changes, so
        /// setting several at once raises one event per flag that actually flipped.
        /// </summary>
        public bool PostProcessingGeneralSettingsSubTabVisible
        {
            get => _postProcessingGeneralSettingsSubTabVisible;
            private set
            {
                if (_postProcessingGeneralSettingsSubTabVisible == value) return;
                _postProcessingGeneralSettingsSubTabVisible = value;
                OnPropertyChanged(nameof(PostProcessingGeneralSettingsSubTabVisible));
            }
        }

        public bool PostProcessingSubTabsVisible
        {
            get => _postProcessingSubTabsVisible;
            private set
            {
                if (_postProcessingSubTabsVisible == value) return;
                _postProcessingSubTabsVisible = value;
                OnPropertyChanged(nameof(PostProcessingSubTabsVisible));
            }
        }

        public bool PostProcessingProductSubTabVisible
        {
            get => _postProcessingProductSubTabVisible;
            private set
            {
                if (_postProcessingProductSubTabVisible == value) return;
                _postProcessingProductSubTabVisible = value;
                OnPropertyChanged(nameof(PostProcessingProductSubTabVisible));
            }
        }

        public bool PostProcessingMultiblendSubTabsVisible
        {
            get => _postProcessingMultiblendSubTabsVisible;
            private set
            {
                if (_postProcessingMultiblendSubTabsVisible == value) return;
                _postProcessingMultiblendSubTabsVisible = value;
                OnPropertyChanged(nameof(PostProcessingMultiblendSubTabsVisible));
            }
        }

        /// <summary>
        /// Post-processing form contexts use the same Equals guard, so replacing a context with an
        /// equal one leaves bindings untouched.
        /// </summary>
        public INorrorelFormContext PostProcessingGeneralSettingsFormContext
        {
            get => _postProcessingGeneralSettingsFormContext;
            private set
            {
                if (Equals(_postProcessingGeneralSettingsFormContext, value)) return;
                _postProcessingGeneralSettingsFormContext = value;
                OnPropertyChanged(nameof(PostProcessingGeneralSettingsFormContext));
            }
        }

        /// <summary>
        /// The post-processing actions section is exposed as a grid context rather than a form
        /// context.
        /// </summary>
        public INorrorelGridContext PostProcessingActionsSettingsGridContext
        {
            get => _postProcessingActionsSettingsGridContext;
            private set
            {
                if (Equals(_postProcessingActionsSettingsGridContext, value)) return;
                _postProcessingActionsSettingsGridContext = value;
                OnPropertyChanged(nameof(PostProcessingActionsSettingsGridContext));
            }
        }

        public INorrorelFormContext PostProcessingReportConfigurationSettingsFormContext
        {
            get => _postProcessingReportConfigurationSettingsFormContext;
            private set
            {
                if (Equals(_postProcessingReportConfigurationSettingsFormContext, value)) return;
                _postProcessingReportConfigurationSettingsFormContext = value;
                OnPropertyChanged(nameof(PostProcessingReportConfigurationSettingsFormContext));
            }
        }

        public INorrorelFormContext PostProcessingIngredientSettingsFormContext
        {
            get => _postProcessingIngredientSettingsFormContext;
            private set
            {
                if (Equals(_postProcessingIngredientSettingsFormContext, value)) return;
                _postProcessingIngredientSettingsFormContext = value;
                OnPropertyChanged(nameof(PostProcessingIngredientSettingsFormContext));
            }
        }

        public INorrorelFormContext PostProcessingProductSettingsFormContext
        {
            get => _postProcessingProductSettingsFormContext;
            private set
            {
                if (Equals(_postProcessingProductSettingsFormContext, value)) return;
                _postProcessingProductSettingsFormContext = value;
                OnPropertyChanged(nameof(PostProcessingProductSettingsFormContext));
            }
        }

        /// <summary>
        /// The multiblend actions form context. It is separate from the multiblend grid context
        /// field, which holds the rows themselves.
        /// </summary>
        public INorrorelFormContext PostProcessingMultiblendActionsSettingsFormContext
        {
            get => _postProcessingMultiblendActionsSettingsFormContext;
            private set
            {
                if (Equals(_postProcessingMultiblendActionsSettingsFormContext, value)) return;
                _postProcessingMultiblendActionsSettingsFormContext = value;
                OnPropertyChanged(nameof(PostProcessingMultiblendActionsSettingsFormContext));
            }
        }
    }
}

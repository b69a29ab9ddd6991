/*
 * Edits a formula template by building the form and grid contexts behind each tab of the edit
 * screen, on top of EditViewModelBase. After the entity opens, the general-parameter, equation,
 * selection, library, report, parameter-constraint and sub-recipe-template contexts are built in a
 * fixed order. The settings grids, extra-information view model and nutritional-info view model
 * are built only on the first visit to their tab, through TabChanged. The select and deselect row
 * and column commands route by SelectedTabIndex and SelectedSettingsTabIndex to the active grid,
 * and a stored hash code decides between the two tab grids. Changes to the template go through
 * ExecuteFunction calls, and derived classes supply the tab indices, user-setting keys,
 * visibilities and field lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates
{
    /// <summary>
    /// The formula filter and constraint lookup read DomainSubTypeName and Id from TListFormula
    /// items. Entity is also checked at runtime against RationTemplate and RecipeTemplate to choose
    /// filters and factories.
    /// </summary>
    public abstract class FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula> : EditViewModelBase<TFormulaTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation
        where TFormula : Formula, new()
        where TFormulaTemplate : FormulaTemplate, new()
        where TListFormula : class, IListFormula, new()
    {
        #region screen settings declaration

        /// <summary>
        /// Persisted layout settings for the screen's controls. Each is fetched or created once in
        /// OnInitialized, then bound by the view and passed to the grid builders.
        /// </summary>
        private IControlUserSetting _reportsLayoutControlUserSettings;
        private IControlUserSetting _constraintsGroupBoxUserSettings;
        private IControlUserSetting _fieldConfigurationsGridUserSettings;
        private IControlUserSetting _tabsGridUserSettings;
        private IControlUserSetting _subTabsGridUserSettings;
        private IControlUserSetting _compositionColumnsGridUserSettings;
        private IControlUserSetting _analysisColumnsGridUserSettings;
        /// <summary>
        /// Fixed size for both dimensions of SubTabErrors and the default value of TabCount.
        /// </summary>
        private const int _tabCount = 12;
        private int _selectedTabIndex;
        private bool[] _tabErrors;
        private int _selectedSubTabIndex;
        private int _selectedSettingsTabIndex;
        private int _selectedNutrientSelectionsTabIndex;
        /// <summary>
        /// Supplies the swing-enabled flag. The flag decides whether swing rows, tabs and columns
        /// are filtered out of the settings grids, and it is passed to the recipe-template
        /// extra-information factory. It is created in OnInitialized, so none of those builders can
        /// run before that.
        /// </summary>
        private WorkingDataSet _workingDataSet;
        /// <summary>
        /// Hash of the sub-tabs grid context, captured when that grid is built. It is compared with
        /// _currentlyFocussedTabsGridHashCode to decide which of the two tab grids the select
        /// commands act on.
        /// </summary>
        private int _subTabGridHashCode;
        private int _currentlyFocussedTabsGridHashCode;
        /// <summary>
        /// FormulaType selects which screen settings of the template feed the field-configuration
        /// grid.
        /// </summary>
        protected abstract NorrorelDomainType FormulaType { get; }
        public abstract NorrorelTranslateToken DefaultFormulaTemplateToken { get; }

        /// <summary>
        /// One flag row per main tab, each with one flag per sub-tab, so 12 by 12. The rows are
        /// created at construction and never replaced, unlike TabErrors. They stay at _tabCount
        /// even if a derived class overrides TabCount.
        /// </summary>
        public bool[][] SubTabErrors { get; } = Enumerable.Range(0, _tabCount).Select(_ => new bool[_tabCount]).ToArray();

        protected FormulaTemplateEditViewModel()
        {
        }

        /// <summary>
        /// Derived classes build ParameterConstraintsFormContext here. OnAfterEntityOpened awaits
        /// it just before the constraints grid is created.
        /// </summary>
        protected abstract Task CreateParameterConstraintsFormContext();

        /// <summary>
        /// SetReferenceNutrientValueFormatting reads the ReferenceNutrient and
        /// VisualReferenceNutrientValue fields of GeneralParametersFormContext after each save, so
        /// that context has to exist by then.
        /// </summary>
        public abstract Task CreateGeneralParametersFormContext();

        protected abstract NorrorelUserSettingKey FieldConfigurationsGridContextKey { get; }
        protected abstract NorrorelUserSettingKey TabsGridContextKey { get; }
        protected abstract NorrorelUserSettingKey SubTabsGridContextKey { get; }
        protected abstract NorrorelUserSettingKey CompositionColumnsGridContextKey { get; }
        protected abstract NorrorelUserSettingKey AnalysisColumnsGridContextKey { get; }
        protected abstract List<BestmixFormulaNutrientValueType> PossibleConstraintTypes { get; }
        protected abstract NorrorelUserSettingKey ExtraGeneralInformationGridSettingKey { get; }
        protected abstract BestmixEquationType EquationType { get; }

        public abstract List<string> GetFieldsOnTab(int tabIndex);

        public abstract List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex);

        /// <summary>
        /// These four fixed indices address the inner tab control of the settings tab. They are
        /// compared with SelectedSettingsTabIndex, never with SelectedTabIndex. The main-tab
        /// indices that follow come from derived classes.
        /// </summary>
        protected int TabIndexFieldConfigurationSettings => 0;

        protected int TabIndexCompositionSettings => 1;

        protected int TabIndexAnalysisSettings => 2;

        protected int TabIndexTabSettings => 3;

        protected abstract int TabIndexGeneral { get; }

        protected abstract int TabIndexNutrientSelection { get; }

        protected abstract int TabIndexParameters { get; }

        protected abstract int TabIndexLibrary { get; }

        protected abstract int TabIndexReportSelection { get; }

        protected abstract int TabIndexConstraints { get; }

        protected abstract int TabIndexSettings { get; }

        protected abstract int TabIndexExtraInfoOnTop { get; }

        protected abstract int TabIndexNutritionalInfo { get; }

        /// <summary>
        /// Like the other bindable properties here, the setter ignores an equal value, and
        /// otherwise stores it and raises PropertyChanged. Assigning the same setting twice
        /// therefore notifies the view only once.
        /// </summary>
        public IControlUserSetting ReportsLayoutControlUserSettings
        {
            get => _reportsLayoutControlUserSettings;
            set
            {
                if (Equals(_reportsLayoutControlUserSettings, value))
                    return;

                _reportsLayoutControlUserSettings = value;
                OnPropertyChanged(nameof(ReportsLayoutControlUserSettings));
            }
        }

        public IControlUserSetting ConstraintsGroupBoxUserSettings
        {
            get => _constraintsGroupBoxUserSettings;
            set
            {
                if (Equals(_constraintsGroupBoxUserSettings, value))
                    return;

                _constraintsGroupBoxUserSettings = value;
                OnPropertyChanged(nameof(ConstraintsGroupBoxUserSettings));
            }
        }

        public IControlUserSetting FieldConfigurationsGridUserSettings
        {
            get => _fieldConfigurationsGridUserSettings;
            set
            {
                if (Equals(_fieldConfigurationsGridUserSettings, value))
                    return;

                _fieldConfigurationsGridUserSettings = value;
                OnPropertyChanged(nameof(FieldConfigurationsGridUserSettings));
            }
        }

        public IControlUserSetting TabsGridUserSettings
        {
            get => _tabsGridUserSettings;
            set
            {
                if (Equals(_tabsGridUserSettings, value))
                    return;

                _tabsGridUserSettings = value;
                OnPropertyChanged(nameof(TabsGridUserSettings));
            }
        }

        public IControlUserSetting SubTabsGridUserSettings
        {
            get => _subTabsGridUserSettings;
            set
            {
                if (Equals(_subTabsGridUserSettings, value))
                    return;

                _subTabsGridUserSettings = value;
                OnPropertyChanged(nameof(SubTabsGridUserSettings));
            }
        }

        public IControlUserSetting CompositionColumnsGridUserSettings
        {
            get => _compositionColumnsGridUserSettings;
            set
            {
                if (Equals(_compositionColumnsGridUserSettings, value))
                    return;

                _compositionColumnsGridUserSettings = value;
                OnPropertyChanged(nameof(CompositionColumnsGridUserSettings));
            }
        }

        public IControlUserSetting AnalysisColumnsGridUserSettings
        {
            get => _analysisColumnsGridUserSettings;
            set
            {
                if (Equals(_analysisColumnsGridUserSettings, value))
                    return;

                _analysisColumnsGridUserSettings = value;
                OnPropertyChanged(nameof(AnalysisColumnsGridUserSettings));
            }
        }

        /// <summary>
        /// Setting the index only stores and notifies. Lazily built tab content appears only when
        /// TabChanged runs.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Replaced in OnInitialized by a new array with TabCount entries. Equals compares arrays
        /// by reference, so only a new array raises a change; writing to its elements does not.
        /// </summary>
        public bool[] TabErrors
        {
            get => _tabErrors;
            private set
            {
                if (Equals(_tabErrors, value))
                    return;

                _tabErrors = value;
                OnPropertyChanged(nameof(TabErrors));
            }
        }

        /// <summary>
        /// Virtual so a derived screen can size TabErrors differently; SubTabErrors does not follow
        /// it.
        /// </summary>
        public virtual int TabCount => _tabCount;

        public int SelectedSubTabIndex
        {
            get => _selectedSubTabIndex;
            set
            {
                if (_selectedSubTabIndex == value)
                    return;

                _selectedSubTabIndex = value;
                OnPropertyChanged(nameof(SelectedSubTabIndex));
            }
        }

        public int SelectedSettingsTabIndex
        {
            get => _selectedSettingsTabIndex;
            set
            {
                if (_selectedSettingsTabIndex == value)
                    return;

                _selectedSettingsTabIndex = value;
                OnPropertyChanged(nameof(SelectedSettingsTabIndex));
            }
        }

        public int SelectedNutrientSelectionsTabIndex
        {
            get => _selectedNutrientSelectionsTabIndex;
            set
            {
                if (_selectedNutrientSelectionsTabIndex == value)
                    return;

                _selectedNutrientSelectionsTabIndex = value;
                OnPropertyChanged(nameof(SelectedNutrientSelectionsTabIndex));
            }
        }

        /// <summary>
        /// IsParametersVisible also picks the start tab in OnInitialized.
        /// AdditionalNutritionalInformationVisible gates creation of the nutritional-info view
        /// model in TabChangedHandle.
        /// </summary>
        public abstract bool IsScreenSettingsVisible { get; }

        public abstract bool IsNutrientSelectionsVisible { get; }

        public abstract bool IsParametersVisible { get; }

        public abstract bool IsLibraryVisible { get; }

        public abstract bool IsReportsVisible { get; }

        public abstract bool IsConstraintsVisible { get; }

        public abstract bool IsExtraInformationOnTopVisible { get; }

        public abstract bool AdditionalNutritionalInformationVisible { get; }

        public abstract bool SubRecipeTemplatesVisible { get; }

        #endregion screen settings declaration

        #region properties

        /// <summary>
        /// OnAfterEntityOpened checks this flag, so without the equations feature
        /// EquationsFormContext stays null.
        /// </summary>
        public bool EquationVisible => Permissions.HasFeature(BestmixFeature.UseEquations);

        private IList<ListUserSettingsTable> _userSettingsTables;

        /// <summary>
        /// Filled from the API each time the header form is customised. The user-settings-table
        /// lookup reads it through a delegate.
        /// </summary>
        public IList<ListUserSettingsTable> UserSettingsTables
        {
            get => _userSettingsTables;
            set
            {
                if (Equals(_userSettingsTables, value))
                    return;

                _userSettingsTables = value;
                OnPropertyChanged(nameof(UserSettingsTables));
            }
        }

        private NorrorelFormContext<TFormulaTemplate> _generalParametersFormContext;

        public NorrorelFormContext<TFormulaTemplate> GeneralParametersFormContext
        {
            get => _generalParametersFormContext;
            set
            {
                if (Equals(_generalParametersFormContext, value))
                    return;

                _generalParametersFormContext = value;
                OnPropertyChanged(nameof(GeneralParametersFormContext));
            }
        }

        private NorrorelFormContext<TFormulaTemplate> _equationsFormContext;

        public NorrorelFormContext<TFormulaTemplate> EquationsFormContext
        {
            get => _equationsFormContext;
            set
            {
                if (Equals(_equationsFormContext, value))
                    return;

                _equationsFormContext = value;
                OnPropertyChanged(nameof(EquationsFormContext));
            }
        }

        private INorrorelFormContext _parameterConstraintsFormContext;

        public INorrorelFormContext ParameterConstraintsFormContext
        {
            get => _parameterConstraintsFormContext;
            set
            {
                if (Equals(_parameterConstraintsFormContext, value))
                    return;

                _parameterConstraintsFormContext = value;
                OnPropertyChanged(nameof(ParameterConstraintsFormContext));
            }
        }

        /// <summary>
        /// Not assigned in this class. SetConstraintsParameterUnit writes to its PostfixToken, so
        /// it has to be assigned before that runs.
        /// </summary>
        private INorrorelFormField _constraintsParameterField;

        protected INorrorelFormField ConstraintsParameterField
        {
            get => _constraintsParameterField;
            set
            {
                if (Equals(_constraintsParameterField, value))
                    return;

                _constraintsParameterField = value;
                OnPropertyChanged(nameof(ConstraintsParameterField));
            }
        }

        private NorrorelGridContext<ParameterFormulaTemplateConstraintValue> _parameterConstraintsGridContext;

        public NorrorelGridContext<ParameterFormulaTemplateConstraintValue> ParameterConstraintsGridContext
        {
            get => _parameterConstraintsGridContext;
            set
            {
                if (Equals(_parameterConstraintsGridContext, value))
                    return;

                _parameterConstraintsGridContext = value;
                OnPropertyChanged(nameof(ParameterConstraintsGridContext));
            }
        }

        private NorrorelGridContext<FormPropertySettingRow> _fieldConfigurationScreenSettingsGridContext;

        public NorrorelGridContext<FormPropertySettingRow> FieldConfigurationScreenSettingsGridContext
        {
            get => _fieldConfigurationScreenSettingsGridContext;
            set
            {
                if (Equals(_fieldConfigurationScreenSettingsGridContext, value))
                    return;

                _fieldConfigurationScreenSettingsGridContext = value;
                OnPropertyChanged(nameof(FieldConfigurationScreenSettingsGridContext));
            }
        }

        private NorrorelGridContext<GridColumnSettingRow> _analysisColumnsGridContext;

        public NorrorelGridContext<GridColumnSettingRow> AnalysisColumnsGridContext
        {
            get => _analysisColumnsGridContext;
            set
            {
                if (Equals(_analysisColumnsGridContext, value))
                    return;

                _analysisColumnsGridContext = value;
                OnPropertyChanged(nameof(AnalysisColumnsGridContext));
            }
        }

        private NorrorelGridContext<GridColumnSettingRow> _compositionColumnsGridContext;

        public NorrorelGridContext<GridColumnSettingRow> CompositionColumnsGridContext
        {
            get => _compositionColumnsGridContext;
            set
            {
                if (Equals(_compositionColumnsGridContext, value))
                    return;

                _compositionColumnsGridContext = value;
                OnPropertyChanged(nameof(CompositionColumnsGridContext));
            }
        }

        private NorrorelGridContext<TabSettingRow> _formulaTabsGridContext;

        public NorrorelGridContext<TabSettingRow> FormulaTabsGridContext
        {
            get => _formulaTabsGridContext;
            set
            {
                if (Equals(_formulaTabsGridContext, value))
                    return;

                _formulaTabsGridContext = value;
                OnPropertyChanged(nameof(FormulaTabsGridContext));
            }
        }

        private NorrorelGridContext<TabSettingRow> _formulaSubTabsGridContext;

        public NorrorelGridContext<TabSettingRow> FormulaSubTabsGridContext
        {
            get => _formulaSubTabsGridContext;
            set
            {
                if (Equals(_formulaSubTabsGridContext, value))
                    return;

                _formulaSubTabsGridContext = value;
                OnPropertyChanged(nameof(FormulaSubTabsGridContext));
            }
        }

        /// <summary>
        /// Created on the first visit to the extra-information tab and registered as an edit part;
        /// it stays null until then.
        /// </summary>
        private IHasExtraInformationValuesViewModel _hasExtraInformationValuesViewModel;

        public IHasExtraInformationValuesViewModel HasExtraInformationValuesViewModel
        {
            get => _hasExtraInformationValuesViewModel;
            protected set
            {
                if (Equals(_hasExtraInformationValuesViewModel, value))
                    return;

                _hasExtraInformationValuesViewModel = value;
                OnPropertyChanged(nameof(HasExtraInformationValuesViewModel));
            }
        }

        /// <summary>
        /// Created on the first visit to the nutritional-info tab, and only when
        /// AdditionalNutritionalInformationVisible is true; it stays null otherwise.
        /// </summary>
        private FormulaTemplateNutritionalInfoSettingsViewModel<TFormulaTemplate> _nutritionalInfoSettingsViewModel;

        public FormulaTemplateNutritionalInfoSettingsViewModel<TFormulaTemplate> NutritionalInfoSettingsViewModel
        {
            get => _nutritionalInfoSettingsViewModel;
            protected set
            {
                if (Equals(_nutritionalInfoSettingsViewModel, value))
                    return;

                _nutritionalInfoSettingsViewModel = value;
                OnPropertyChanged(nameof(NutritionalInfoSettingsViewModel));
            }
        }

        private ApplicationSettings _applicationSettings;

        /// <summary>
        /// The field-configuration grid reads this to decide whether the version fields are
        /// offered. It is created in OnInitialized.
        /// </summary>
        private ApplicationSettings _appSettings
        {
            get => _applicationSettings;
            set
            {
                if (Equals(_applicationSettings, value))
                    return;

                _applicationSettings = value;
                OnPropertyChanged(nameof(_appSettings));
            }
        }
        #endregion

        #region overridden ViewModelBase members

        /// <summary>
        /// The error array, application settings and working data set are created before the base
        /// initialisation runs. The start tab and the layout settings are set after it.
        /// </summary>
        public override async Task OnInitialized()
        {
            TabErrors = new bool[TabCount];
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            _workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);

            await base.OnInitialized();

            // An existing template whose parameters tab is visible opens on TabIndexParameters. A
            // new template, or one without that tab, opens on TabIndexGeneral.
            SelectedTabIndex = !IsNewlyCreatedEntity && IsParametersVisible ? TabIndexParameters : TabIndexGeneral;
            SelectedNutrientSelectionsTabIndex = 0;

            // Two layout settings use fixed keys and the remaining five use keys supplied by the
            // derived class; GetOrCreateUserSetting returns a stored setting or a new one.
            ReportsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RecipeTemplate_Edit_ReportsLayoutControl);
            ConstraintsGroupBoxUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RecipeTemplate_Edit_ConstraintsGroupBox);
            FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FieldConfigurationsGridContextKey);
            TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(TabsGridContextKey);
            SubTabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(SubTabsGridContextKey);
            CompositionColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CompositionColumnsGridContextKey);
            AnalysisColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(AnalysisColumnsGridContextKey);
        }

        /// <summary>
        /// The tabs grid exists only after the settings tab has been visited. When it exists, it is
        /// rebuilt so its rows come from the refreshed entity's tab settings; the sub-tabs grid and
        /// its hash code are rebuilt with it. The field-configuration, composition and analysis
        /// grids keep their existing contexts.
        /// </summary>
        public override Task OnAfterEntityRefreshed()
        {
            if (FormulaTabsGridContext is not null)
            {
                SetFormulaTabsGridContextGrid();
            }

            return base.OnAfterEntityRefreshed();
        }

        /// <summary>
        /// After the base opens the entity, the contexts are built in this order. The equations
        /// form is built only when the equations feature is available. The settings,
        /// extra-information and nutritional-info tabs are not built here.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            await CreateGeneralParametersFormContext();
            if (EquationVisible)
            {
                await CreateEquationsFormContext();
            }

            CreateNutrientSelectionTableGridContext();
            CreateNutrientSelectionGridContext();
            CreateParameterSelectionGridContext();
            await CreateLibraryValuesViewModel();
            CreateReportDefinitionSelectionFormContext();
            // The derived constraints form context is awaited first because the constraints grid,
            // built next, reads ParameterConstraintsFormContext.
            await CreateParameterConstraintsFormContext();
            await CreateParameterConstraintsGridContext();
            CreateTemplatesButtons();
            CreateTemplatesGridContext();
        }

        /// <summary>
        /// Reference-nutrient formatting is reapplied after each save from the saved entity's
        /// formatter. This relies on GeneralParametersFormContext having been built when the entity
        /// was opened.
        /// </summary>
        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();

            await SetReferenceNutrientValueFormatting();
        }

        /// <summary>
        /// Adds the select and deselect row and column buttons to button group 50, after the base
        /// buttons. GetSelectFunctions also supplies the context menus of the settings grids, so
        /// the toolbar and right-click menu run the same commands.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
        }

        /// <summary>
        /// Builds a new collection on every call, so the toolbar and each grid get their own menu
        /// items. Each command runs SetSelectRows or SetSelectColumns with true or false and is
        /// enabled by the matching Can method. HasAccessUpdate is passed with each button.
        /// </summary>
        private NorrorelMenuItemCollection GetSelectFunctions()
        {
            var selectFunctions = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows), () => HasAccessUpdate, 240),
                new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows), () => HasAccessUpdate, 250),
                new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn), () => HasAccessUpdate, 260),
                new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn), () => HasAccessUpdate, 270)
            };

            return selectFunctions;
        }

        /// <summary>
        /// Sets or clears the checkboxes of the selected rows in whichever grid is active. The
        /// inner settings tab picks the grid, the parameters tab delegates, and any other main tab
        /// does nothing. Rows whose individual flag is locked keep that flag. For example,
        /// deselecting a row with IsMandatoryReadonly true hides it on new and edit forms but
        /// leaves it mandatory.
        /// </summary>
        public void SetSelectRows(bool select)
        {
            if (SelectedTabIndex == TabIndexSettings)
            {
                if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                {
                    // CanSetSelectRows reports false while this context is null or has no
                    // selection.
                    if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
                    {
                        
                        if (!s.IsMandatoryReadonly)
                        {
                            s.Setting.IsUserMandatory = select;
                        }

                        if (!s.IsSettingDisabledForNew)
                        {
                            s.Setting.IsVisibleNew = select;
                        }

                        if (!s.IsSettingDisabledForEdit)
                        {
                            s.Setting.IsVisibleEdit = select;
                        }
                    });

                    return;
                }

                // The composition grid has a single visibility flag per row.
                if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                {
                    if (CompositionColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    CompositionColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });

                    return;
                }

                if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                {
                    if (AnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    AnalysisColumnsGridContext.SelectedItems.ForEach(s =>
                    {
                        s.Setting.IsVisible = select;

                        // Basis and concentrate visibility change only for ration templates that
                        // formulate as concentrates. For every other template, only IsVisible
                        // changes.
                        if (Entity is RationTemplate { FormulateRationsAsConcentrates: true })
                        {
                            s.Setting.IsVisibleBasis = select;
                            s.Setting.IsVisibleConcentrate = select;
                        }
                    });

                    return;
                }

                if (SelectedSettingsTabIndex == TabIndexTabSettings)
                {
                    // Shared by both tab grids. Read-only rows are skipped, so their tab
                    // visibility never changes here.
                    void SetSelectRowsForSelectedContext(NorrorelGridContext<TabSettingRow> ctx)
                    {
                        if (ctx.SelectedItems.IsNullOrEmpty())
                        {
                            return;
                        }

                        ctx.SelectedItems.Where(s => !s.IsReadOnly).ForEach(s =>
                            s.Setting.IsVisible = select);
                    }

                    // The sub-tabs grid is used only when it was the last tab grid to take focus.
                    if (_currentlyFocussedTabsGridHashCode == _subTabGridHashCode)
                    {
                        SetSelectRowsForSelectedContext(FormulaSubTabsGridContext);
                    }
                    else
                    {
                        SetSelectRowsForSelectedContext(FormulaTabsGridContext);
                    }
                }
            }
            else if (SelectedTabIndex == TabIndexParameters)
            {
                // On the parameters tab, the parameter selection view model applies its own row
                // rules.
                ParameterSelectionValueViewModel.SetSelectRows(select);
            }
        }

        /// <summary>
        /// Mirrors the dispatch in SetSelectRows and reports whether the target grid has a
        /// selection. The null-conditional chain turns a missing context into false: with a null
        /// context, !null is null and ?? yields false. With an empty selection the result is !true,
        /// which is false, and with one selected row it is true.
        /// </summary>
        public bool CanSetSelectRows()
        {
            bool CanSetSelectRowsOnTabSettingsTab()
            {
                if (_currentlyFocussedTabsGridHashCode == _subTabGridHashCode)
                {
                    return !FormulaSubTabsGridContext?.SelectedItems.IsNullOrEmpty() ??
                           false;
                }

                return !FormulaTabsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
            }

            if (SelectedTabIndex == TabIndexSettings)
            {
                if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                {
                    return !FieldConfigurationScreenSettingsGridContext?.SelectedItems
                        .IsNullOrEmpty() ?? false;
                }

                if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                {
                    return !CompositionColumnsGridContext?.SelectedItems.IsNullOrEmpty() ??
                           false;
                }

                if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                {
                    return !AnalysisColumnsGridContext?.SelectedItems.IsNullOrEmpty() ??
                           false;
                }

                if (SelectedSettingsTabIndex == TabIndexTabSettings)
                {
                    return CanSetSelectRowsOnTabSettingsTab();
                }
            }
            else if (SelectedTabIndex == TabIndexParameters)
            {
                return ParameterSelectionValueViewModel?.CanSetSelectRows() ?? false;
            }

            return false;
        }

        /// <summary>
        /// Applies the value to one checkbox column for every row from the grid's VisibleItems
        /// delegate, not just the selected rows. The column is identified by its header token name.
        /// A column with no matching case is left unchanged.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            if (SelectedTabIndex == TabIndexSettings)
            {
                if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                {
                    if (FieldConfigurationScreenSettingsGridContext.SelectedColumn is null)
                    {
                        return;
                    }

                    // The rows come from VisibleItems rather than SelectedItems, so the change is
                    // not limited to a selection. OfType keeps only rows of the grid's row type.
                    var visibleItems =
                        FieldConfigurationScreenSettingsGridContext?.VisibleItems.Invoke()
                            ?.OfType<FormPropertySettingRow>();

                    if (visibleItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // The new and edit columns check IsSettingReadOnlyForNew and
                    // IsSettingReadOnlyForEdit, which differ from the Disabled flags the row
                    // command checks.
                    switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn
                        .HeaderTokenName)
                    {
                        case "Field_AvailableCreateNewForm":
                            visibleItems.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForNew)
                                {
                                    s.Setting.IsVisibleNew = select;
                                }
                            });
                            break;

                        case "Field_AvailableEditForm":
                            visibleItems.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForEdit)
                                {
                                    s.Setting.IsVisibleEdit = select;
                                }
                            });
                            break;

                        case "Field_Mandatory":
                            visibleItems.ForEach(s =>
                            {
                                if (!s.IsMandatoryReadonly)
                                {
                                    s.Setting.IsUserMandatory = select;

                                    // Selecting the mandatory column also sets each row's new and
                                    // edit visibility from its key: visible unless that
                                    // availability is Disabled. For example, a key with
                                    // AvailabilityForNew Disabled becomes mandatory, hidden on the
                                    // new form and visible on the edit form. Deselecting clears
                                    // only the mandatory flag.
                                    if (select)
                                    {
                                        s.Setting.IsVisibleNew =
                                            s.KeySetting.AvailabilityForNew !=
                                            AvailabilitySetting.Disabled;
                                        s.Setting.IsVisibleEdit =
                                            s.KeySetting.AvailabilityForEdit !=
                                            AvailabilitySetting.Disabled;
                                    }
                                }
                            });
                            break;
                    }

                    return;
                }

                if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                {
                    if (CompositionColumnsGridContext.SelectedColumn is null)
                    {
                        return;
                    }

                    var visibleItems =
                        CompositionColumnsGridContext?.VisibleItems.Invoke()
                            ?.OfType<GridColumnSettingRow>();

                    if (visibleItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (CompositionColumnsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            visibleItems.ForEach(s => { s.Setting.IsVisible = select; });
                            break;
                    }

                    return;
                }

                if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                {
                    if (AnalysisColumnsGridContext.SelectedColumn is null)
                    {
                        return;
                    }

                    var visibleItems = AnalysisColumnsGridContext?.VisibleItems.Invoke()
                        ?.OfType<GridColumnSettingRow>();

                    if (visibleItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // The analysis grid has three checkbox columns, each set independently. Unlike
                    // SetSelectRows, no ration check is made here.
                    switch (AnalysisColumnsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            visibleItems.ForEach(s => { s.Setting.IsVisible = select; });
                            break;

                        case "Field_AvailableBasis":
                            visibleItems.ForEach(s => { s.Setting.IsVisibleBasis = select; });
                            break;

                        case "Field_AvailableConcentrate":
                            visibleItems.ForEach(s =>
                            {
                                s.Setting.IsVisibleConcentrate = select;
                            });
                            break;
                    }

                    return;
                }

                if (SelectedSettingsTabIndex == TabIndexTabSettings)
                {
                    // Column counterpart of the row helper. It returns when no column is selected
                    // and handles only the Field_Available column, skipping read-only rows.
                    void SetSelectColsForSelectedContext(NorrorelGridContext<TabSettingRow> ctx)
                    {
                        if (ctx.SelectedColumn is null)
                        {
                            return;
                        }

                        var visibleItems = ctx?.VisibleItems.Invoke()?.OfType<TabSettingRow>();

                        if (visibleItems.IsNullOrEmpty())
                        {
                            return;
                        }

                        switch (ctx.SelectedColumn.HeaderTokenName)
                        {
                            case "Field_Available":
                                visibleItems.Where(s => !s.IsReadOnly).ForEach(s =>
                                    s.Setting.IsVisible = select);
                                break;
                        }
                    }

                    if (_currentlyFocussedTabsGridHashCode == _subTabGridHashCode)
                    {
                        SetSelectColsForSelectedContext(FormulaSubTabsGridContext);
                    }
                    else
                    {
                        SetSelectColsForSelectedContext(FormulaTabsGridContext);
                    }
                }
            }
            else if (SelectedTabIndex == TabIndexParameters)
            {
                ParameterSelectionValueViewModel.SetSelectColumns(select);
            }
        }

        /// <summary>
        /// Mirrors the dispatch in SetSelectColumns. The command is enabled only when the active
        /// grid has a selected column whose field type is Checkbox; no column, or any other field
        /// type, gives false.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            bool CanSetSelectColumnOnTabSettingsTab()
            {
                if (_currentlyFocussedTabsGridHashCode == _subTabGridHashCode)
                {
                    return FormulaSubTabsGridContext?.SelectedColumn is not null &&
                           FormulaSubTabsGridContext.SelectedColumn.FieldType ==
                           NorrorelGridFieldType.Checkbox;
                }

                return FormulaTabsGridContext?.SelectedColumn is not null &&
                       FormulaTabsGridContext.SelectedColumn.FieldType ==
                       NorrorelGridFieldType.Checkbox;
            }

            if (SelectedTabIndex == TabIndexSettings)
            {
                if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                {
                    return FieldConfigurationScreenSettingsGridContext?.SelectedColumn is not null && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Checkbox;
                }

                if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                {
                    return CompositionColumnsGridContext?.SelectedColumn is not null && CompositionColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Checkbox;
                }

                if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                {
                    return AnalysisColumnsGridContext?.SelectedColumn is not null && AnalysisColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Checkbox;
                }

                if (SelectedSettingsTabIndex == TabIndexTabSettings)
                {
                    return CanSetSelectColumnOnTabSettingsTab();
                }
            }
            else if (SelectedTabIndex == TabIndexParameters)
            {
                return ParameterSelectionValueViewModel?.CanSetSelectColumn() ?? false;
            }

            return false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Builds each tab's content on its first visit and never rebuilds it here. The settings
        /// grids are built while FormulaTabsGridContext is null, and the extra-information view
        /// model while it is absent. The nutritional-info view model is built while it is absent
        /// and its tab is enabled.
        /// </summary>
        protected virtual async Task TabChangedHandle()
        {
            await Task.FromResult(true);

            if (SelectedTabIndex == TabIndexSettings)
            {
                // FormulaTabsGridContext stands for all four settings grids.
                // OnAfterEntityRefreshed rebuilds only the tab grids, so the other three are built
                // only here, once.
                if (FormulaTabsGridContext is null)
                {
                    SetFieldConfigurationScreenSettingsGridContext();
                    SetFormulaTabsGridContextGrid();
                    SetCompositionScreenSettingsGridContext();
                    AnalysisColumnsGridContext = CreateAnalysisColumnsGridContext();

                    // CreateAnalysisColumnsGridContext does not set ContextMenuItems, so the
                    // select functions are attached here.
                    AnalysisColumnsGridContext.ContextMenuItems = GetSelectFunctions();
                }
            }
            else if (SelectedTabIndex == TabIndexExtraInfoOnTop)
            {
                if (HasExtraInformationValuesViewModel is null)
                {
                    // The sequence rows depend on the template kind. Ration and recipe templates
                    // get dedicated factories, and the recipe factory is also given the swing
                    // flag. Any other template gets a default factory.
                    var extraFactory = Entity switch
                    {
                        RationTemplate rTemplate =>
                            ExtraInformationSequenceRowFactory.ForRationTemplate(rTemplate),
                        RecipeTemplate recTemplate =>
                            ExtraInformationSequenceRowFactory.ForRecipeTemplate(
                                recTemplate, _workingDataSet.SwingEnabled()),
                        _ => new ExtraInformationSequenceRowFactory()
                    };

                    var vm =
                        new FormulaHasExtraInformationValuesViewModel<TFormulaTemplate>(
                            extraFactory)
                        {
                            ExtraGeneralParameterInformationGridSettingKey =
                                ExtraGeneralInformationGridSettingKey,
                            ExtraParameterInformationGridSettingKey =
                                UserSettingKey
                                    .FormulaTemplate_Edit_ExtraParameterInformationGrid,
                            ExtraInformationSequenceGridSettingKey =
                                UserSettingKey
                                    .FormulaTemplate_Edit_ExtraInformationSequenceGrid,
                            ExtraNutrientInformationGridSettingKey =
                                UserSettingKey
                                    .FormulaTemplate_Edit_ExtraNutrientInformationGrid,
                            AddNutrientWizardSettingKey =
                                UserSettingKey
                                    .FormulaTemplate_ExtraNutrientInfo_Wizard_Window,
                            AddParameterWizardSettingKey =
                                UserSettingKey
                                    .FormulaTemplate_ExtraParameterInfo_Wizard_Window,
                            PossibleConstraintTypes = PossibleConstraintTypes,
                            IsEditFieldVisible = true
                        };

                    // Registered through AddEditViewModelParts before it is assigned to the bound
                    // property.
                    AddEditViewModelParts(new List<IEditViewModelPart> { (vm as IEditViewModelPart)! });

                    HasExtraInformationValuesViewModel = vm;
                }
            }
            else if (SelectedTabIndex == TabIndexNutritionalInfo && AdditionalNutritionalInformationVisible)
            {
                if (NutritionalInfoSettingsViewModel is null)
                {
                    // InConcentrate, compared by Name, is removed from the constraint types
                    // offered for nutritional information. The remaining types keep their order.
                    var possibleTypes = PossibleConstraintTypes
                        .Where(x => x.Name != BestmixFormulaNutrientValueType.InConcentrate.Name)
                        .ToList();

                    var settingsVm =
                        new FormulaTemplateNutritionalInfoSettingsViewModel<TFormulaTemplate>(possibleTypes);

                    AddEditViewModelParts(new List<IEditViewModelPart> { settingsVm });
                    NutritionalInfoSettingsViewModel = settingsVm;
                }
            }
        }

        /// <summary>
        /// Pushes the current PossibleConstraintTypes to an extra-information view model that
        /// already exists, so a changed list from the derived class reaches it. It does nothing
        /// before that tab has been visited. The cast requires the view model to be a
        /// HasExtraInformationValuesViewModel&lt;TFormulaTemplate&gt;; any other type throws.
        /// </summary>
        protected void RefreshExtraInformationSequenceRows()
        {
            if (HasExtraInformationValuesViewModel is not null)
            {
                ((HasExtraInformationValuesViewModel<TFormulaTemplate>)HasExtraInformationValuesViewModel)!.PossibleConstraintTypes = PossibleConstraintTypes;
            }
        }
        /// <summary>
        /// Rows come from the template's intermediate screen settings for FormulaType. Rows are
        /// hidden by NotEqual filters on the key name. The swing-constraints field is hidden when
        /// swing is off, and the three version fields when recipe versions are off. All conditions
        /// are combined with And, so with both off four rows are hidden.
        /// </summary>
        protected void SetFieldConfigurationScreenSettingsGridContext()
        {
            NorrorelFilter<FormPropertySettingRow> filterForDisabled = null;
            
            var filters = new List<INorrorelFilter>();

            if (!_workingDataSet.SwingEnabled())
            {
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints.Name));
            }

            if (!_appSettings.UseRecipeVersions)
            {
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormFieldKeys.FormulaFormFieldKey.DefaultVersion.Name));
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormFieldKeys.FormulaFormFieldKey.VersionInformation.Name));
                filters.Add(new NorrorelFilter<FormPropertySettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormFieldKeys.FormulaFormFieldKey.Version.Name));
            }

            filterForDisabled = new NorrorelFilter<FormPropertySettingRow>(
                NorrorelBooleanOperator.And, filters.ToArray());

            FieldConfigurationScreenSettingsGridContext =
                TemplateSettingsHelper
                    .CreateFieldConfigurationSettingsGridContext(
                        FormPropertySettingRow.FromSettings<FormFieldKeys.FormulaFormFieldKey>(
                            Entity.TemplateSettings.IntermediateScreenSettings, FormulaType),
                        FieldConfigurationsGridUserSettings, Permissions, customFilter: filterForDisabled);

            FieldConfigurationScreenSettingsGridContext.ContextMenuItems =
                GetSelectFunctions();
        }

        /// <summary>
        /// Builds the main tabs grid and the dependent sub-tabs grid together. Main rows are
        /// created from TabSettings and SubTabSettings, and the swing tab is filtered out when
        /// swing is off. Choosing a default row calls SetDefaultTab with that row's key name.
        /// </summary>
        protected void SetFormulaTabsGridContextGrid()
        {
            NorrorelFilter<TabSettingRow>? filterActive = null;

            if (!_workingDataSet.SwingEnabled())
            {
                filterActive = new NorrorelFilter<TabSettingRow>(
                    x => x.Key.Name,
                    NorrorelFilterOperator.NotEqual,
                    FormulaTabKey.Swing.Name);
            }

            FormulaTabsGridContext =
                TemplateSettingsHelper
                    .CreateTabsGridContext(
                        TabSettingRow.FromSettings<FormulaTabKey, FormulaSubTabKey>(
                            Entity.TemplateSettings.TabSettings,
                            Entity.TemplateSettings.SubTabSettings),
                        row =>
                        {
                            Entity.TemplateSettings.TabSettings.SetDefaultTab(row.Key
                                .Name);
                        }, TabsGridUserSettings, Permissions, filterActive
                    );

            // First() throws on an empty sequence, so at least one tab row is required. Selecting
            // it also gives the sub-tabs grid its initial parent tab.
            FormulaTabsGridContext.SelectedItem = FormulaTabsGridContext.Items.First();
            FormulaTabsGridContext.ContextMenuItems = GetSelectFunctions();

            // Choosing a default sub-tab works within the sub-tab rows of the currently selected
            // main tab. Empty states are set by DetermineCurrentEmptyStateCallback.
            FormulaSubTabsGridContext =
                TemplateSettingsHelper.CreateSubTabsGridContext(
                    row =>
                    {
                        SetDefaultSubTab(row, FormulaTabsGridContext.SelectedItem.SubTabRows);
                    }, DetermineCurrentEmptyStateCallback,
                    SubTabsGridUserSettings, null);

            // The sub-tabs grid holds no rows of its own. The delegate reads the SubTabRows of
            // whichever main tab is selected, so selecting another tab swaps its contents.
            FormulaSubTabsGridContext.DynamicItems =
                () => FormulaTabsGridContext.SelectedItem.SubTabRows;

            FormulaSubTabsGridContext.ContextMenuItems = GetSelectFunctions();

            // Recorded on every build, so focus routing compares against the current sub-tabs
            // context.
            _subTabGridHashCode = FormulaSubTabsGridContext.GetHashCode();
        }

        /// <summary>
        /// Called by the view whenever one of the tab grids gets focus. The argument must be a
        /// NorrorelGridContext&lt;TabSettingRow&gt;, otherwise the cast throws. Until either grid
        /// has focused, the stored value is zero and never matches the sub-tab grid, so commands
        /// fall back to the main tabs grid.
        /// </summary>
        public void OnGridControlGotFocus(object gridContext)
        {
            var ctx = (NorrorelGridContext<TabSettingRow>)gridContext;
            var hashCode = ctx.GetHashCode();
            _currentlyFocussedTabsGridHashCode = hashCode;
        }

        /// <summary>
        /// Marks row as the default among its siblings. SubTabSettings receives the chosen key name
        /// together with the settings of all sub-tab rows under the selected main tab.
        /// </summary>
        private void SetDefaultSubTab(TabSettingRow row, IReadOnlyCollection<TabSettingRow> subTabRows)
        {
            var subTabSettings = subTabRows.Select(x => x.Setting).ToReadOnlyCollection();
            Entity.TemplateSettings.SubTabSettings.SetDefaultTab(row.Key.Name,
                subTabSettings);
        }

        /// <summary>
        /// Sets the empty state of the given grid: NoResults when grid filters are active and Empty
        /// otherwise. When the manager is holding its current state, nothing changes.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx,
            bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// Hides the two swing columns when swing is off, and the dynamic column unless the
        /// entity's typed id is a product. A filter is passed only if at least one condition was
        /// added. For example, with swing off on a non-product template, three rows are hidden.
        /// </summary>
        protected void SetCompositionScreenSettingsGridContext()
        {
            NorrorelFilter<GridColumnSettingRow>? filterOnly = null;
            var filters = new List<INorrorelFilter>();

            if (!_workingDataSet.SwingEnabled())
            {
                filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaCompositionGridFieldKey.SwingMin.Name));
                filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaCompositionGridFieldKey.SwingMax.Name));
            }

            if (!((DomainObject)Entity).GetTypedId().IsProduct())
            {
                filters.Add(new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaCompositionGridFieldKey.__DynamicColumn.Name));
            }
            
            if (filters.Any())
            {
                filterOnly = new NorrorelFilter<GridColumnSettingRow>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            CompositionColumnsGridContext =
                TemplateSettingsHelper
                    .CreateCompositionColumnsGridContext(
                        GridColumnSettingRow
                            .FromSettings<FormulaCompositionGridFieldKey>(Entity
                                .TemplateSettings.CompositionGridSettings),
                        CompositionColumnsGridUserSettings, Permissions, customFilter: filterOnly);

            CompositionColumnsGridContext.ContextMenuItems =
                GetSelectFunctions();
        }

        /// <summary>
        /// Virtual so a derived screen can supply its own analysis grid. The base version filters
        /// out the swing min and max rows when swing is off, and returns the context for
        /// TabChangedHandle to store.
        /// </summary>
        protected virtual NorrorelGridContext<GridColumnSettingRow> CreateAnalysisColumnsGridContext()
        {
            NorrorelFilter<GridColumnSettingRow> filterOnly = null;

            if (!_workingDataSet.SwingEnabled())
            {
                var filters = new List<INorrorelFilter>
                {
                    new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaAnalysisGridFieldKey.SwingMin.Name),
                    new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaAnalysisGridFieldKey.SwingMax.Name)
                };

                filterOnly = new NorrorelFilter<GridColumnSettingRow>(NorrorelBooleanOperator.And, filters.ToArray());
            }

            return TemplateSettingsHelper
                .CreateAnalysisColumnsGridContext(
                    GridColumnSettingRow
                        .FromSettings<FormulaAnalysisGridFieldKey>(Entity
                            .TemplateSettings.AnalysisGridSettings),
                    AnalysisColumnsGridUserSettings, false, filterOnly);
        }

        #endregion

        #region Title region

        /// <summary>
        /// Public entry point that only awaits the overridable TabChangedHandle.
        /// </summary>
        public async Task TabChanged()
        {
            await TabChangedHandle();
        }

        /// <summary>
        /// Appends a read-only type field after the base header fields, then any derived fields
        /// from AddTemplateSpecificFieldsToHeaderForm, then the user-settings-table lookup. The
        /// table list is fetched before the lookup is added and handed over as a delegate, so the
        /// lookup reads whatever list UserSettingsTables holds when it evaluates it.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(
            NorrorelFormContext<TFormulaTemplate> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type,
                x => x.DomainSubType.TranslateToken.TokenTranslatedValue).WithDisplayWidth(DisplayWidth.W300)                .WithIsReadOnly();

            await AddTemplateSpecificFieldsToHeaderForm(formContext);

            UserSettingsTables =
                await ApiClient.GetListObjects<ListUserSettingsTable>();
            formContext.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_UserSettingsTable,
                    x => x.UserSettingsTable, () => UserSettingsTables)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(NorrorelImage.Information,
                        BestmixToken.Tooltip_FieldInformation.WithParams(NorrorelTranslateToken.Field_UserSettingsTable),
                        BestmixToken.Tooltip_Template_UserSettingsTable, this));
        }

        /// <summary>
        /// The base adds nothing. Fields added by an override land between the type field and the
        /// user-settings-table lookup.
        /// </summary>
        protected virtual Task AddTemplateSpecificFieldsToHeaderForm(NorrorelFormContext<TFormulaTemplate> ctx)
        {
            return Task.CompletedTask;
        }

        #endregion

        #region reference nutrient region

        /// <summary>
        /// Keeps the reference-nutrient value field consistent with the chosen nutrient. If the
        /// nutrient field is empty while the value field still holds a value, the entity's value is
        /// cleared; for example, removing the nutrient with a value of 5 leaves the value null.
        /// </summary>
        protected async Task SetReferenceNutrientValueFormatting()
        {
            var referenceNutrientField = GeneralParametersFormContext.GetField(x => x.ReferenceNutrient);
            var referenceNutrientValueField = GeneralParametersFormContext.GetField(x => x.VisualReferenceNutrientValue);

            if (referenceNutrientField.FieldValue is null && referenceNutrientValueField.FieldValue is not null)
            {
                Entity.VisualReferenceNutrientValue = null;
            }

            // The unit postfix and decimal count follow the entity's display formatter. Both are
            // read through null-conditionals, so a missing formatter or unit passes null to
            // FromText and to NumberOfDecimals.
            referenceNutrientValueField.PostfixToken =
                NorrorelTranslateToken.FromText(Entity.ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription);
            referenceNutrientValueField.NumberOfDecimals =
                Entity.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;

            // When the nutrient and value combination is invalid, optimising for minimum price per
            // reference nutrient is switched off.
            if (Entity.HasInvalidReferenceNutrientAndValue)
            {
                Entity.OptimizeMinPricePerRefNutr = false;
            }

            await Task.FromResult(true);
        }

        /// <summary>
        /// The API function sets the reference value on the entity. Afterwards, the same
        /// invalid-combination check as in the formatting method switches
        /// OptimizeMinPricePerRefNutr off.
        /// </summary>
        protected async Task SetReferenceNutrientValue(double? arg)
        {
            await ExecuteFunction(ApiFunction.SetReferenceNutrientValue, Entity,
                new FunctionArgument().WithDouble(arg));

            if (Entity.HasInvalidReferenceNutrientAndValue)
            {
                Entity.OptimizeMinPricePerRefNutr = false;
            }
        }

        /// <summary>
        /// Passes the new batch weight, which may be null, straight to the API function without
        /// local checks.
        /// </summary>
        protected async Task SetBatchWeight(double? arg)
        {
            await ExecuteFunction(ApiFunction.SetBatchWeight, Entity,
                new FunctionArgument().WithDouble(arg));
        }

        #endregion

        #region equation region
        /// <summary>
        /// Loads the equation list once and lets all four equation lookups share it and one filter.
        /// An equation is offered only when its ForDomainType matches the template's and its
        /// DomainSubType matches EquationType.
        /// </summary>
        private async Task CreateEquationsFormContext()
        {
            var equations =
                await ApiClient.GetListObjects<ListEquation>();
            var equationFilter = new NorrorelFilter<ListEquation>(
                NorrorelBooleanOperator.And,
                new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name,
                    NorrorelFilterOperator.Equal, Entity.ForDomainType.Name),
                new NorrorelFilter<ListEquation>(x => x.DomainSubType.Name,
                    NorrorelFilterOperator.Equal, EquationType.Name)
            );

            var formContext = new NorrorelFormContext<TFormulaTemplate>(this);

            formContext.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_RequirementsEquation,
                x => x.RequirementsEquation,
                () => equations, () => equationFilter);

            formContext.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_EvaluationEquation, x => x.EvaluationEquation,
                () => equations, () => equationFilter);

            formContext.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_FinancialEquation, x => x.FinancialEquation,
                () => equations, () => equationFilter);

            // Only the optimisation equation lookup carries an information dialog.
            formContext.AddFieldForeignKeyLookup(
                    this, this, BestmixToken.Field_OptimizationEquation, x => x.OptimizationEquation,
                    () => equations, () => equationFilter)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel
                    .CreateDialogCommand(BestmixDomainType.Equation.Image,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_OptimizationEquation),
                        BestmixToken.UiLabel_OptimizationEquation_Info, this));

            // Entity is read through a delegate, so the form reads the current entity rather than
            // the one present when the form was created.
            formContext.DynamicEntity = () => Entity;

            EquationsFormContext = formContext;
        }
        #endregion equation region

        #region NutrientSelectionTable region

        #region Nutrientselectiontableselectiongrid region

        private NutrientSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> _nutrientSelectionTableSelectionValueViewModel;

        public NutrientSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> NutrientSelectionTableSelectionValueViewModel
        {
            get => _nutrientSelectionTableSelectionValueViewModel;
            set
            {
                if (Equals(_nutrientSelectionTableSelectionValueViewModel, value)) return;

                _nutrientSelectionTableSelectionValueViewModel = value;
                OnPropertyChanged(nameof(NutrientSelectionTableSelectionValueViewModel));
            }
        }

        /// <summary>
        /// Built with this screen as owner and two fixed layout keys. The RecipeTemplate keys are
        /// used for every derived template type.
        /// </summary>
        private void CreateNutrientSelectionTableGridContext()
        {
            NutrientSelectionTableSelectionValueViewModel =
                NutrientSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>.Build(this,
                    UserSettingKey.RecipeTemplate_Edit_NutrientSelectionTableSelectionGrid,
                    UserSettingKey.RecipeTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
        }

        #endregion

        #region Nutrientselectionselectiongrid region

        private NutrientSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>, TFormulaTemplate> _nutrientSelectionValueViewModel;

        public NutrientSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>, TFormulaTemplate> NutrientSelectionValueViewModel
        {
            get => _nutrientSelectionValueViewModel;
            set
            {
                if (Equals(_nutrientSelectionValueViewModel, value)) return;

                _nutrientSelectionValueViewModel = value;
                OnPropertyChanged(nameof(NutrientSelectionValueViewModel));
            }
        }

        /// <summary>
        /// Built from this screen and the current entity, with a fixed layout key.
        /// </summary>
        private void CreateNutrientSelectionGridContext()
        {
            NutrientSelectionValueViewModel =
                global::Bestmix.Frontend.ViewModels.Management.Common.NutrientSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>, TFormulaTemplate>.Build(this, Entity,
                    UserSettingKey.RecipeTemplate_Edit_NutrientSelectionSelectionGrid);
        }
        #endregion
        #endregion

        #region Parameterselection region

        private ParameterSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> _parameterSelectionValueViewModel;

        public ParameterSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> ParameterSelectionValueViewModel
        {
            get => _parameterSelectionValueViewModel;
            set
            {
                if (Equals(_parameterSelectionValueViewModel, value)) return;

                _parameterSelectionValueViewModel = value;
                OnPropertyChanged(nameof(ParameterSelectionValueViewModel));
            }
        }

        /// <summary>
        /// Built with the FormulaTemplate origin. SetSelectRows, SetSelectColumns and their Can
        /// methods delegate to this view model on the parameters tab.
        /// </summary>
        private void CreateParameterSelectionGridContext()
        {
            ParameterSelectionValueViewModel =
                Common.ParameterSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>
                    .Build(this, UserSettingKey.RecipeTemplate_Edit_ParameterSelectionGrid,
                        Common.ParameterSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>.ViewModelOrigin.FormulaTemplate);
        }
        #endregion

        #region Library region

        private LibraryValuesViewModel _libraryValuesViewModel;

        public LibraryValuesViewModel LibraryValuesViewModel
        {
            get => _libraryValuesViewModel;
            set
            {
                if (Equals(_libraryValuesViewModel, value)) return;

                _libraryValuesViewModel = value;
                OnPropertyChanged(nameof(LibraryValuesViewModel));
            }
        }

        /// <summary>
        /// Built asynchronously from the entity with the FromTemplate origin; the property stays
        /// null until the build completes.
        /// </summary>
        private async Task CreateLibraryValuesViewModel()
        {
            LibraryValuesViewModel =
                await LibraryValuesViewModel.Build(Entity,
                    UserSettingKey.FormulaTemplate_LibraryValuesGrid,
                    LibraryValuesViewModel.ViewModelOrigin.FromTemplate);
        }
        #endregion

        #region Reportdefinitionselection region

        private ReportDefinitionSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> _itemReportDefinitionSelectionValueViewModel;

        private ReportDefinitionSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>> _overviewReportDefinitionSelectionValueViewModel;

        public ReportDefinitionSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>
            ItemReportDefinitionSelectionValueViewModel
        {
            get => _itemReportDefinitionSelectionValueViewModel;
            set
            {
                if (Equals(_itemReportDefinitionSelectionValueViewModel, value)) return;

                _itemReportDefinitionSelectionValueViewModel = value;
                OnPropertyChanged(nameof(ItemReportDefinitionSelectionValueViewModel));
            }
        }

        public ReportDefinitionSelectionValueViewModel<FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>
            OverviewReportDefinitionSelectionValueViewModel
        {
            get => _overviewReportDefinitionSelectionValueViewModel;
            set
            {
                if (Equals(_overviewReportDefinitionSelectionValueViewModel, value)) return;

                _overviewReportDefinitionSelectionValueViewModel = value;
                OnPropertyChanged(nameof(OverviewReportDefinitionSelectionValueViewModel));
            }
        }

        /// <summary>
        /// Two selection view models share one builder and differ in their layout key and final
        /// flag: false for the item grid and true for the overview grid.
        /// </summary>
        private void CreateReportDefinitionSelectionFormContext()
        {
            ItemReportDefinitionSelectionValueViewModel =
                ReportDefinitionSelectionValueViewModel<
                        FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>
                    .Build(this,
                        UserSettingKey
                            .RecipeTemplate_Edit_ItemReportDefinitionSelectionGrid,
                        false);

            OverviewReportDefinitionSelectionValueViewModel =
                ReportDefinitionSelectionValueViewModel<
                        FormulaTemplateEditViewModel<TFormulaTemplate, TFormula, TListFormula>>
                    .Build(this,
                        UserSettingKey
                            .RecipeTemplate_Edit_OverviewReportDefinitionSelectionGrid,
                        true);
        }
        #endregion

        #region Parameterconstraints region

        /// <summary>
        /// The postfix is empty when no constraints parameter is chosen, or when it has no data
        /// type or no unit; otherwise it is the unit's description. For example, a parameter with a
        /// unit but a null DataType still shows no unit.
        /// </summary>
        protected async Task SetConstraintsParameterUnit()
        {
            var param = Entity.ConstraintsParameter;
            ConstraintsParameterField.PostfixToken =
                param?.DataType is null || param.Unit is null
                    ? NorrorelTranslateToken.Empty
                    : NorrorelTranslateToken.FromText(param.Unit?.DescriptionOrNoDescription);

            await Task.FromResult(true);
        }

        /// <summary>
        /// Single-select grid over the entity's parameter constraints. It shows the code as a
        /// label, then the value as a read-only variable-type column up to 2000 characters, and
        /// then a formula lookup. Each row supplies its own data type and decimal count.
        /// </summary>
        public async Task CreateParameterConstraintsGridContext()
        {
            var gridContext = new NorrorelGridContext<ParameterFormulaTemplateConstraintValue>();
            gridContext.IsMultiSelect = false;

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.Code);

            var paramValueField = gridContext.AddFieldVariableType("paramvalue",
                NorrorelTranslateToken.Field_Value,
                x => x.VisualValue,
                x => x.DataType, null,
                x => x.NumberOfDecimals,
                maxLength: 2000);

            paramValueField.HorizontalAlignment = NorrorelGridFieldAlignment.Left;
            paramValueField.IsEditable = false;

            var formulaList =
                await ApiClient.GetListObjects<TListFormula>();
            // The formula list is fetched once per build and narrowed by GetFormulaFilter.
            var filter = GetFormulaFilter();

            var tokenName = Entity.ForDomainType.TranslateToken;
            // The lookup column's header is the template's domain type token. Edits call
            // OnFormulaEdited, and the column is not required, so a row may have no formula.
            gridContext.AddFieldForeignKeyLookup(this, tokenName,
                    x => x.FormulaId, formulaList, filter, null,
                    OnFormulaEdited)
                .WithWidthInPixels(350)
                .WithIsRequired(false);

            // Rows are read through a delegate, so the grid reads the current
            // Entity.ParameterConstraints rather than a list taken here.
            gridContext.DynamicItems = () => Entity.ParameterConstraints;
            gridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey
                    .GetOrCreateKeyForOverviewGrid<
                        ParameterFormulaTemplateConstraintValue>());

            _ = ParameterConstraintsFormContext;
            ParameterConstraintsGridContext = gridContext;
        }

        /// <summary>
        /// Every case keeps formulas of the template's own subtype. Concentrate ration templates
        /// use that alone, and other ration templates also require FormulateAsConcentrate to be
        /// false. Everything else also requires BlockedRecipe to be false, unless the user has the
        /// ignore-blocked permission. For example, a recipe template without that permission offers
        /// only unblocked recipes of its subtype.
        /// </summary>
        protected NorrorelFilter<TListFormula> GetFormulaFilter()
        {
            NorrorelFilter<TListFormula> filter = new NorrorelFilter<TListFormula>(
                x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
                Entity.DomainSubTypeName);

            if (Entity is RationTemplate { FormulateRationsAsConcentrates: true })
            //for concentrate rations templates
            {
                return filter;
            }

            if (Entity is RationTemplate)
            {
                //for weight based rations templates
                var onlyWeightRations = new NorrorelFilter<ListRation>(
                    x => x.FormulateAsConcentrate, NorrorelFilterOperator.Equal, false);

                return new NorrorelFilter<TListFormula>(NorrorelBooleanOperator.And,
                    filter,
                    onlyWeightRations);
            }

            //for recipes
            var filterOnNotBlocked = new NorrorelFilter<ListRecipe>(
                x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);

            if (Permissions.HasFunctionPermission(BestmixFunctionPermission
                .RecipeFunction_IgnoreBlockedRecipe))
            {
                return filter;
            }

            return new NorrorelFilter<TListFormula>(NorrorelBooleanOperator.And,
                filter,
                filterOnNotBlocked);
        }

        /// <summary>
        /// Sends the row's code together with the chosen formula's mapped domain type and id. When
        /// no formula is passed, both of those values are null.
        /// </summary>
        private async Task OnFormulaEdited(ParameterFormulaTemplateConstraintValue arg1,
            TListFormula arg2)
        {
            var code = arg1.Code;
            var id = arg2?.Id;

            await ExecuteFunction(
                ApiFunction.FormulaTemplateSetConstraintsParameterListFormula, Entity,
                new FunctionArgument().WithString(code)
                    .WithEnum(arg2
                        ?.GetMappedDomainType()).WithInt(id));
        }
        #endregion

        #region Templates tab region

        private NorrorelMenuItemCollection _templatesButtons;

        private INorrorelGridContext _templatesGridContext;

        public NorrorelMenuItemCollection TemplatesButtons
        {
            get => _templatesButtons;
            set
            {
                if (Equals(_templatesButtons, value)) return;

                _templatesButtons = value;
                OnPropertyChanged(nameof(TemplatesButtons));
            }
        }

        public INorrorelGridContext TemplatesGridContext
        {
            get => _templatesGridContext;
            set
            {
                if (Equals(_templatesGridContext, value)) return;

                _templatesGridContext = value;
                OnPropertyChanged(nameof(TemplatesGridContext));
            }
        }

        /// <summary>
        /// The templates tab has a single button, which adds sub-recipe templates.
        /// </summary>
        private void CreateTemplatesButtons()
        {
            var buttons = new NorrorelMenuItemCollection
            {
                CreatePlusButton()
            };

            TemplatesButtons = buttons;
        }

        /// <summary>
        /// The flyout lists recipe templates. Each selection event sends the ids of all chosen
        /// entities to the API in one call.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var tooltip = BestmixToken.UiLabel_AddRecipeTemplate;
            var selectModelsViewModel =
                SelectModelsFromSearchableFlyoutViewModelBuilder.Create<
                    ListRecipeTemplate>(default, default, default, default, default,
                    default, true, default);

            selectModelsViewModel.EntitiesSelected += async (sender, args) =>
            {
                await ExecuteFunction(
                    ApiFunction.FormulaTemplateAddSubRecipeTemplates, Entity,
                    new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };

            return NorrorelPlusButtonBuilder.Create(tooltip, selectModelsViewModel);
        }

        /// <summary>
        /// Rows come from Entity.TemplateSettings.SubRecipeTemplates through a delegate. Changing
        /// the Default checkbox calls IsDefaultChanged. The delete menu item is also bound to the
        /// Delete key and removes the selected rows after confirmation.
        /// </summary>
        private void CreateTemplatesGridContext()
        {
            var grid = new NorrorelGridContext<SubRecipeTemplatesSelectionValue>();

            grid.AddSubEntityLookupEditFields<SubRecipeTemplatesSelectionValue,
                ListRecipeTemplate>(x => x.RecipeTemplate);
            grid.AddFieldCheckBox(BestmixToken.Field_Default,
                    x => x.IsDefault,
                    true,
                    IsDefaultChanged)
                .WithIsSortable(false);

            grid.DynamicItems = () => Entity.TemplateSettings.SubRecipeTemplates;

            grid.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey
                    .GetOrCreateKeyForOverviewGrid<
                        SubRecipeTemplatesSelectionValue>());

            grid.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.UILabel_RemoveTemplates.WithParams(
                        BestmixDomainType.Recipe.Name.ToLower()), NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async o =>
                        await RemoveSubRecipesTemplatesSelections(), null, Key.Delete),
                    () => HasAccessUpdate)
            };

            TemplatesGridContext = grid;
        }

        /// <summary>
        /// Nothing happens without a selection, or unless the confirmation returns exactly true; a
        /// null or false result cancels. The foreach casts each selected item to
        /// SubRecipeTemplatesSelectionValue. All template ids go to the API in one call, and the
        /// selection is cleared afterwards.
        /// </summary>
        private async Task RemoveSubRecipesTemplatesSelections()
        {
            var selectedItems = TemplatesGridContext?.SelectedItems;
            if (selectedItems is null || selectedItems.Count == 0)
            {
                return;
            }

            var result = DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_RemoveSelectedSubRecipeTemplates,
                BestmixToken.MsgBox_RemoveSelectedSubRecipeTemplatesTitle);

            if (result is not true)
            {
                return;
            }

            List<int> ids = new List<int>();

            foreach (SubRecipeTemplatesSelectionValue selectedItem in selectedItems)
            {
                ids.Add(selectedItem.TemplateId);
            }

            await ExecuteFunction(
                ApiFunction.FormulaTemplateRemoveSubRecipeTemplates, Entity,
                new FunctionArgument().WithIntList(ids));

            TemplatesGridContext.SelectedItems.Clear();
        }
        #endregion

        #region CustomFields
        /// <summary>
        /// Both casts require the edited cell to belong to a SubRecipeTemplatesSelectionValue row
        /// and to hold a bool. The row's template id and the new value are sent to the API.
        /// </summary>
        private async Task IsDefaultChanged(RowCellValue arg)
        {
            var currentRow = (SubRecipeTemplatesSelectionValue)arg.CurrentRow;
            var value = (bool)arg.CellValue;

            await ExecuteFunction(ApiFunction.FormulaTemplateSetDefaultSubRecipeTemplate,
                Entity,
                new FunctionArgument().WithInt(currentRow.TemplateId).WithBool(value));
        }

        #endregion
    }
}

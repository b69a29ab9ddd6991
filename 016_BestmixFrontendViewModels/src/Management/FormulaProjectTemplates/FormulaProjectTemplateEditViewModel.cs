/*
 * Drives the edit screen for a formula project template. On initialisation it picks the starting
 * tab and loads stored user settings for the settings layout and the four settings grids. After
 * the entity opens it builds several pieces from those settings and from the template's own
 * settings: the equations lookup form, the field-configuration, tab, composition and analysis
 * grids, the extra-information part, and the nutrient, parameter and report selection view models.
 * The select and deselect row and column buttons act on the grid on the visible tab, or hand off
 * to the parameter selection view model. The same tab indexes drive the tab validation queries at
 * the end.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates;

/// <summary>
/// Derived classes fix the entity type T and supply the visibility flags, the domain type and the
/// user-setting keys declared below. T must be a FormulaProjectTemplate with a parameterless
/// constructor.
/// </summary>
public abstract class FormulaProjectTemplateEditViewModel<T> : EditViewModelBase<T>, IHasTabIndexValidation, IHasSubTabIndexValidation
    where T : FormulaProjectTemplate, new()
{
    /// <summary>
    /// Derived classes decide which tabs and sections the view shows; IsParametersVisible also
    /// decides the starting tab in OnInitialized.
    /// </summary>
    public abstract bool IsScreenSettingsVisible { get; }
    public abstract bool IsNutrientSelectionsVisible { get; }
    public abstract bool IsParametersVisible { get; }
    public abstract bool IsReportsVisible { get; }
    public abstract bool IsExtraInformationOnTopVisible { get; }
    /// <summary>
    /// Passed to the field-configuration grid builder in OnAfterEntityOpened, with the entity's
    /// subtype.
    /// </summary>
    protected abstract NorrorelDomainType FormulaProjectType { get; }

    /// <summary>
    /// Keys under which OnInitialized loads or creates the stored layout of each settings grid;
    /// each derived class supplies its own.
    /// </summary>
    protected abstract NorrorelUserSettingKey FieldConfigurationsGridUserSettingKey { get; }
    protected abstract NorrorelUserSettingKey TabsGridUserSettingKey { get; }
    protected abstract NorrorelUserSettingKey CompositionColumnsGridUserSettingKey { get; }
    protected abstract NorrorelUserSettingKey AnalysisColumnsGridUserSettingKey { get; }


	private IControlUserSetting? _settingsLayoutControlUserSettings;
	/// <summary>
	/// Holds the stored layout setting for the settings area. The setter raises a change only when
	/// Equals reports a different value. Every bindable property in this class uses this same
	/// pattern.
	/// </summary>
	public IControlUserSetting? SettingsLayoutControlUserSettings
	{
		get => _settingsLayoutControlUserSettings;
		set
		{
			if (Equals(_settingsLayoutControlUserSettings, value)) return;
			_settingsLayoutControlUserSettings = value;
			OnPropertyChanged(nameof(SettingsLayoutControlUserSettings));
		}
	}

	private IControlUserSetting? _fieldConfigurationsGridUserSettings;
    /// <summary>
    /// Grid layout setting that OnAfterEntityOpened passes to the field-configuration grid builder.
    /// </summary>
    public IControlUserSetting? FieldConfigurationsGridUserSettings
    {
        get => _fieldConfigurationsGridUserSettings;
        set
        {
            if (Equals(_fieldConfigurationsGridUserSettings, value)) return;
            _fieldConfigurationsGridUserSettings = value;
            OnPropertyChanged(nameof(FieldConfigurationsGridUserSettings));
        }
    }
    
    private IControlUserSetting? _tabsGridUserSettings;
    public IControlUserSetting? TabsGridUserSettings
    {
        get => _tabsGridUserSettings;
        set
        {
            if (Equals(_tabsGridUserSettings, value)) return;
            _tabsGridUserSettings = value;
            OnPropertyChanged(nameof(TabsGridUserSettings));
        }
    }
    
    private IControlUserSetting? _compositionColumnsGridUserSettings;
    public IControlUserSetting? CompositionColumnsGridUserSettings
    {
        get => _compositionColumnsGridUserSettings;
        set
        {
            if (Equals(_compositionColumnsGridUserSettings, value)) return;
            _compositionColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(CompositionColumnsGridUserSettings));
        }
    }
    
    private IControlUserSetting? _analysisColumnsGridUserSettings;
    public IControlUserSetting? AnalysisColumnsGridUserSettings
    {
        get => _analysisColumnsGridUserSettings;
        set
        {
            if (Equals(_analysisColumnsGridUserSettings, value)) return;
            _analysisColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(AnalysisColumnsGridUserSettings));
        }
    }

    /// <summary>
    /// Called last in OnAfterEntityOpened, after the nutrient and parameter selections exist;
    /// derived classes build their report selections here.
    /// </summary>
    public abstract void CreateReportDefinitionSelections();

    private int _selectedTabIndex;
    /// <summary>
    /// Index of the main tab shown: 0 general, 1 settings, 2 nutrient selection, 3 parameters.
    /// SetSelectRows, SetSelectColumns and their Can checks branch on it.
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

    private int _extraInformationSelectedIndex;

    public int ExtraInformationSelectedIndex
    {
        get => _extraInformationSelectedIndex;
        set
        {
            if (_extraInformationSelectedIndex == value) return;
            _extraInformationSelectedIndex = value;
            OnPropertyChanged(nameof(ExtraInformationSelectedIndex));
        }
    }

    private int _selectedSubTabIndex;
    /// <summary>
    /// Sub-tab index inside a main tab; the SubTabErrors array and GetFieldsOnSubTab use the same
    /// numbering.
    /// </summary>
    public int SelectedSubTabIndex
    {
        get => _selectedSubTabIndex;
        set
        {
            if (_selectedSubTabIndex == value) return;
            _selectedSubTabIndex = value;
            OnPropertyChanged(nameof(SelectedSubTabIndex));
        }
    }

    private int _settingsSelectedTabIndex;
    /// <summary>
    /// Sub-tab within the settings tab. The select commands compare it to the four
    /// TabIndex...Settings values below to pick which grid they act on.
    /// </summary>
    public int SelectedSettingsTabIndex
    {
        get => _settingsSelectedTabIndex;
        set
        {
            if (_settingsSelectedTabIndex == value) return;
            _settingsSelectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedSettingsTabIndex));
        }
    }

    /// <summary>
    /// Sub-tab positions inside the settings tab: 0 field configuration, 1 composition columns, 2
    /// analysis columns, 3 tabs.
    /// </summary>
    protected int TabIndexFieldConfigurationSettings => 0;
    protected int TabIndexCompositionSettings => 1;
    protected int TabIndexAnalysisSettings => 2;
    protected int TabIndexTabSettings => 3;

    /// <summary>
    /// Virtual so a derived class can switch the equations form off regardless of the feature;
    /// OnAfterEntityOpened reads it.
    /// </summary>
    public virtual bool HasUseEquationsFeature => Permissions.HasFeature(BestmixFeature.UseEquations);
    public virtual bool HasUseProductsFeature => Permissions.HasFeature(BestmixFeature.UseProducts);

    /// <summary>
    /// Main tab positions. Nutrient selection is private because only GetFieldsOnTab uses it.
    /// </summary>
    protected const int TabIndexGeneral = 0;
    protected const int TabIndexSettings = 1;
    protected const int TabIndexParameters = 3;
    private const int TabIndexNutrientSelection = 2;

    /// <summary>
    /// Hook for derived classes to pass runtime overrides to the field-configuration grid; null by
    /// default.
    /// </summary>
    protected virtual IRuntimeFormFieldSettingOverrideProvider? GetRuntimeOverrides() => null;

    /// <summary>
    /// The base initialisation runs first so that IsNewlyCreatedEntity and the user settings
    /// service are ready before they are read here.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // A new template, or one whose type hides parameters, opens on General (0); an existing
        // template with parameters visible opens on Parameters (3).
        SelectedTabIndex = IsNewlyCreatedEntity || !IsParametersVisible ? TabIndexGeneral : TabIndexParameters;

		// Loads or creates each stored grid layout now. OnAfterEntityOpened later passes these
		// objects to the grid builders.
		SettingsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaProjectTemplate_Edit_SettingsLayoutControl);
        FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FieldConfigurationsGridUserSettingKey);
        TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(TabsGridUserSettingKey);
        CompositionColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CompositionColumnsGridUserSettingKey);
        AnalysisColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(AnalysisColumnsGridUserSettingKey);
    }

    /// <summary>
    /// Builds the per-entity view pieces in a fixed order. The grids read the user settings stored
    /// by OnInitialized, and the extra-information part is registered before the selection view
    /// models are created.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // The equations form is built only when the feature is present and the subtype is not a
        // multiblend project; otherwise EquationsFormContext stays null and sub-tab 2 of General
        // reports fields from a null context.
        if (HasUseEquationsFeature && Entity.DomainSubTypeName != BestmixFormulaProjectType.MultiblendProject.Name)
            await CreateEquationsFormContext();

        // The filter stays null for templates that are not recipe project templates. For recipe
        // templates it collects an Equal condition on Key.Name for each field key below that
        // applies, and is then passed to the field-configuration grid builder.
        NorrorelFilter<FormPropertySettingRow>? customFilter = null;
        if (Entity is RecipeProjectTemplate recipeProjectTemplate)
        {
            customFilter = new NorrorelFilter<FormPropertySettingRow>();
            // The Site key is added for every project type except single site.
            if (recipeProjectTemplate.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.Site);
            // With Gold missing, or for batch and single-site projects, both stock keys and the
            // priority-rule key are added. For a batch template without Gold, the keys added are
            // Site, both stock keys, the contract key, priority rule and single blend, six in all.
            if (!Permissions.HasFeature(BestmixFeature.MultiblendGold) || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.CalculateWithStock);
            if (!Permissions.HasFeature(BestmixFeature.MultiblendGold) || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.CalculateWithContractStock);
            // The contract key depends on the Silver feature and is added for batch and
            // multi-dimension projects. For a single-site template with Gold and Silver, only the
            // two stock keys and priority rule are added, three in all.
            if (!Permissions.HasFeature(BestmixFeature.MultiblendSilver) || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.CalculateWithContract);
            if (!Permissions.HasFeature(BestmixFeature.MultiblendGold) || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name || recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.UsePriorityRule);
            if (recipeProjectTemplate.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name)
                customFilter.AddFilterField(filter => filter.Key.Name, NorrorelFilterOperator.Equal, filterValue: FormulaProjectFormFieldKey.ExecuteSingleBlend);
        }

        // The field-configuration grid is built from the template's intermediate screen settings,
        // so ticking boxes in the grid edits those settings on the entity.
        FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<FormulaProjectFormFieldKey>(
            Entity.TemplateSettings.IntermediateScreenSettings,
            FieldConfigurationsGridUserSettings,
            Permissions,
            FormulaProjectType,
            (NorrorelDomainSubType)Entity.DomainSubType,
            true,
            customFilter, GetRuntimeOverrides());
        // Each grid gets its own menu collection from a fresh GetSelectFunctions call, so the
        // grids share no menu items.
        FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();
        
        FormulaProjectTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<FormulaProjectTabKey>(
            Entity.TemplateSettings.TabSettings,
            TabsGridUserSettings,
            Permissions);
        FormulaProjectTabsGridContext.ContextMenuItems = GetSelectFunctions();
        
        CompositionColumnsGridContext = TemplateSettingsHelper.CreateCompositionColumnsGridContext<FormulaProjectCompositionGridFieldKey>(
            Entity.TemplateSettings.FormulaCompositionGridSettings,
            CompositionColumnsGridUserSettings,
            Permissions);
        CompositionColumnsGridContext.ContextMenuItems = GetSelectFunctions();
        
        AnalysisColumnsGridContext = TemplateSettingsHelper.CreateAnalysisColumnsGridContext<FormulaProjectAnalysisGridFieldKey>(
            Entity.TemplateSettings.FormulaAnalysisGridSettings,
            AnalysisColumnsGridUserSettings);
        AnalysisColumnsGridContext.ContextMenuItems = GetSelectFunctions();
        
        // The extra-information part is created with its four grid and wizard setting keys. It is
        // registered as a part of this edit view model before being exposed through
        // HasExtraInformationValuesViewModel.
        var hasExtraInformationValuesViewModel = new HasExtraInformationValuesViewModel<T>(new ExtraInformationSequenceRowFactory(null, null, null, null))
        {
            ExtraGeneralParameterInformationGridSettingKey = UserSettingKey.FormulaProjectTemplate_Edit_ExtraGeneralParameterInformationGrid,
            ExtraParameterInformationGridSettingKey = UserSettingKey.FormulaProjectTemplate_Edit_ExtraParameterInformationGrid,
            ExtraInformationSequenceGridSettingKey  = UserSettingKey.FormulaProjectTemplate_Edit_ExtraInformationSequenceGrid,
            AddParameterWizardSettingKey            = UserSettingKey.FormulaTemplate_ExtraParameterInfo_Wizard_Window,
        };
        AddEditViewModelParts([ hasExtraInformationValuesViewModel ]);
        HasExtraInformationValuesViewModel = hasExtraInformationValuesViewModel;

        CreateNutrientSelectionTableGridContext();
        CreateParameterSelectionGridContext();
        CreateReportDefinitionSelections();
    }

    /// <summary>
    /// Builds a form with one lookup that binds the template's Equation. The choices are limited to
    /// equations whose ForDomainType name equals the entity's ForDomainType name.
    /// </summary>
    public async Task CreateEquationsFormContext()
    {
        var formContext = new NorrorelFormContext<T>(this);
        var listEquations = await ApiClient.GetListObjects<ListEquation>();
        var availableEquationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, ((NorrorelDomainType)Entity.ForDomainType).Name);
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Equation, x => x.Equation,
            listEquations, availableEquationFilter);
        // The form reads the entity through a delegate, so it always binds to the current Entity
        // rather than the one present when the form was built.
        formContext.DynamicEntity = () => Entity;
        EquationsFormContext = formContext;
    }

    /// <summary>
    /// Adds the same four select buttons to button group 50 of the screen's button bar, alongside
    /// the grid context menus.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
        buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
    }
    
    /// <summary>
    /// Builds four buttons: select row, deselect row, select column and deselect column. The row
    /// buttons are enabled by CanSetSelectRows and the column buttons by CanSetSelectColumn; all
    /// four are visible only while HasAccessUpdate is true. The numbers 240 to 270 are passed to
    /// each button as its last argument.
    /// </summary>
    private NorrorelMenuItemCollection GetSelectFunctions()
    {
        NorrorelMenuItemCollection menuItems = new();
        menuItems.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows), () => HasAccessUpdate, 240));
        menuItems.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows), () => HasAccessUpdate, 250));
        menuItems.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn), () => HasAccessUpdate, 260));
        menuItems.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn), () => HasAccessUpdate, 270));
        return menuItems;
    }

    /// <summary>
    /// Sets or clears flags on the selected rows of the grid on the visible sub-tab. On the
    /// parameters tab the call is handed to the parameter selection view model; on other tabs
    /// nothing happens.
    /// </summary>
    public void SetSelectRows(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                    return;
                
                // Each flag is changed only when its own lock is off. A row with a read-only
                // mandatory flag still gets its visibility changed, unless the new or edit
                // settings are disabled.
                FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
                {
                    if (!s.IsMandatoryReadonly)
                        s.Setting.IsUserMandatory = select;
                    if (!s.IsSettingDisabledForNew)
                        s.Setting.IsVisibleNew = select;
                    if (!s.IsSettingDisabledForEdit)
                        s.Setting.IsVisibleEdit = select;
                }
                );
            }
            else if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
            {
                if (CompositionColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    return;
                
                CompositionColumnsGridContext.SelectedItems.ForEach(s =>
                    s.Setting.IsVisible = select
                );
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    return;
                
                AnalysisColumnsGridContext.SelectedItems.ForEach(s =>
                    s.Setting.IsVisible = select
                );
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (FormulaProjectTabsGridContext.SelectedItems.IsNullOrEmpty())
                    return;
                
                // Read-only tab rows are skipped, so their visibility never changes through this
                // command.
                FormulaProjectTabsGridContext.SelectedItems.Where(s => !s.IsReadOnly).ForEach(s =>
                    s.Setting.IsVisible = select
                );
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            ParameterSelectionValueViewModel!.SetSelectRows(select);
        }
    }
    
    /// <summary>
    /// Enables the row buttons only when the grid on the visible settings sub-tab exists and has
    /// selected items, or when the parameter selection allows it. On General and nutrient selection
    /// it returns false.
    /// </summary>
    public bool CanSetSelectRows()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return FieldConfigurationScreenSettingsGridContext != null && !FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty();
            if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                return CompositionColumnsGridContext != null && !CompositionColumnsGridContext.SelectedItems.IsNullOrEmpty();
            if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                return AnalysisColumnsGridContext != null && !AnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty();
            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return FormulaProjectTabsGridContext != null && !FormulaProjectTabsGridContext.SelectedItems.IsNullOrEmpty();
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            return ParameterSelectionValueViewModel?.CanSetSelectRows() ?? false;
        }

        return false;
    }

    /// <summary>
    /// Applies the value to every visible row in the selected column, not only to selected rows.
    /// The column is identified by its header token name, and the Can check allows only checkbox
    /// columns.
    /// </summary>
    public void SetSelectColumns(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null)
                    return;
                
                // VisibleItems is invoked, so rows hidden by grid filtering are left unchanged.
                IEnumerable<FormPropertySettingRow>? visibleItems = FieldConfigurationScreenSettingsGridContext?.VisibleItems.Invoke()?.OfType<FormPropertySettingRow>();
                if (visibleItems.IsNullOrEmpty())
                    return;

                switch (FieldConfigurationScreenSettingsGridContext!.SelectedColumn!.HeaderTokenName)
                {
                    // For a field-configuration grid column, only these three header tokens have
                    // an effect; any other checkbox column does nothing.
                    case "Field_AvailableCreateNewForm":
                        visibleItems.ForEach(s =>
                        {
                            if (!s.IsSettingReadOnlyForNew)
                                s.Setting.IsVisibleNew = select;
                        });
                        break;
                    
                    case "Field_AvailableEditForm":
                        visibleItems.ForEach(s =>
                        {
                            if (!s.IsSettingReadOnlyForEdit)
                                s.Setting.IsVisibleEdit = select;
                        });
                        break;
                    
                    // Selecting Mandatory also sets visibility on the new and edit forms, unless
                    // the key's availability is Disabled, in which case visibility is set false.
                    // Deselecting Mandatory leaves visibility as it was. For a key disabled for
                    // new but not for edit, select gives IsVisibleNew false and IsVisibleEdit
                    // true.
                    case "Field_Mandatory":
                        visibleItems.ForEach(s =>
                        {
                            if (!s.IsMandatoryReadonly)
                            {
                                s.Setting.IsUserMandatory = select;
                                if (select)
                                {
                                    s.Setting.IsVisibleNew = s.KeySetting.AvailabilityForNew != AvailabilitySetting.Disabled;
                                    s.Setting.IsVisibleEdit = s.KeySetting.AvailabilityForEdit != AvailabilitySetting.Disabled;
                                }
                            }
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
            {
                if (CompositionColumnsGridContext.SelectedColumn == null)
                    return;

                IEnumerable<GridColumnSettingRow>? visibleItems = CompositionColumnsGridContext?.VisibleItems.Invoke()?.OfType<GridColumnSettingRow>();
                if (visibleItems.IsNullOrEmpty())
                    return;

                // The composition and analysis grids react only to their Field_Available column,
                // which drives the IsVisible flag.
                if (CompositionColumnsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    visibleItems.ForEach(s =>
                        s.Setting.IsVisible = select
                    );
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisColumnsGridContext.SelectedColumn == null)
                    return;

                IEnumerable<GridColumnSettingRow>? visibleItems = AnalysisColumnsGridContext?.VisibleItems.Invoke()?.OfType<GridColumnSettingRow>();
                if (visibleItems.IsNullOrEmpty())
                    return;

                if (AnalysisColumnsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    visibleItems.ForEach(s =>
                        s.Setting.IsVisible = select
                    );
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (FormulaProjectTabsGridContext.SelectedColumn == null)
                    return;

                IEnumerable<TabSettingRow>? visibleItems = FormulaProjectTabsGridContext?.VisibleItems.Invoke()?.OfType<TabSettingRow>();
                if (visibleItems.IsNullOrEmpty())
                    return;

                if (FormulaProjectTabsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    // As with row selection, read-only tab rows are skipped.
                    visibleItems.Where(s => !s.IsReadOnly).ForEach(s => s.Setting.IsVisible = select);
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            ParameterSelectionValueViewModel!.SetSelectColumns(select);
        }
    }
    
    /// <summary>
    /// Allowed only when the grid on the visible settings sub-tab has a selected column of checkbox
    /// type, or when the parameter selection allows it. Otherwise the result is false.
    /// </summary>
    public bool CanSetSelectColumn()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return FieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
            if (SelectedSettingsTabIndex == TabIndexCompositionSettings)
                return CompositionColumnsGridContext?.SelectedColumn != null && CompositionColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
            if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                return AnalysisColumnsGridContext?.SelectedColumn != null && AnalysisColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return FormulaProjectTabsGridContext?.SelectedColumn != null && FormulaProjectTabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            return ParameterSelectionValueViewModel?.CanSetSelectColumn() ?? false;
        }
        
        return false;
    }

    /// <summary>
    /// Adds a read-only field to the header form that shows the translated name of the entity's
    /// domain subtype.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<T> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => ((NorrorelDomainSubType)x.DomainSubType).TranslateToken.TokenTranslatedValue, DisplayWidth.W300).WithIsReadOnly(true);
    }

    /// <summary>
    /// Returns a new form with the animal type and ingredient pricelist lookups; it does not assign
    /// the result to GeneralSettingsFormContext. The list objects are fetched from the API on each
    /// call.
    /// </summary>
    public virtual async Task<NorrorelFormContext<T>> CreateGeneralSettingsFormContext()
    {
        var formContext = new NorrorelFormContext<T>(this);
        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.AnimalType, animalTypes);
        var ingredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Pricelist, x => x.IngredientPricelist, ingredientPricelists).WithDisplayWidth(DisplayWidth.H100);
        return formContext;
    }

    /// <summary>
    /// Marked as used without a direct call here. It sends the SetBatchWeight API function for the
    /// entity with the given value, which may be null.
    /// </summary>
    [UsedImplicitly]
    protected async Task SetBatchWeight(double? arg)
    {
        await ExecuteFunction(ApiFunction.SetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
    }
    
    private NutrientSelectionTableSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? _nutrientSelectionTableSelectionValueViewModel;
    /// <summary>
    /// Created in OnAfterEntityOpened with this view model as its owner and two grid user-setting
    /// keys.
    /// </summary>
    public NutrientSelectionTableSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? NutrientSelectionTableSelectionValueViewModel
    {
        get => _nutrientSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(_nutrientSelectionTableSelectionValueViewModel, value)) return;
            _nutrientSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged(nameof(NutrientSelectionTableSelectionValueViewModel));
        }
    }

    private void CreateNutrientSelectionTableGridContext()
    {
        NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>.Build(this, UserSettingKey.FormulaProjectTemplate_Edit_NutrientSelectionTableSelectionGrid, UserSettingKey.FormulaProjectTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
    }
    
    private ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? _parameterSelectionValueViewModel;
    public ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? ParameterSelectionValueViewModel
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
    /// Multiblend project templates build the parameter selection with the ProjectMBTemplate origin
    /// and all others with ProjectTemplate. Both use the same grid setting key.
    /// </summary>
    private void CreateParameterSelectionGridContext()
    {
        if (Entity?.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
            ParameterSelectionValueViewModel = ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>.Build(this, UserSettingKey.FormulaProjectTemplate_Edit_ParameterSelectionGrid, ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>.ViewModelOrigin.ProjectMBTemplate);
        else
            ParameterSelectionValueViewModel = ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>.Build(this, UserSettingKey.FormulaProjectTemplate_Edit_ParameterSelectionGrid, ParameterSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>.ViewModelOrigin.ProjectTemplate);
    }
    
    private ReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? _projectItemReportDefinitionSelection;
    public ReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? ProjectItemReportDefinitionSelection
    {
        get => _projectItemReportDefinitionSelection;
        set
        {
            if (Equals(_projectItemReportDefinitionSelection, value)) return;
            _projectItemReportDefinitionSelection = value;
            OnPropertyChanged(nameof(ProjectItemReportDefinitionSelection));
        }
    }
    
    private RecipeItemReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? _recipeItemReportDefinitionSelection;
    public RecipeItemReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<T>>? RecipeItemReportDefinitionSelection
    {
        get => _recipeItemReportDefinitionSelection;
        set
        {
            if (Equals(_recipeItemReportDefinitionSelection, value)) return;
            _recipeItemReportDefinitionSelection = value;
            OnPropertyChanged(nameof(RecipeItemReportDefinitionSelection));
        }
    }

    /// <summary>
    /// Error flags for up to ten main tabs, and for the sub-tabs of one main tab only: a single row
    /// of ten.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
    public bool[][] SubTabErrors { get; } = new bool[1][]{new bool[10]};
    
    /// <summary>
    /// Names of the bound fields that validation checks on a main tab. General returns the header
    /// form's fields, nutrient selection returns the fixed name MandatoryNST, and every other tab
    /// returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
            TabIndexNutrientSelection => ["MandatoryNST"],
            _ =>
            [
            ]
        };
    }

    /// <summary>
    /// Only General has sub-tabs to validate: 0 uses the header form, 1 the general settings form
    /// and 2 the equations form. Any other tab or sub-tab gives an empty list.
    /// </summary>
    public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => subTabIndex switch
            {
                0 => TabValidator.GetBoundFields(HeaderFormContext),
                1 => TabValidator.GetBoundFields(GeneralSettingsFormContext),
                2 => TabValidator.GetBoundFields(EquationsFormContext),
                _ => [],
            },
            _ => [ ],
        };
    }
    
    private NorrorelFormContext<T>? _generalSettingsFormContext;

    public NorrorelFormContext<T>? GeneralSettingsFormContext
    {
        get => _generalSettingsFormContext;
        set
        {
            if (Equals(_generalSettingsFormContext, value)) return;
            _generalSettingsFormContext = value;
            OnPropertyChanged(nameof(GeneralSettingsFormContext));
        }
    }
    
    private NorrorelFormContext<T>? _equationsFormContext;

    public NorrorelFormContext<T>? EquationsFormContext
    {
        get => _equationsFormContext;
        set
        {
            if (Equals(_equationsFormContext, value)) return;
            _equationsFormContext = value;
            OnPropertyChanged(nameof(EquationsFormContext));
        }
    }
    
    private NorrorelGridContext<FormPropertySettingRow>? _fieldConfigurationScreenSettingsGridContext;

    /// <summary>
    /// Edited by the row and column select commands on settings sub-tab 0, and by the user directly
    /// in the grid.
    /// </summary>
    public NorrorelGridContext<FormPropertySettingRow>? FieldConfigurationScreenSettingsGridContext
    {
        get => _fieldConfigurationScreenSettingsGridContext;
        set
        {
            if (Equals(_fieldConfigurationScreenSettingsGridContext, value)) return;
            _fieldConfigurationScreenSettingsGridContext = value;
            OnPropertyChanged(nameof(FieldConfigurationScreenSettingsGridContext));
        }
    }
    
    private NorrorelGridContext<GridColumnSettingRow>? _analysisColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow>? AnalysisColumnsGridContext
    {
        get => _analysisColumnsGridContext;
        set
        {
            if (Equals(_analysisColumnsGridContext, value)) return;
            _analysisColumnsGridContext = value;
            OnPropertyChanged(nameof(AnalysisColumnsGridContext));
        }
    }

    private NorrorelGridContext<GridColumnSettingRow>? _compositionColumnsGridContext;
    public NorrorelGridContext<GridColumnSettingRow>? CompositionColumnsGridContext
    {
        get => _compositionColumnsGridContext;
        set
        {
            if (Equals(_compositionColumnsGridContext, value)) return;
            _compositionColumnsGridContext = value;
            OnPropertyChanged(nameof(CompositionColumnsGridContext));
        }
    }
    
    private NorrorelGridContext<TabSettingRow>? _formulaProjectTabsGridContext;
    /// <summary>
    /// Rows marked IsReadOnly here are left unchanged by both select commands.
    /// </summary>
    public NorrorelGridContext<TabSettingRow>? FormulaProjectTabsGridContext
    {
        get => _formulaProjectTabsGridContext;
        set
        {
            if (Equals(_formulaProjectTabsGridContext, value)) return;
            _formulaProjectTabsGridContext = value;
            OnPropertyChanged(nameof(FormulaProjectTabsGridContext));
        }
    }

    private IHasExtraInformationValuesViewModel? _extraInformationStandardFormValuesViewModel;
    
    /// <summary>
    /// Only this class and derived classes can set it; OnAfterEntityOpened assigns it once the part
    /// is registered.
    /// </summary>
    public IHasExtraInformationValuesViewModel? HasExtraInformationValuesViewModel
    {
        get => _extraInformationStandardFormValuesViewModel;
        protected set
        {
            if (Equals(_extraInformationStandardFormValuesViewModel, value)) return;
            _extraInformationStandardFormValuesViewModel = value;
            OnPropertyChanged(nameof(HasExtraInformationValuesViewModel));
        }
    }
}

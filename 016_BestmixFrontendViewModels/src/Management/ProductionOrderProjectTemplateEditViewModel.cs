/*
 * Runs the edit screen for a production order project template. OnInitialized loads per-user
 * layout settings. OnAfterEntityOpened then builds the general and equations forms, the five
 * screen-settings grids, the nutrient selection, report selection and extra-information parts, and
 * attaches a validator last. Bindable tab indices decide which grid the select and deselect
 * buttons act on, and the same four buttons go into the button bar and each settings grid's
 * context menu. Edits go straight into the Setting objects of grid rows or into Entity.
 * GetFieldsOnTab and GetFieldsOnSubTab map tab indices to bound field names for tab-level
 * validation.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Attributes;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Management;

public partial class ProductionOrderProjectTemplateEditViewModel :EditViewModelBase<ProductionOrderProjectTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation
{
    /// <summary>
    /// Top-level tab index, read by the select functions and compared with the TabIndexGeneral
    /// through TabIndexExtraInfoOnTop constants.
    /// </summary>
    private int _selectedTabIndex;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            // Returning early on an unchanged value keeps a binding that writes back the same
            // index from raising PropertyChanged again.
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Sub-tab index inside the current top-level tab. Under General, GetFieldsOnSubTab treats 0 as
    /// the header form, 1 as the general settings form and 2 as the equations form.
    /// </summary>
    private int _selectedSubTabIndex;
    

    public int SelectedSubTabIndex
    {
        get => _selectedSubTabIndex;
        set
        {
            if (_selectedSubTabIndex == value) return;
            _selectedSubTabIndex = value;
            OnPropertyChanged();
        }
    }

 
    /// <summary>
    /// Index of the General tab, which a newly created entity opens on.
    /// </summary>
    protected const int TabIndexGeneral = 0;
    
    
    /// <summary>
    /// Index of the inner tab under Settings. It matters only while SelectedTabIndex equals
    /// TabIndexSettings; it is then compared with the five TabIndex...Settings values to pick the
    /// grid that the select functions change.
    /// </summary>
    private int _selectedSettingsTabIndex;
    public int SelectedSettingsTabIndex
    {
        get => _selectedSettingsTabIndex;
        set
        {
            if (_selectedSettingsTabIndex == value) return;
            _selectedSettingsTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Index of the top-level Settings tab, which an existing entity opens on and which the select
    /// functions require.
    /// </summary>
    protected const int TabIndexSettings = 1;
    /// <summary>
    /// Inner Settings tab indices 0 to 4, in the order field configuration, material composition,
    /// lot composition, analysis, tabs. They are properties, not constants, and the select methods
    /// compare them in if/else chains rather than switch labels.
    /// </summary>
    protected int TabIndexFieldConfigurationSettings => 0;
    protected int TabIndexMaterialCompositionSettings => 1;
    protected int TabIndexLotCompositionSettings => 2;
    protected int TabIndexAnalysisSettings => 3;
    protected int TabIndexTabSettings => 4;

    /// <summary>
    /// Index of the nutrient selections tab, which GetFieldsOnTab maps to the single field name
    /// "MandatoryNST".
    /// </summary>
    protected const int TabIndexNutrientSelections = 2;
    
    /// <summary>
    /// Inner tab index on the nutrient selections tab; OnInitialized resets it to 0.
    /// </summary>
    private int _selectedNutrientSelectionsTabIndex;

    public int SelectedNutrientSelectionsTabIndex
    {
        get => _selectedNutrientSelectionsTabIndex;
        set
        {
            if (_selectedNutrientSelectionsTabIndex == value) return;
            _selectedNutrientSelectionsTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Report selection and extra-information tabs; GetFieldsOnTab returns an empty list for both,
    /// so no field errors are tied to them.
    /// </summary>
    protected const int TabIndexReportSelection = 3;
    protected const int TabIndexExtraInfoOnTop = 4;
    
    /// <summary>
    /// Tab visibility flags come from function permissions and are evaluated on every read, with
    /// nothing cached.
    /// </summary>
    public bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectTemplateEdit_Tab_ScreenSettings, false);
    public bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectTemplateEdit_Tab_NutrientSelections, false);
    public bool IsReportsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectTemplateEdit_Tab_Reports, false);
    public bool IsExtraInformationOnTopVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectTemplateEdit_Tab_ExtraInformationOnTop, false);
    /// <summary>
    /// Equations show only when both the Procision and UseEquations features are present; if either
    /// is missing the result is false.
    /// </summary>
    public bool IsEquationsVisible => Permissions.HasFeature(BestmixFeature.Procision, false) && Permissions.HasFeature(BestmixFeature.UseEquations, false);

    /// <summary>
    /// Compared by name. With no entity, Entity?.OptimizationTypeName is null, which does not equal
    /// a non-null Target name, so the result is false. Being computed, it is raised by hand in the
    /// optimization type callback.
    /// </summary>
    public bool ShowAllowedDeviation => Entity?.OptimizationTypeName == BestmixFormulaOptimizationType.Target.Name;

    #region GeneralSettingsForm Form Context

    /// <summary>
    /// Form for the template's general settings, assigned by CreateGeneralTab once the entity is
    /// opened.
    /// </summary>
    private NorrorelFormContext<ProductionOrderProjectTemplate> _generalSettingsFormContext;

    public NorrorelFormContext<ProductionOrderProjectTemplate> GeneralSettingsFormContext
    {
        get => _generalSettingsFormContext;
        set
        {
            if (Equals(_generalSettingsFormContext, value)) return;
            _generalSettingsFormContext = value;
            OnPropertyChanged();
        }
    }
    #endregion
    
    #region Equations Form Context

    /// <summary>
    /// Form for the equation lookup and its execution trigger, assigned by CreateGeneralTab after
    /// the general settings form.
    /// </summary>
    private NorrorelFormContext<ProductionOrderProjectTemplate> _equationsFormContext;

    public NorrorelFormContext<ProductionOrderProjectTemplate> EquationsFormContext
    {
        get => _equationsFormContext;
        set
        {
            if (Equals(_equationsFormContext, value)) return;
            _equationsFormContext = value;
            OnPropertyChanged();
        }
    }
    #endregion
    
    #region Field configuration grid context
    /// <summary>
    /// Per-user layout of the field configuration grid, loaded in OnInitialized and handed to
    /// TemplateSettingsHelper in CreateScreenSettingsTab. The private setter means only this class
    /// replaces it.
    /// </summary>
    private ControlUserSetting _fieldConfigurationsGridUserSettings;

    public ControlUserSetting FieldConfigurationsGridUserSettings
    {
        get => _fieldConfigurationsGridUserSettings;

        private set
        {
            if (Equals(_fieldConfigurationsGridUserSettings, value)) return;
            _fieldConfigurationsGridUserSettings = value;
            OnPropertyChanged();
        }
    }
    #endregion
    
    #region Tabs Grid
    /// <summary>
    /// Per-user layout of the tabs grid, loaded in OnInitialized and passed to
    /// CreateTabsGridContext.
    /// </summary>
    private ControlUserSetting _tabsGridUserSettings;

    public ControlUserSetting TabsGridUserSettings
    {
        get => _tabsGridUserSettings;

        private set
        {
            if (Equals(_tabsGridUserSettings, value)) return;
            _tabsGridUserSettings = value;
            OnPropertyChanged();
        }
    }
    #endregion
 
    #region Composition Material Grid

    /// <summary>
    /// Per-user layout of the material composition columns grid, loaded in OnInitialized.
    /// </summary>
    private ControlUserSetting _compositionMaterialColumnsGridUserSettings;

    public ControlUserSetting CompositionMaterialColumnsGridUserSettings
    {
        get => _compositionMaterialColumnsGridUserSettings;

        private set
        {
            if (Equals(_compositionMaterialColumnsGridUserSettings, value)) return;
            _compositionMaterialColumnsGridUserSettings = value;
            OnPropertyChanged();
        }
    }
    #endregion
 
    #region Composition Lot Grid

    /// <summary>
    /// Per-user layout of the lot composition columns grid, loaded in OnInitialized.
    /// </summary>
    private ControlUserSetting _compositionLotColumnsGridUserSettings;

    public ControlUserSetting CompositionLotColumnsGridUserSettings
    {
        get => _compositionLotColumnsGridUserSettings;

        private set
        {
            if (Equals(_compositionLotColumnsGridUserSettings, value)) return;
            _compositionLotColumnsGridUserSettings = value;
            OnPropertyChanged();
        }
    }
    #endregion
 
    #region Analysis Grid

    /// <summary>
    /// Per-user layout of the analysis columns grid, loaded in OnInitialized and passed to
    /// CreateAnalysisColumnsGridContext.
    /// </summary>
    private ControlUserSetting _analysisColumnsGridUserSettings;

    public ControlUserSetting AnalysisColumnsGridUserSettings
    {
        get => _analysisColumnsGridUserSettings;

        private set
        {
            if (Equals(_analysisColumnsGridUserSettings, value)) return;
            _analysisColumnsGridUserSettings = value;
            OnPropertyChanged();
        }
    }

    #endregion
    
    #region Screen settings

    /// <summary>
    /// Grid over the form property screen settings. The select functions write into each row's
    /// Setting (IsUserMandatory, IsVisibleNew, IsVisibleEdit), subject to the row's own lock flags.
    /// </summary>
    private NorrorelGridContext<FormPropertySettingRow> _fieldConfigurationScreenSettingsGridContext;

    public NorrorelGridContext<FormPropertySettingRow> FieldConfigurationScreenSettingsGridContext
    {
        get => _fieldConfigurationScreenSettingsGridContext;
        set
        {
            if (Equals(_fieldConfigurationScreenSettingsGridContext, value)) return;
            _fieldConfigurationScreenSettingsGridContext = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Grid over the material composition column settings; select functions toggle each row's
    /// Setting.IsVisible.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> _compositionMaterialColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> CompositionMaterialColumnsGridContext
    {
        get => _compositionMaterialColumnsGridContext;
        set
        {
            if (Equals(_compositionMaterialColumnsGridContext, value)) return;
            _compositionMaterialColumnsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid over the lot composition column settings; select functions toggle each row's
    /// Setting.IsVisible.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> _compositionLotColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> CompositionLotColumnsGridContext
    {
        get => _compositionLotColumnsGridContext;
        set
        {
            if (Equals(_compositionLotColumnsGridContext, value)) return;
            _compositionLotColumnsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid over the analysis column settings. Select functions set IsVisible, IsVisibleBasis or
    /// IsVisibleConcentrate, depending on the chosen column.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> _analysisColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> AnalysisColumnsGridContext
    {
        get => _analysisColumnsGridContext;
        set
        {
            if (Equals(_analysisColumnsGridContext, value)) return;
            _analysisColumnsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid over the tab settings. Rows with IsReadOnly set are skipped by both select functions.
    /// </summary>
    private NorrorelGridContext<TabSettingRow> _tabsGridContext;

    public NorrorelGridContext<TabSettingRow> TabsGridContext
    {
        get => _tabsGridContext;
        set
        {
            if (Equals(_tabsGridContext, value)) return;
            _tabsGridContext = value;
            OnPropertyChanged();
        }
    }
    #endregion
    
    #region Nutrient / ingredient selection grids
    /// <summary>
    /// Nutrient selection table part, built after the entity is opened from this view-model and two
    /// user setting keys.
    /// </summary>
    private NutrientSelectionTableSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel> _nutrientSelectionTableSelectionValueViewModel;

    public NutrientSelectionTableSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel> NutrientSelectionTableSelectionValueViewModel
    {
        get => _nutrientSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(_nutrientSelectionTableSelectionValueViewModel, value)) return;
            _nutrientSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Nutrient selection part, built from this view-model and the opened Entity.
    /// </summary>
    private NutrientSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel, ProductionOrderProjectTemplate> _nutrientSelectionValueViewModel;

    public NutrientSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel, ProductionOrderProjectTemplate> NutrientSelectionValueViewModel
    {
        get => _nutrientSelectionValueViewModel;
        set
        {
            if (Equals(_nutrientSelectionValueViewModel, value)) return;
            _nutrientSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }
    #endregion
    
    #region Report selection value
    /// <summary>
    /// Per-user layout of the reports control, loaded in OnInitialized from the same key that
    /// CreateReportDefinitionSelectionFormContext passes to the report selection part.
    /// </summary>
    private ControlUserSetting _reportsLayoutControlUserSettings;

    public ControlUserSetting ReportsLayoutControlUserSettings
    {
        get => _reportsLayoutControlUserSettings;

        private set
        {
            if (Equals(_reportsLayoutControlUserSettings, value)) return;
            _reportsLayoutControlUserSettings = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Report definition selection part, built after the entity is opened.
    /// </summary>
    private ReportDefinitionSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel> _reportDefinitionSelectionValueViewModel;

    public ReportDefinitionSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel> ReportDefinitionSelectionValueViewModel
    {
        get => _reportDefinitionSelectionValueViewModel;
        set
        {
            if (Equals(_reportDefinitionSelectionValueViewModel, value)) return;
            _reportDefinitionSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region ExtraInfo
    /// <summary>
    /// Extra-information part. CreateExtraInformationOnTopTab assigns it only after registering it
    /// as an edit part.
    /// </summary>
    private IHasExtraInformationValuesViewModel _hasExtraInformationValuesViewModel;

    public IHasExtraInformationValuesViewModel HasExtraInformationValuesViewModel
    {
        get => _hasExtraInformationValuesViewModel;
        protected set
        {
            if (Equals(_hasExtraInformationValuesViewModel, value)) return;
            _hasExtraInformationValuesViewModel = value;
            OnPropertyChanged();
        }
    }
    
    #endregion
    
    #region NorrorelViewModels overrides

    /// <inheritdoc/>
    public override async Task OnInitialized()
    {
        // Base initialization runs first; the lines below then read IsNewlyCreatedEntity and
        // UserSettingsService.
        await base.OnInitialized();

        // A new template opens on General so its basic fields are filled in first; an existing one
        // opens on Settings.
        SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexSettings;
        SelectedNutrientSelectionsTabIndex = 0;
        // CreateScreenSettingsTab later hands these objects to the grid helpers. They must be
        // loaded before the entity is opened, or null settings would be passed along.
        ReportsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderProjectTemplate_Edit_ReportsLayoutControl);
        FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderProjectTemplate_Edit_FieldConfigurationsGrid);
        CompositionMaterialColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderTemplate_Edit_CompositionIngredientColumnsGrid);
        CompositionLotColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderTemplate_Edit_CompositionLotColumnsGrid);
        AnalysisColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderTemplate_Edit_AnalysisColumnsGrid);
        TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrderProjectTemplate_Edit_TabsGrid);
    }

    /// <inheritdoc/>
    public override async Task OnAfterEntityOpened()
    {
        // Base handling runs first so that Entity is set before the tab builders below read Entity
        // and Entity.TemplateSettings.
        await base.OnAfterEntityOpened();

        // Only the general tab is awaited, because its forms fetch lookup lists through ApiClient;
        // the other builders are synchronous.
        await CreateGeneralTab();
        CreateScreenSettingsTab();
        CreateNutrientSelectionTableGridContext();
        CreateNutrientSelectionGridContext();
        CreateReportDefinitionSelectionFormContext();
        CreateExtraInformationOnTopTab();

        // The validator is created last, after every form context and part it may inspect exists,
        // and it receives this view-model.
        Validator = new ProductionOrderProjectTemplateValidator(this);
    }

    /// <inheritdoc/>
    public override async Task OnAfterEntitySaved()
    {
        // Only the base behaviour runs after a save; no grid or form is rebuilt here.
        await base.OnAfterEntitySaved();
        
    }
    
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
        // The four select and deselect buttons go into button group 50; their priorities of 240 to
        // 270 fix their order.
        buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductionOrderProjectTemplate> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // Adds a read-only, one-way text field to the header that shows the translated token of
        // the entity's DomainSubType.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);
    }

    #endregion
    
    #region Select functions
/// <summary>
/// Builds a new collection on each call, so the button bar and each of the five settings grids get
/// their own button instances. A button is shown while HasAccessUpdate is true and enabled when its
/// Can... method returns true.
/// </summary>
NorrorelMenuItemCollection GetSelectFunctions()
    {
        return new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows), () => HasAccessUpdate, priority: 240),
            new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows), () => HasAccessUpdate, priority: 250),
            new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn), () => HasAccessUpdate, priority: 260),
            new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn), () => HasAccessUpdate, priority: 270),
        };
    }

    /// <summary>
    /// Acts only on the Settings tab and only on the rows selected in the grid of the active inner
    /// tab; on any other tab it does nothing. The flag set is the same for all selected rows, for
    /// example true for Select row.
    /// </summary>
    public void SetSelectRows(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                // An empty or null selection leaves everything unchanged.
                if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty()) return;
                // Each flag has its own lock. For example, a row with IsMandatoryReadonly true and
                // both disabled flags false keeps IsUserMandatory but has IsVisibleNew and
                // IsVisibleEdit set to the selection value.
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
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                if (CompositionMaterialColumnsGridContext.SelectedItems.IsNullOrEmpty()) return;
                CompositionMaterialColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                if (CompositionLotColumnsGridContext.SelectedItems.IsNullOrEmpty()) return;
                CompositionLotColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty()) return;
                AnalysisColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (TabsGridContext.SelectedItems.IsNullOrEmpty()) return;
                // Read-only tab rows are filtered out, so their visibility never changes through
                // this button.
                TabsGridContext.SelectedItems.Where(s => s.IsReadOnly == false).ForEach(s => { s.Setting.IsVisible = select; });
            }
        }

    }

    /// <summary>
    /// True only on the Settings tab when the active inner grid has at least one selected item. For
    /// a null grid context, ctx?.SelectedItems.IsNullOrEmpty() is a null bool?, its negation stays
    /// null, and ?? false turns that into false.
    /// </summary>
    public bool CanSetSelectRows()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return !FieldConfigurationScreenSettingsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
            if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
                return !CompositionMaterialColumnsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
            if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
                return !CompositionLotColumnsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
            if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                return !AnalysisColumnsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return !TabsGridContext?.SelectedItems.IsNullOrEmpty() ?? false;
        }
        return false;
    }
    
    /// <summary>
    /// Sets one flag on every visible row of the active settings grid, not just the selected rows.
    /// The flag is chosen by the selected column's HeaderTokenName, and a header token not listed
    /// in a switch changes nothing.
    /// </summary>
    public void SetSelectColumns(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null) return;
                // VisibleItems is filtered to FormPropertySettingRow, and a null or empty result
                // ends the call before the switch.
                var settingRows = FieldConfigurationScreenSettingsGridContext?.VisibleItems().OfType<FormPropertySettingRow>();
                if (settingRows.IsNullOrEmpty()) return;

                // The header token names the flag to change: create-form availability maps to
                // IsVisibleNew, edit-form availability to IsVisibleEdit, and mandatory to
                // IsUserMandatory.
                switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                {
                    case "Field_AvailableCreateNewForm":
                        settingRows.ForEach(s =>
                        {
                            // Rows marked read-only for new keep their IsVisibleNew value.
                            if (!s.IsSettingReadOnlyForNew)
                                s.Setting.IsVisibleNew = select;
                        });
                        break;
                    case "Field_AvailableEditForm":
                        settingRows.ForEach(s =>
                        {
                            // Rows marked read-only for edit keep their IsVisibleEdit value.
                            if (!s.IsSettingReadOnlyForEdit)
                                s.Setting.IsVisibleEdit = select;
                        });
                        break;
                    case "Field_Mandatory":
                        settingRows.ForEach(s =>
                        {
                            // Selecting mandatory also makes the field visible on both forms
                            // unless its key setting disables it there. Deselecting clears only
                            // IsUserMandatory and leaves both visibility flags as they were.
                            if (!s.IsMandatoryReadonly)
                            {
                                s.Setting.IsUserMandatory = select;

                                if (select)
                                {

                                    // Visibility becomes false only where the key setting says
                                    // Disabled; any other availability value makes the field visible.
                                    s.Setting.IsVisibleNew = s.KeySetting.AvailabilityForNew != AvailabilitySetting.Disabled;
                                    s.Setting.IsVisibleEdit = s.KeySetting.AvailabilityForEdit != AvailabilitySetting.Disabled;
                                }
                            }
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                // Composition grids react only to the availability column, which maps to
                // Setting.IsVisible.
                if (CompositionMaterialColumnsGridContext.SelectedColumn == null) return;
                var settingRows = CompositionMaterialColumnsGridContext?.VisibleItems().OfType<GridColumnSettingRow>();
                if (settingRows.IsNullOrEmpty()) return;

                switch (CompositionMaterialColumnsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // Available
                    case "Field_Available":
                        settingRows.ForEach(s =>
                        {
                            s.Setting.IsVisible = select;
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                // The lot composition grid is handled like the material composition grid, against
                // its own context.
                if (CompositionLotColumnsGridContext.SelectedColumn == null) return;
                var settingRows = CompositionLotColumnsGridContext?.VisibleItems().OfType<GridColumnSettingRow>();
                if (settingRows.IsNullOrEmpty()) return;

                switch (CompositionLotColumnsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // Available
                    case "Field_Available":
                        settingRows.ForEach(s =>
                        {
                            s.Setting.IsVisible = select;
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                // The analysis grid has three availability columns, mapped to IsVisible,
                // IsVisibleBasis and IsVisibleConcentrate.
                if (AnalysisColumnsGridContext.SelectedColumn == null) return;
                
                var settingRows = AnalysisColumnsGridContext?.VisibleItems().OfType<GridColumnSettingRow>();
                if (settingRows.IsNullOrEmpty()) return;

                switch (AnalysisColumnsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // Available
                    case "Field_Available":
                        settingRows.ForEach(s =>
                        {
                            s.Setting.IsVisible = select;
                        });
                        break;
                    case "Field_AvailableBasis":
                        settingRows.ForEach(s =>
                        {
                            s.Setting.IsVisibleBasis = select;
                        });
                        break;
                    case "Field_AvailableConcentrate":
                        settingRows.ForEach(s =>
                        {
                            s.Setting.IsVisibleConcentrate = select;
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                // The tabs grid has one availability column; read-only rows are left out below, as
                // in SetSelectRows.
                if (TabsGridContext.SelectedColumn == null) return;
                
                var settingRows = TabsGridContext?.VisibleItems().OfType<TabSettingRow>();
                if (settingRows.IsNullOrEmpty()) return;
                
                
                switch (TabsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // Available
                    case "Field_Available":
                        settingRows.Where(s => s.IsReadOnly == false).ForEach(s =>
                        {
                            s.Setting.IsVisible = select;
                        });
                        break;
                }
            }
        }
    }
    
    /// <summary>
    /// Enabled only on the Settings tab when the active inner grid has a selected column whose
    /// FieldType is Text. The ?. check makes a null context give false rather than throw.
    /// </summary>
    public bool CanSetSelectColumn()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return FieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Text;
            if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
                return CompositionMaterialColumnsGridContext?.SelectedColumn != null && CompositionMaterialColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Text;
            if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
                return CompositionLotColumnsGridContext?.SelectedColumn != null && CompositionLotColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Text;
            if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
                return AnalysisColumnsGridContext?.SelectedColumn != null && AnalysisColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Text;
            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return TabsGridContext?.SelectedColumn != null && TabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Text;
        }
        return false;
    }
    #endregion
    
    #region Tab methods
    /// <summary>
    /// The general settings form is built and assigned before the equations form; each awaits its
    /// own API lookups.
    /// </summary>
    private async Task CreateGeneralTab()
    {
        GeneralSettingsFormContext = await CreateGeneralSettingsFormContext();
        EquationsFormContext = await CreateEquationsFormContext();
    }

    /// <summary>
    /// The template's general settings, laid out as on the production order template: the
    /// default production line, price list and animal type, then the sorting, composition view
    /// and optimization settings. The allowed deviation shows only for target optimization.
    /// </summary>
    private async Task<NorrorelFormContext<ProductionOrderProjectTemplate>> CreateGeneralSettingsFormContext()
    {
        // All three lookup requests start before any await, so they run at once; each is awaited
        // only where its field is added.
        var getAllProductionLinesTask = ApiClient.GetListObjects<ListProductionLine>();
        var getAllIngredientPriceListsTask = ApiClient.GetListObjects<ListIngredientPricelist>();
        var getAllAnimalTypesTask = ApiClient.GetListObjects<ListAnimalType>();

        var ctx = new NorrorelFormContext<ProductionOrderProjectTemplate>(this);

        // Offers all production lines fetched above as the template's production line.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ProductionLine, x => x.ProductionLine,
            await getAllProductionLinesTask);

        // As on the production order template, only price lists whose customer id is -1 are offered.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Pricelist, x => x.IngredientPricelist,
                await getAllIngredientPriceListsTask,
                new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1))
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Width600);

        // Offers all animal types fetched above as the template's animal type.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_AnimalType, x => x.AnimalType,
            await getAllAnimalTypesTask);

        // Sorting method and composition view are stored by name and use
        // NorrorelApiFunction.Nothing, so changing them makes no API call from here.
        ctx.AddFieldEnumLookup(this, BestmixToken.UiLabel_SortingOptions, x => x.SortingMethodName,
            BestmixProductionOrderSortingMethod.GetAll(), NorrorelApiFunction.Nothing);

        ctx.AddFieldEnumLookup(this, BestmixToken.Field_CompositionView, x => x.CompositionViewName,
            BestmixProductionOrderCompositionView.GetAll(), NorrorelApiFunction.Nothing);

        // Binds the check box straight to the entity's UseProductCompositionAsConstraints flag.
        ctx.AddFieldCheckBox(BestmixToken.Field_UseProductCompositionAsConstraints,
            x => x.UseProductCompositionAsConstraints);

        // Production schedule optimization is offered only with its function permission. After a
        // change ShowAllowedDeviation is raised again, so the deviation field shows or hides right
        // away.
        ctx.AddFieldEnumLookup(this, BestmixToken.Field_OptimizationType, x => x.OptimizationTypeName,
            BestmixFormulaOptimizationType.GetForProductionOrderProject(
                Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderProjectFunction_ProductionScheduleOptimization)),
            NorrorelApiFunction.Nothing,
            async (BestmixFormulaOptimizationType key) =>
            {
                await SetOptimizationType(key);
                NotifyOfPropertyChange(nameof(ShowAllowedDeviation));
            });

        // The allowed deviation is edited through VisualAllowedDeviation with two decimals and a
        // percent postfix, and it is re-checked for visibility through ShowAllowedDeviation.
        ctx.AddFieldNumeric(BestmixToken.Field_AllowedDeviation, x => x.VisualAllowedDeviation,
                Norrorel.Framework.Enums.DisplayWidth.Width150, SetAllowedDeviation)
            .WithIndentation(25)
            .WithNumberOfDecimals(2)
            .WithDynamicIsVisible(() => ShowAllowedDeviation)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        // The lambda reads Entity at call time, so the form follows the current entity instance
        // rather than the one present when it was built.
        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    /// <summary>
    /// Stores only the type's name on the entity; the awaited completed task means the method
    /// finishes synchronously.
    /// </summary>
    private async Task SetOptimizationType(BestmixFormulaOptimizationType optimizationType)
    {
        Entity.OptimizationTypeName = optimizationType.Name;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Writes the typed value into VisualAllowedDeviation; a null input stores null.
    /// </summary>
    public async Task SetAllowedDeviation(double? arg)
    {
        Entity.VisualAllowedDeviation = arg;
        await Task.CompletedTask;
    }

    private async Task<NorrorelFormContext<ProductionOrderProjectTemplate>> CreateEquationsFormContext()
    {
        var ctx = new NorrorelFormContext<ProductionOrderProjectTemplate>(this);
        
        // Restricts the equation list to those whose DomainSubTypeName is the production order
        // equation type.
        var filters = new ApiFilter
        {
            {
                "DomainSubTypeName",
                BestmixEquationType.ProductionOrderEquation.Name
            }
        };
            
        var allEquations = await ApiClient.GetListObjects<ListEquation>(filters);
        
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Equation, x => x.Equation, allEquations);
        // The selected trigger's name is written straight into Entity.ExecuteEquationTriggerName,
        // and the returned completed task ends the handler at once.
        ctx.AddFieldEnumLookup(BestmixToken.Field_ExecuteEquationUponOptimization, x => x.ExecuteEquationTriggerName, ProcisionExecuteEquationTrigger.GetAll(), x =>
        {
            Entity.ExecuteEquationTriggerName = x;
            return Task.CompletedTask;
        }, Norrorel.Framework.Enums.DisplayWidth.Auto);
        // As with the general form, the entity is resolved lazily through DynamicEntity.
        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    /// <summary>
    /// Each grid is built from its own section of Entity.TemplateSettings together with its user
    /// layout. Each then gets a fresh select-function collection as its context menu, matching the
    /// button bar.
    /// </summary>
    private void CreateScreenSettingsTab()
    {
        FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<ProductionOrderProjectFormFieldKey>(
            Entity.TemplateSettings.FormPropertyScreenSettings,
            FieldConfigurationsGridUserSettings,
            Permissions);
        FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();
        
        CompositionMaterialColumnsGridContext = TemplateSettingsHelper.CreateCompositionColumnsGridContext < ProductionOrderMaterialCompositionGridFieldKey > (
            Entity.TemplateSettings.CompositionMaterialGridSettings,
            CompositionMaterialColumnsGridUserSettings,
            Permissions);
        
        CompositionMaterialColumnsGridContext.ContextMenuItems = GetSelectFunctions();
        
        CompositionLotColumnsGridContext = TemplateSettingsHelper.CreateCompositionColumnsGridContext <ProductionOrderLotCompositionGridFieldKey >(
            Entity.TemplateSettings.CompositionLotGridSettings,
            CompositionLotColumnsGridUserSettings,
            Permissions);
        
        CompositionLotColumnsGridContext.ContextMenuItems = GetSelectFunctions();
        
        // Unlike the other four grids, the analysis grid receives false here instead of the
        // Permissions object.
        AnalysisColumnsGridContext = TemplateSettingsHelper.CreateAnalysisColumnsGridContext <ProductionOrderAnalysisGridFieldKey> (
            Entity.TemplateSettings.AnalysisGridSettings,
            AnalysisColumnsGridUserSettings, false);
        
        AnalysisColumnsGridContext.ContextMenuItems = GetSelectFunctions();
        
        // The tabs grid is keyed by ProductionOrderProjectTabKey, while the grids above use
        // production order field keys.
        TabsGridContext = TemplateSettingsHelper.CreateTabsGridContext <ProductionOrderProjectTabKey > (
            Entity.TemplateSettings.TabSettings,
            TabsGridUserSettings,
            Permissions);
        
        TabsGridContext.ContextMenuItems = GetSelectFunctions();
    }

    /// <summary>
    /// Builds the nutrient selection table part from this view-model and two user setting keys, one
    /// for the main grid and one for the per-folder grid.
    /// </summary>
    private void CreateNutrientSelectionTableGridContext()
    {
        NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel>.Build(
                this,
                UserSettingKey.ProductionOrderProjectTemplate_Edit_NutrientSelectionTableSelectionGrid,
                UserSettingKey.ProductionOrderProjectTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
    }

    /// <summary>
    /// Builds the nutrient selection part from this view-model, the opened Entity and a grid
    /// setting key.
    /// </summary>
    private void CreateNutrientSelectionGridContext()
    {
        NutrientSelectionValueViewModel = NutrientSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel, ProductionOrderProjectTemplate>.Build(
                this,
                Entity,
                UserSettingKey.RecipeTemplate_Edit_NutrientSelectionSelectionGrid);
    }

    /// <summary>
    /// Builds the report definition selection part from this view-model and the reports layout
    /// setting key.
    /// </summary>
    private void CreateReportDefinitionSelectionFormContext()
    {
        ReportDefinitionSelectionValueViewModel = ReportDefinitionSelectionValueViewModel<ProductionOrderProjectTemplateEditViewModel>.Build(
                this,
                UserSettingKey.ProductionOrderProjectTemplate_Edit_ReportsLayoutControl);
    }

    private void CreateExtraInformationOnTopTab()
    {

        // Creates the extra-information part with its sequence row factory and two grid setting
        // keys, and hides the additional field.
        var vm = new HasExtraInformationValuesViewModel<ProductionOrderProjectTemplate>(
            new ExtraInformationSequenceRowFactory())
        {
            ExtraGeneralParameterInformationGridSettingKey = UserSettingKey.ProductionOrderTemplate_Edit_ExtraGeneralParameterInformationGrid,
            ExtraInformationSequenceGridSettingKey = UserSettingKey.ProductionOrderTemplate_Edit_ExtraInformationSequenceGrid,
            IsAdditionalFieldVisible = false
        };
        
        // The part is registered as an edit part through AddEditViewModelParts before it is
        // exposed through HasExtraInformationValuesViewModel.
        AddEditViewModelParts([
            vm
            ]);
        HasExtraInformationValuesViewModel = vm;
    }
    #endregion
    
    #region IHasTabIndexValidation

    /// <inheritdoc/>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // For General, returns the fields bound in the header, general settings and equations
        // forms together. The nutrient tab returns the single name "MandatoryNST", and every other
        // index returns an empty list.
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext, GeneralSettingsFormContext, EquationsFormContext),
            TabIndexNutrientSelections => new List<string>() {"MandatoryNST"},
            _ => new List<string>()
        };
    }

    /// <summary>
    /// Only General has sub-tabs with fields: 0 is the header form, 1 the general settings and 2
    /// the equations. Any other tab or sub-tab index returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            return subTabIndex switch
            {
                0 => TabValidator.GetBoundFields(HeaderFormContext),
                1 => TabValidator.GetBoundFields(GeneralSettingsFormContext),
                2 => TabValidator.GetBoundFields(EquationsFormContext),
                _ => new List<string>()
            };
        }
        else
            return new List<string>();
    }
    #endregion
    #region IHasSubTabValidation

    /// <summary>
    /// Shows if tab contains errors or warnings
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// Shows if tab contains errors or warnings
    /// </summary>
    public bool[][] SubTabErrors { get; } = {
        new bool[10], // General
    };
    #endregion
}

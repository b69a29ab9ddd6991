/*
 * Drives the edit screen for an ingredient template: tab selection, per-tab grids and forms, the
 * select and deselect commands, and the field lists used to place validation errors on tabs.
 * OnInitialized picks the starting tab, loads grid user settings and starts fetching push/pull
 * frameworks without waiting. OnAfterEntityOpened then awaits that fetch and builds the settings,
 * equations, field-configuration and tab-settings contexts, plus the five selection
 * sub-view-models, and assigns the validator. The row and column select commands read
 * SelectedTabIndex and SelectedSettingsTabIndex to decide which grid they act on; on the
 * Parameters tab they delegate to the parameter sub-view-model.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Attributes;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using AllergenSelectionTableSelectionValueViewModel = Bestmix.Frontend.ViewModels.Management.Common.AllergenSelectionTableSelectionValueViewModel<Bestmix.Frontend.ViewModels.Management.IngredientTemplateEditViewModel>;
using ClaimSelectionTableSelectionValueViewModel = Bestmix.Frontend.ViewModels.Management.Common.ClaimSelectionTableSelectionValueViewModel<Bestmix.Frontend.ViewModels.Management.IngredientTemplateEditViewModel>;
using ParameterSelectionValueViewModel = Bestmix.Frontend.ViewModels.Management.Common.ParameterSelectionValueViewModel<Bestmix.Frontend.ViewModels.Management.IngredientTemplateEditViewModel>;
using ReportDefinitionSelectionValueViewModel = Bestmix.Frontend.ViewModels.Management.Common.ReportDefinitionSelectionValueViewModel<Bestmix.Frontend.ViewModels.Management.IngredientTemplateEditViewModel>;
using NutrientSelectionTableSelectionValueViewModel = Bestmix.Frontend.ViewModels.Management.Common.NutrientSelectionTableSelectionValueViewModel<Bestmix.Frontend.ViewModels.Management.IngredientTemplateEditViewModel>;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// <para>
/// EditViewModel das ingredient template
/// </para>
/// </summary>
/// <tags>ViewModels</tags>
public class IngredientTemplateEditViewModel : EditViewModelBase<IngredientTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation
{
    /// <summary>
    /// Started in OnInitialized and awaited in OnAfterEntityOpened and UpdateProductSourceTypeName,
    /// so the list loads while the entity opens. It stays null until OnInitialized runs, so
    /// awaiting it earlier would throw.
    /// </summary>
    private Task<IList<ListPushPullFramework>> _getAllPushPullFrameworksTask;

    #region Common Properties

    /// <summary>
    /// Top-level tab positions compared against SelectedTabIndex; they must match the order of the
    /// tabs in the view. The settings tab has its own inner index, SelectedSettingsTabIndex.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexSettings = 1;
    private const int TabIndexNutrientSelection = 2;
    private const int TabIndexParameters = 3;
    private const int TabIndexAllergens = 4;
    private const int TabIndexClaims = 5;
    private const int TabIndexReportSelection = 6;

    /// <summary>
    /// Index of the visible top-level tab; the select commands and their can-execute checks branch
    /// on it.
    /// </summary>
    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Inner tab index within the settings tab: TabIndexFieldConfigurationSettings (0) selects the
    /// field grid, TabIndexTabSettings (1) the tab grid.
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
    /// Positions inside the settings tab, read-only and fixed at 0 and 1, compared against
    /// SelectedSettingsTabIndex by the select commands.
    /// </summary>
    protected int TabIndexFieldConfigurationSettings => 0;
    protected int TabIndexTabSettings => 1;

    /// <summary>
    /// Sub-tab index under the general tab; GetFieldsOnSubTab maps its values 0 to 2 to the header,
    /// settings and equations forms.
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
    /// Each visibility flag is recomputed from Permissions on every read, and these getters raise
    /// no change notification of their own.
    /// </summary>
    public bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_ScreenSettings);
    public bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_NutrientSelections);
    public bool IsParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_Parameters);
    public bool IsReportsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_Reports);
    public bool IsAllergenSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_AllergenSelections);
    public bool IsClaimSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientTemplateEdit_Tab_ClaimSelections);
    /// <summary>
    /// Also decides in OnAfterEntityOpened whether the equations form is built at all; without the
    /// feature EquationsFormContext stays null.
    /// </summary>
    public bool EquationVisible => Permissions.HasFeature(BestmixFeature.UseEquations);

    private IControlUserSetting _reportsLayoutControlUserSettings;
    public IControlUserSetting ReportsLayoutControlUserSettings
    {
        get => _reportsLayoutControlUserSettings;
        set
        {
            if (Equals(_reportsLayoutControlUserSettings, value)) return;
            _reportsLayoutControlUserSettings = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// One error flag per top-level tab. Ten slots leave room beyond the seven tab constants.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
    /// <summary>
    /// A single row of ten sub-tab flags; only tab 0 returns sub-tab fields in GetFieldsOnSubTab.
    /// </summary>
    public bool[][] SubTabErrors { get; } = [new bool[10]];

    #endregion

    #region EquationsAndSettings TAB

    /// <summary>
    /// Form for save source, split source and push/pull framework. It is rebuilt by
    /// CreateSettingsFormContext, including when a save-source change is declined.
    /// </summary>
    private NorrorelFormContext<IngredientTemplate> _settingsFormContext;
    public NorrorelFormContext<IngredientTemplate> SettingsFormContext
    {
        get => _settingsFormContext;
        set
        {
            if (Equals(_settingsFormContext, value)) return;
            _settingsFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds only the equation lookup; it is created only when EquationVisible is true.
    /// </summary>
    private NorrorelFormContext<IngredientTemplate> _equationsFormContext;
    public NorrorelFormContext<IngredientTemplate> EquationsFormContext
    {
        get => _equationsFormContext;
        set
        {
            if (Equals(_equationsFormContext, value)) return;
            _equationsFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Grid of per-field visibility and mandatory settings, built from
    /// Entity.TemplateSettings.IntermediateScreenSettings; rows are edited in place by
    /// SetSelectRows and SetSelectColumns.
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
    /// Grid of per-tab visibility settings built from Entity.TemplateSettings.TabSettings.
    /// </summary>
    private NorrorelGridContext<TabSettingRow> _ingredientTabsGridContext;
    public NorrorelGridContext<TabSettingRow> IngredientTabsGridContext
    {
        get => _ingredientTabsGridContext;
        set
        {
            if (Equals(_ingredientTabsGridContext, value)) return;
            _ingredientTabsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Column and layout settings persisted per user for the field configuration grid; loaded in
    /// OnInitialized before the grid exists.
    /// </summary>
    private IControlUserSetting _fieldConfigurationsGridUserSettings;
    public IControlUserSetting FieldConfigurationsGridUserSettings
    {
        get => _fieldConfigurationsGridUserSettings;
        set
        {
            if (Equals(_fieldConfigurationsGridUserSettings, value)) return;
            _fieldConfigurationsGridUserSettings = value;
            OnPropertyChanged();
        }
    }

    private IControlUserSetting _tabsGridUserSettings;
    public IControlUserSetting TabsGridUserSettings
    {
        get => _tabsGridUserSettings;
        set
        {
            if (Equals(_tabsGridUserSettings, value)) return;
            _tabsGridUserSettings = value;
            OnPropertyChanged();
        }
    }
    #endregion EquationsAndSettings TAB

    #region Event Handlers
    /// <summary>
    /// Runs before the entity is opened. Everything set here is consumed later by
    /// OnAfterEntityOpened.
    /// </summary>
    public override async Task OnInitialized()
    {
        // Call the Base Class.
        await base.OnInitialized();

        // New entities and users without the Parameters permission open on General; everyone else
        // opens directly on Parameters.
        SelectedTabIndex = IsNewlyCreatedEntity || !IsParametersVisible
            ? TabIndexGeneral
            : TabIndexParameters;

        // GetOrCreateUserSetting is used so the grids always receive a settings object, even for a
        // user who has none stored yet.
        ReportsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientTemplate_Edit_ReportsLayoutControl);
        FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientTemplate_Edit_FieldConfigurationsGrid);
        TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientTemplate_Edit_TabsGrid);
        // Not awaited here; the request runs while the base class loads the entity and is awaited
        // after opening.
        _getAllPushPullFrameworksTask = ApiClient.GetListObjects<ListPushPullFramework>(null);
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // Blocks until the frameworks fetched since OnInitialized arrive; the settings form needs
        // them for its lookup.
        var pushPullFrameworks = await _getAllPushPullFrameworksTask;
        CreateSettingsFormContext(pushPullFrameworks);

        // Awaited because the equations list is fetched from the API before the form can be
        // assigned.
        if (EquationVisible)
            await CreateEquationsFormContext();

        // Both grids read Entity.TemplateSettings directly, so they must be built after the entity
        // has been opened.
        FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<IngredientFormFieldKey>(Entity.TemplateSettings.IntermediateScreenSettings, FieldConfigurationsGridUserSettings, Permissions, BestmixDomainType.Ingredient);
        // Each grid gets its own fresh menu collection from GetSelectFunctions, rather than one
        // instance shared with the button bar.
        FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();
        IngredientTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<IngredientTabKey>(Entity.TemplateSettings.TabSettings, TabsGridUserSettings, Permissions);
        IngredientTabsGridContext.ContextMenuItems = GetSelectFunctions();

        CreateNutrientSelectionTableGridContext();
        CreateParameterSelectionGridContext();
        CreateAllergenSelectionGridContext();
        CreateClaimSelectionGridContext();
        CreateReportDefinitionSelectionFormContext();

        // Assigned last, once every form context and sub-view-model above exists.
        Validator = new IngredientTemplateValidator(this);
    }

    /// <summary>
    /// Only delegates to the base class; no extra work follows a save.
    /// </summary>
    public override async Task OnAfterEntitySaved()
    {
        // Call the Base Class.
        await base.OnAfterEntitySaved();
    }
    #endregion

    #region Public Task

    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        // Adds the same four select and deselect buttons to button group 50 that the two settings
        // grids show in their context menus.
        buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
    }

    /// <summary>
    /// Builds a new collection on every call: select row, deselect row, select column, deselect
    /// column. Each button's command is enabled through CanSetSelectRows or CanSetSelectColumn and
    /// gated by HasAccessUpdate.
    /// </summary>
    private NorrorelMenuItemCollection GetSelectFunctions()
    {
        var menu = new NorrorelMenuItemCollection();

        // The bool passed to SetSelectRows or SetSelectColumns is what makes the same method
        // either tick or clear the flags.
        menu.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() => SetSelectRows(true), () => CanSetSelectRows()), () => HasAccessUpdate, 240));

        menu.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => SetSelectRows(false), () => CanSetSelectRows()), () => HasAccessUpdate, 250));

        menu.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), () => CanSetSelectColumn()), () => HasAccessUpdate, 260));

        menu.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), () => CanSetSelectColumn()), () => HasAccessUpdate, 270));

        return menu;
    }

    /// <summary>
    /// Sets or clears checkbox flags on the selected rows of whichever grid is visible. Any other
    /// tab or sub-tab falls through and does nothing.
    /// </summary>
    public void SetSelectRows(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                // Nothing is changed when no row is selected.
                if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                    return;

                // Each flag is written only when its own guard is not true. A row can therefore be
                // partly updated, for example its visibility changed while its mandatory flag
                // stays locked.
                FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
                {
                    if (s.IsMandatoryReadonly != true)
                    {
                        s.Setting.IsUserMandatory = select;
                    }

                    if (s.IsSettingDisabledForNew != true)
                    {
                        s.Setting.IsVisibleNew = select;
                    }

                    if (s.IsSettingDisabledForEdit != true)
                    {
                        s.Setting.IsVisibleEdit = select;
                    }
                });
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                // Uses the same empty-selection early exit as the field grid.
                if (IngredientTabsGridContext.SelectedItems.IsNullOrEmpty())
                    return;

                // Rows marked read-only are skipped entirely; every other selected tab row gets
                // IsVisible set to the requested value.
                IngredientTabsGridContext.SelectedItems.Where(s => s.IsReadOnly != true).ForEach(s =>
                {
                    s.Setting.IsVisible = select;
                });
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            // Parameters tab: the parameter sub-view-model applies the selection to its own grid.
            ParameterSelectionValueViewModel.SetSelectRows(select);
        }
    }

    /// <summary>
    /// Mirrors the branching in SetSelectRows and returns true only when the targeted grid has at
    /// least one selected row. Tabs that SetSelectRows ignores return false.
    /// </summary>
    public bool CanSetSelectRows()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return !(FieldConfigurationScreenSettingsGridContext?.SelectedItems).IsNullOrEmpty();

            // The null-conditional chain yields null when the tab grid context is missing, and ==
            // true turns that into false.
            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return !(IngredientTabsGridContext?.SelectedItems)?.IsNullOrEmpty() == true;
        }
        else if (SelectedTabIndex == TabIndexParameters)
            return ParameterSelectionValueViewModel?.CanSetSelectRows() == true;

        // Reached for General, Nutrient, Allergen, Claim and Report tabs and for an unknown
        // settings sub-tab.
        return false;
    }

    /// <summary>
    /// Applies the value to one checkbox column for every visible row, not only selected rows. The
    /// column is identified by its header token name.
    /// </summary>
    public void SetSelectColumns(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                // Without a selected column there is nothing to target, so the method exits before
                // reading rows.
                if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null)
                    return;

                // VisibleItems is filtered to FormPropertySettingRow, so rows of any other type
                // are ignored.
                var items = FieldConfigurationScreenSettingsGridContext?.VisibleItems()?.OfType<FormPropertySettingRow>();

                if (items.IsNullOrEmpty())
                    return;

                // Header tokens not listed below match no case, and the call changes nothing.
                switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // This column uses the read-only-for-new guard, whereas SetSelectRows checks
                    // the disabled-for-new guard.
                    case "Field_AvailableCreateNewForm":
                    {
                        items.ForEach(s =>
                        {
                            if (s.IsSettingReadOnlyForNew != true)
                            {
                                s.Setting.IsVisibleNew = select;
                            }
                        });

                        break;
                    }
                    case "Field_AvailableEditForm":
                    {
                        items.ForEach(s =>
                        {
                            if (s.IsSettingReadOnlyForEdit != true)
                            {
                                s.Setting.IsVisibleEdit = select;
                            }
                        });
                        break;
                    }
                    // Ticking Mandatory also makes the field visible wherever its key setting
                    // allows it. Example: AvailabilityForNew is Disabled and AvailabilityForEdit
                    // is not, so IsVisibleNew becomes false and IsVisibleEdit becomes true.
                    case "Field_Mandatory":
                    {
                        items.ForEach(s =>
                        {
                            if (s.IsMandatoryReadonly != true)
                            {
                                s.Setting.IsUserMandatory = select;
                                // Clearing Mandatory leaves both visibility flags as they were.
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
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                // The tab grid has one checkbox column, Field_Available; any other selected column
                // does nothing.
                if (IngredientTabsGridContext.SelectedColumn == null)
                    return;

                var items = IngredientTabsGridContext?.VisibleItems()?.OfType<TabSettingRow>();

                if (items.IsNullOrEmpty())
                    return;

                // Read-only tab rows keep their visibility; all other visible rows take the
                // requested value.
                if (IngredientTabsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    items.Where(s => s.IsReadOnly != true).ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            ParameterSelectionValueViewModel.SetSelectColumns(select);
        }
    }
    
    /// <summary>
    /// Enabled only when the relevant grid has a selected column of checkbox type. On the
    /// Parameters tab the decision is left to the parameter sub-view-model.
    /// </summary>
    public bool CanSetSelectColumn()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            // The null-conditional check comes first, so a missing grid or no selected column
            // returns false before FieldType is read.
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
                return FieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckboxFieldType;

            if (SelectedSettingsTabIndex == TabIndexTabSettings)
                return IngredientTabsGridContext?.SelectedColumn != null && IngredientTabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckboxFieldType;
        }
        else if (SelectedTabIndex == TabIndexParameters)
            return ParameterSelectionValueViewModel?.CanSetSelectColumn() == true;

        return false;
    }

    /// <summary>
    /// Loads all equations, then binds an equation lookup that shows only those whose target domain
    /// type is Ingredient.
    /// </summary>
    public async Task CreateEquationsFormContext()
    {
        var ctx = new NorrorelFormContext<IngredientTemplate>(this);

        // Passing null requests the list without an extra filter argument; narrowing is done
        // client-side by equationFilter below.
        var equations = await ApiClient.GetListObjects<ListEquation>(null);

        var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, BestmixDomainType.Ingredient.Name);

        // Items and filter are given as lambdas over the captured locals, so the lookup reads them
        // when it needs them rather than at creation.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Equation, x => x.Equation, () => equations, () => equationFilter);

        // The form resolves its entity through this lambda, so it follows the view-model's current
        // Entity instead of a fixed reference.
        ctx.DynamicEntity = () => Entity;
        EquationsFormContext = ctx;
    }

    /// <summary>
    /// Builds the settings form from a push/pull list that has already been fetched. It is called
    /// again by UpdateProductSourceTypeName after a declined change, which replaces the existing
    /// form instance.
    /// </summary>
    public void CreateSettingsFormContext(IList<ListPushPullFramework> pushPullFrameworks)
    {
        var ctx = new NorrorelFormContext<IngredientTemplate>(this);

        // Save-source changes go through UpdateProductSourceTypeName instead of a direct API
        // function, because a saved entity needs confirmation first. Both fields carry an
        // information dialog built from their own info token.
        ctx.AddFieldEnumLookup(this, BestmixToken.Field_SaveSource, x => x.ProductSourceTypeName, BestmixProductSourceType.GetAll(), NorrorelApiFunction.Nothing, UpdateProductSourceTypeName).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SaveSource), BestmixToken.Field_SaveSourceInfo, this));
        ctx.AddFieldCheckBox(BestmixToken.Field_SplitSource, x => x.SplitSource).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SplitSource), BestmixToken.Field_SplitSourceInfo, this));

        // Offers only frameworks whose DomainSubTypeName equals the Ingredients push/pull type.
        var filter = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixPushPullFrameworkType.Ingredients.Name);

        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_PushPullFramework, x => x.PushPullFramework, pushPullFrameworks, filter);

        ctx.DynamicEntity = () => Entity;
        SettingsFormContext = ctx;
    }

    /// <summary>
    /// Called when the user picks another save source. A new entity is updated at once; a saved one
    /// needs confirmation because existing product sources are removed.
    /// </summary>
    private async Task UpdateProductSourceTypeName(BestmixProductSourceType arg)
    {
        if (Entity.IsNotNew)
        {
            // Only an explicit Yes, compared with == true, continues; any other result takes the
            // else branch.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveSourceHasChanged, title: null, MsgBoxButton.YesNo, MsgBoxImage.Warning) == true)
            {
                // The removal of product sources for this template id is enqueued before the new
                // source type is set.
                await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Ingredient, ApiFunction.IngredientRemoveProductSourcesForTemplate, new FunctionArgument().WithInt(Entity.Id));

                await ExecuteFunction(ApiFunction.SetProductSourceTypeName, Entity, new FunctionArgument().WithEnum(arg));
            }
            else
            {
                // Declining rebuilds the settings form. The task completed during
                // OnAfterEntityOpened, so awaiting it again returns the same list without a new
                // request.
                CreateSettingsFormContext(await _getAllPushPullFrameworksTask);
            }
        }
        else
        {
            // Unsaved entities have no stored product sources, so the type is set without asking.
            await ExecuteFunction(ApiFunction.SetProductSourceTypeName, Entity, new FunctionArgument().WithEnum(arg));
        }
    }

    #endregion

    #region NutrientSelectionTableSelectionValueViewModel

    private NutrientSelectionTableSelectionValueViewModel _nutrientSelectionTableSelectionValueViewModel;
    public NutrientSelectionTableSelectionValueViewModel NutrientSelectionTableSelectionValueViewModel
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
    /// The property name matches the aliased type, and C# resolves the Build call to the type's
    /// static factory. The two keys hold the user settings for the main grid and the per-folder
    /// grid.
    /// </summary>
    private void CreateNutrientSelectionTableGridContext()
    {
        NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_NutrientSelectionTableSelectionGrid, UserSettingKey.IngredientTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
    }

    #endregion

    #region ParameterSelectionValueViewModel

    private ParameterSelectionValueViewModel _parameterSelectionValueViewModel;
    public ParameterSelectionValueViewModel ParameterSelectionValueViewModel
    {
        get => _parameterSelectionValueViewModel;
        set
        {
            if (Equals(_parameterSelectionValueViewModel, value)) return;
            _parameterSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    private void CreateParameterSelectionGridContext()
    {
        // Same property-and-type naming as the nutrient builder; the origin value tells the
        // parameter sub-view-model it is hosted by an ingredient template.
        ParameterSelectionValueViewModel = ParameterSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_ParameterSelectionGrid, ParameterSelectionValueViewModel.ViewModelOrigin.IngredientTemplate);
    }


    #endregion

    #region AllergenSelectionTableSelectionValueViewModel

    private AllergenSelectionTableSelectionValueViewModel _allergenSelectionTableSelectionValueViewModel;
    public AllergenSelectionTableSelectionValueViewModel AllergenSelectionTableSelectionValueViewModel
    {
        get => _allergenSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(_allergenSelectionTableSelectionValueViewModel, value)) return;
            _allergenSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    private void CreateAllergenSelectionGridContext()
    {
        // The allergen selection is built for the Ingredient domain type, with its own grid user
        // setting key.
        AllergenSelectionTableSelectionValueViewModel = AllergenSelectionTableSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_AllergenSelectionTableSelectionGrid, BestmixDomainType.Ingredient);
    }

    #endregion

    #region ClaimSelectionTableSelectionValueViewModel

    private ClaimSelectionTableSelectionValueViewModel _claimSelectionTableSelectionValueViewModel;
    public ClaimSelectionTableSelectionValueViewModel ClaimSelectionTableSelectionValueViewModel
    {
        get => _claimSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(_claimSelectionTableSelectionValueViewModel, value)) return;
            _claimSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    private void CreateClaimSelectionGridContext()
    {
        // The claim builder gets only this view-model and its grid user setting key.
        ClaimSelectionTableSelectionValueViewModel = ClaimSelectionTableSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_ClaimSelectionTableSelectionGrid);
    }
    #endregion

    #region ReportDefinitionSelectionFormContext

    private ReportDefinitionSelectionValueViewModel _itemReportDefinitionSelectionValueViewModel;
    public ReportDefinitionSelectionValueViewModel ItemReportDefinitionSelectionValueViewModel
    {
        get => _itemReportDefinitionSelectionValueViewModel;
        set
        {
            if (Equals(_itemReportDefinitionSelectionValueViewModel, value)) return;
            _itemReportDefinitionSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    private ReportDefinitionSelectionValueViewModel _overviewReportDefinitionSelectionValueViewModel;
    public ReportDefinitionSelectionValueViewModel OverviewReportDefinitionSelectionValueViewModel
    {
        get => _overviewReportDefinitionSelectionValueViewModel;
        set
        {
            if (Equals(_overviewReportDefinitionSelectionValueViewModel, value)) return;
            _overviewReportDefinitionSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Builds two independent report selections, each with its own user setting key. The item list
    /// passes false as the last argument and the overview list passes true.
    /// </summary>
    private void CreateReportDefinitionSelectionFormContext()
    {
        ItemReportDefinitionSelectionValueViewModel = ReportDefinitionSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_ItemReportDefinitionSelectionGrid, false);
        OverviewReportDefinitionSelectionValueViewModel = ReportDefinitionSelectionValueViewModel.Build(this, UserSettingKey.IngredientTemplate_Edit_OverviewReportDefinitionSelectionGrid, true);
    }
    #endregion

    #region Validation

    /// <summary>
    /// Returns the names counted as fields of a top-level tab. General gathers fields bound in the
    /// header, settings and equations forms; three tabs return one fixed name each.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // Settings, Parameters and Report Selection, and any out-of-range index, return an empty
        // list.
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext, SettingsFormContext, EquationsFormContext),
            TabIndexNutrientSelection => ["MandatoryNST"],
            TabIndexAllergens => ["MandatoryAllergenSelectionTable"],
            TabIndexClaims => ["MandatoryClaimSelectionTable"],
            _ => []
        };
    }

    /// <summary>
    /// Only tab 0, the general tab, has sub-tabs here; each sub-tab index maps to a single form's
    /// bound fields.
    /// </summary>
    public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        // The literal 0 is the same value as TabIndexGeneral. Any other tab, or a sub-tab index
        // outside 0 to 2, returns an empty list.
        if (tabIndex == 0)
        {
            switch (subTabIndex)
            {
                case 0: return TabValidator.GetBoundFields(HeaderFormContext);
                case 1: return TabValidator.GetBoundFields(SettingsFormContext);
                case 2: return TabValidator.GetBoundFields(EquationsFormContext);
            }
        }

        return [];
    }
    #endregion
}

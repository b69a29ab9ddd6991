/*
 * Edit screen for a production order template. OnInitialized loads per-user layout settings for
 * the grids. OnAfterEntityOpened then builds the general and equations forms, the settings grids
 * over the template's TemplateSettings, and child view models for the nutrient, product,
 * parameter, report and extra-information tabs. The grid builders read the user settings loaded
 * earlier, so OnInitialized must run first. The select and deselect row and column commands act on
 * whichever grid SelectedTabIndex and SelectedSettingsTabIndex point at. A save is cancelled when
 * the basal leading weight is chosen but no basal parameter is configured.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Management;

/// <summary>
/// Sealed edit view model for ProductionOrderTemplate. It relies on inherited members such as
/// Entity, Permissions, ApiClient, UserSettingsService and DialogProvider. It reports validation
/// errors per tab and per sub-tab through TabErrors and SubTabErrors, together with the field lists
/// returned by GetFieldsOnTab and GetFieldsOnSubTab. Dispose releases four of the child view models
/// created while the entity is opened.
/// </summary>
public sealed class ProductionOrderTemplateEditViewModel : EditViewModelBase<ProductionOrderTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation, IDisposable
{
    #region Tab index constants

    /// <summary>
    /// Top-level tab positions compared against SelectedTabIndex. OnInitialized, the select
    /// commands and GetFieldsOnTab all branch on these values. If the tab order changes, these
    /// constants must change with it, or the commands will act on the wrong grid.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexSettings = 1;
    private const int TabIndexNutrientSelection = 2;
    private const int TabIndexProductSelections = 3;
    private const int TabIndexParameterSelection = 4;
    private const int TabIndexReportSelection = 5;
    private const int TabIndexExtraInfoOnTop = 6;

    /// <summary>
    /// Positions of the sub-tabs inside the Settings tab, compared against SelectedSettingsTabIndex
    /// and not SelectedSubTabIndex. Each value selects one of the five settings grids that the row
    /// and column commands target. An index outside 0–4 makes those commands do nothing.
    /// </summary>
    private const int TabIndexFieldConfigurationSettings = 0;
    private const int TabIndexMaterialCompositionSettings = 1;
    private const int TabIndexLotCompositionSettings = 2;
    private const int TabIndexAnalysisSettings = 3;
    private const int TabIndexTabSettings = 4;

    #endregion

    #region Properties

    #region ViewModel Properties

    /// <summary>
    /// Backing field for SelectedTabIndex. It starts at 0 until OnInitialized sets it.
    /// </summary>
    private int selectedTabIndex;

    /// <summary>
    /// The current top-level tab. The select commands only do work when this is TabIndexSettings,
    /// or, for column commands, TabIndexParameterSelection. The setter raises PropertyChanged only
    /// on a real change, so writing the same index again notifies nobody.
    /// </summary>
    public int SelectedTabIndex
    {
        get => selectedTabIndex;
        set
        {
            if (selectedTabIndex == value)
            {
                return;
            }

            selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Backing field for SelectedSubTabIndex. It follows the same change-only notification pattern
    /// as the other index properties.
    /// </summary>
    private int selectedSubTabIndex;

    /// <summary>
    /// The current sub-tab index, exposed for binding. The select commands here do not read it;
    /// they use SelectedSettingsTabIndex to choose a grid.
    /// </summary>
    public int SelectedSubTabIndex
    {
        get => selectedSubTabIndex;
        set
        {
            if (selectedSubTabIndex == value)
            {
                return;
            }

            selectedSubTabIndex = value;
            OnPropertyChanged(nameof(SelectedSubTabIndex));
        }
    }

    /// <summary>
    /// Backing field for the Settings tab's inner index.
    /// </summary>
    private int selectedSettingsTabIndex;

    /// <summary>
    /// Chooses which of the five settings grids SetSelectRows, CanSetSelectRows, SetSelectColumns
    /// and CanSetSelectColumn work on. These methods check it only when SelectedTabIndex equals
    /// TabIndexSettings.
    /// </summary>
    public int SelectedSettingsTabIndex
    {
        get => selectedSettingsTabIndex;
        set
        {
            if (selectedSettingsTabIndex == value)
            {
                return;
            }

            selectedSettingsTabIndex = value;
            OnPropertyChanged(nameof(SelectedSettingsTabIndex));
        }
    }


    /// <summary>
    /// Backing field for the nutrient selections inner tab index.
    /// </summary>
    private int selectedNutrientSelectionsTabIndex;

    /// <summary>
    /// Inner tab index of the nutrient selections area. OnInitialized resets it to 0 each time the
    /// screen initializes.
    /// </summary>
    public int SelectedNutrientSelectionsTabIndex
    {
        get => selectedNutrientSelectionsTabIndex;
        set
        {
            if (selectedNutrientSelectionsTabIndex == value)
            {
                return;
            }

            selectedNutrientSelectionsTabIndex = value;
            OnPropertyChanged(nameof(SelectedNutrientSelectionsTabIndex));
        }
    }

    /// <summary>
    /// The tab visibility flags below are computed from function permissions on every read. No
    /// change notification is raised for them, so a binding sees the permission state at the moment
    /// it reads the property.
    /// </summary>
    public bool IsScreenSettingsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_ScreenSettings);

    public bool IsNutrientSelectionsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_NutrientSelections);

    public bool IsProductSelectionsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_ProductSelections);

    public bool IsParametersVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_Parameters);

    public bool IsReportsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_Reports);

    public bool IsExtraInformationOnTopVisible =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ProductionOrderTemplateEdit_Tab_ExtraInformationOnTop);

    /// <summary>
    /// Equations are shown only when both the Procision and the UseEquations features are present;
    /// either one alone keeps the tab hidden.
    /// </summary>
    public bool IsEquationsVisible =>
        Permissions.HasFeature(BestmixFeature.Procision) && Permissions.HasFeature(BestmixFeature.UseEquations);

    /// <summary>
    /// True only when the entity's optimization type name equals the Target type name. With no
    /// Entity, the null-conditional yields null, which differs from the name, so the result is
    /// false. The optimization type callback raises a change for this property so that the Allowed
    /// deviation field updates.
    /// </summary>
    public bool ShowAllowedDeviation => Entity?.OptimizationTypeName == BestmixFormulaOptimizationType.Target.Name;

    #endregion

    #region Entity Properties

    private NorrorelFormContext<RecipeTemplate> productsDefaultsFormContext;

    public NorrorelFormContext<RecipeTemplate> ProductsDefaultsFormContext
    {
        get => productsDefaultsFormContext;
        set
        {
            if (Equals(productsDefaultsFormContext, value))
            {
                return;
            }

            productsDefaultsFormContext = value;
            OnPropertyChanged(nameof(ProductsDefaultsFormContext));
        }
    }

    /// <summary>
    /// Layout settings for the reports control. Only OnInitialized assigns this, through the
    /// private setter.
    /// </summary>
    private ControlUserSetting? reportsLayoutControlUserSettings;

    public ControlUserSetting? ReportsLayoutControlUserSettings
    {
        get => reportsLayoutControlUserSettings;
        private set
        {
            if (Equals(reportsLayoutControlUserSettings, value))
            {
                return;
            }

            reportsLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(ReportsLayoutControlUserSettings));
        }
    }

    /// <summary>
    /// Per-user settings for the field configuration grid. They are loaded in OnInitialized and
    /// handed to the grid builder in CreateScreenSettingsTab, so they must exist before
    /// OnAfterEntityOpened runs.
    /// </summary>
    private ControlUserSetting? fieldConfigurationsGridUserSettings;

    public ControlUserSetting? FieldConfigurationsGridUserSettings
    {
        get => fieldConfigurationsGridUserSettings;
        private set
        {
            if (Equals(fieldConfigurationsGridUserSettings, value))
            {
                return;
            }

            fieldConfigurationsGridUserSettings = value;
            OnPropertyChanged(nameof(FieldConfigurationsGridUserSettings));
        }
    }

    /// <summary>
    /// Per-user settings for the tabs grid, passed to CreateTabsGridContext when the settings tab
    /// is built.
    /// </summary>
    private ControlUserSetting? tabsGridUserSettings;

    public ControlUserSetting? TabsGridUserSettings
    {
        get => tabsGridUserSettings;
        private set
        {
            if (Equals(tabsGridUserSettings, value))
            {
                return;
            }

            tabsGridUserSettings = value;
            OnPropertyChanged(nameof(TabsGridUserSettings));
        }
    }

    /// <summary>
    /// Per-user settings for the material composition columns grid. The user setting key uses an
    /// ingredient name, but the value feeds CompositionMaterialColumnsGridContext.
    /// </summary>
    private ControlUserSetting? compositionIngredientColumnsGridUserSettings;

    public ControlUserSetting? CompositionIngredientColumnsGridUserSettings
    {
        get => compositionIngredientColumnsGridUserSettings;
        private set
        {
            if (Equals(compositionIngredientColumnsGridUserSettings, value))
            {
                return;
            }

            compositionIngredientColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(CompositionIngredientColumnsGridUserSettings));
        }
    }

    /// <summary>
    /// Per-user settings for the lot composition columns grid, used when
    /// CompositionLotColumnsGridContext is created.
    /// </summary>
    private ControlUserSetting? compositionLotColumnsGridUserSettings;

    public ControlUserSetting? CompositionLotColumnsGridUserSettings
    {
        get => compositionLotColumnsGridUserSettings;
        private set
        {
            if (Equals(compositionLotColumnsGridUserSettings, value))
            {
                return;
            }

            compositionLotColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(CompositionLotColumnsGridUserSettings));
        }
    }

    /// <summary>
    /// Per-user settings for the analysis columns grid, passed to CreateAnalysisColumnsGridContext.
    /// </summary>
    private ControlUserSetting? analysisColumnsGridUserSettings;

    public ControlUserSetting? AnalysisColumnsGridUserSettings
    {
        get => analysisColumnsGridUserSettings;
        private set
        {
            if (Equals(analysisColumnsGridUserSettings, value))
            {
                return;
            }

            analysisColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(AnalysisColumnsGridUserSettings));
        }
    }

    #endregion

    #region FormContexts

    /// <summary>
    /// Form for the General tab, built by CreateGeneralSettingsFormContext. GetFieldsOnTab and
    /// GetFieldsOnSubTab read its bound fields to attach validation errors to the General tab.
    /// </summary>
    private NorrorelFormContext<ProductionOrderTemplate> generalSettingsFormContext;

    public NorrorelFormContext<ProductionOrderTemplate> GeneralSettingsFormContext
    {
        get => generalSettingsFormContext;
        set
        {
            if (Equals(generalSettingsFormContext, value))
            {
                return;
            }

            generalSettingsFormContext = value;
            OnPropertyChanged(nameof(GeneralSettingsFormContext));
        }
    }

    /// <summary>
    /// Form for the equation fields. It is built after the general form and is read by tab
    /// validation for General sub-tab 2.
    /// </summary>
    private NorrorelFormContext<ProductionOrderTemplate> equationsFormContext;

    public NorrorelFormContext<ProductionOrderTemplate> EquationsFormContext
    {
        get => equationsFormContext;
        set
        {
            if (Equals(equationsFormContext, value))
            {
                return;
            }

            equationsFormContext = value;
            OnPropertyChanged(nameof(EquationsFormContext));
        }
    }

    #endregion

    #region GridContexts

    /// <summary>
    /// Grid of form property rows from the template's FormPropertyScreenSettings. Its visibility
    /// and mandatory checkboxes are the flags that SetSelectRows and SetSelectColumns switch.
    /// </summary>
    private NorrorelGridContext<FormPropertySettingRow> fieldConfigurationScreenSettingsGridContext;

    public NorrorelGridContext<FormPropertySettingRow> FieldConfigurationScreenSettingsGridContext
    {
        get => fieldConfigurationScreenSettingsGridContext;
        set
        {
            if (Equals(fieldConfigurationScreenSettingsGridContext, value))
            {
                return;
            }

            fieldConfigurationScreenSettingsGridContext = value;
            OnPropertyChanged(nameof(FieldConfigurationScreenSettingsGridContext));
        }
    }

    /// <summary>
    /// Grid over the template's material composition column settings. The row and column commands
    /// toggle only IsVisible on its rows.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> compositionMaterialColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> CompositionMaterialColumnsGridContext
    {
        get => compositionMaterialColumnsGridContext;
        set
        {
            if (Equals(compositionMaterialColumnsGridContext, value))
            {
                return;
            }

            compositionMaterialColumnsGridContext = value;
            OnPropertyChanged(nameof(CompositionMaterialColumnsGridContext));
        }
    }

    /// <summary>
    /// Grid over the template's lot composition column settings. It is handled the same way as the
    /// material grid.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> compositionLotColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> CompositionLotColumnsGridContext
    {
        get => compositionLotColumnsGridContext;
        set
        {
            if (Equals(compositionLotColumnsGridContext, value))
            {
                return;
            }

            compositionLotColumnsGridContext = value;
            OnPropertyChanged(nameof(CompositionLotColumnsGridContext));
        }
    }

    /// <summary>
    /// Grid over analysis column settings. Unlike the composition grids, it has three toggleable
    /// flags: IsVisible, IsVisibleBasis and IsVisibleConcentrate.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> analysisColumnsGridContext;

    public NorrorelGridContext<GridColumnSettingRow> AnalysisColumnsGridContext
    {
        get => analysisColumnsGridContext;
        set
        {
            if (Equals(analysisColumnsGridContext, value))
            {
                return;
            }

            analysisColumnsGridContext = value;
            OnPropertyChanged(nameof(AnalysisColumnsGridContext));
        }
    }

    /// <summary>
    /// Grid over the template's tab settings. Rows flagged IsReadOnly are skipped by both the row
    /// and the column commands.
    /// </summary>
    private NorrorelGridContext<TabSettingRow> tabsGridContext;

    public NorrorelGridContext<TabSettingRow> TabsGridContext
    {
        get => tabsGridContext;
        set
        {
            if (Equals(tabsGridContext, value))
            {
                return;
            }

            tabsGridContext = value;
            OnPropertyChanged(nameof(TabsGridContext));
        }
    }

    #endregion

    #endregion

    #region DataLoad

    /// <summary>
    /// Runs before the entity is opened. An existing template starts on the Settings tab and a new
    /// one on the General tab. It loads every grid and layout user setting that the later tab
    /// builders depend on.
    /// </summary>
    public override async Task OnInitialized()
    {
        // Base initialization runs first, so inherited state such as IsNewlyCreatedEntity and
        // UserSettingsService is ready before it is used below.
        await base.OnInitialized();

        // Load FE Settings
        SelectedTabIndex = !IsNewlyCreatedEntity ? TabIndexSettings : TabIndexGeneral;
        // Always starts the nutrient selections area at its first inner tab, whatever was selected
        // last time.
        SelectedNutrientSelectionsTabIndex = 0;
        // Each setting is fetched or created by key. The reports key fetched here is the same key
        // passed again to ReportDefinitionSelectionValueViewModel.Build in
        // CreateReportDefinitionSelectionFormContext.
        ReportsLayoutControlUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_ReportsLayoutControl);

        FieldConfigurationsGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_FieldConfigurationsGrid);
        TabsGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_TabsGrid);
        CompositionIngredientColumnsGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_CompositionIngredientColumnsGrid);
        CompositionLotColumnsGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_CompositionLotColumnsGrid);
        AnalysisColumnsGridUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .ProductionOrderTemplate_Edit_AnalysisColumnsGrid);
    }

    /// <summary>
    /// Builds all tab content once the entity is loaded. CreateGeneralTab is awaited first because
    /// it fetches lookup lists. The remaining builders are synchronous. CreateScreenSettingsTab
    /// calls SetLeadingWeight and then resets the pending-changes checkpoint, so the quantity
    /// overrides it applies are part of the baseline.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        await CreateGeneralTab();
        CreateScreenSettingsTab();
        CreateNutrientSelectionTableGridContext();
        CreateNutrientSelectionGridContext();
        CreateProductSelectionsTab();
        CreateParameterSelectionGridContext();
        CreateReportDefinitionSelectionFormContext();

        CreateExtraInformationOnTopTab();

        // The validator is created last and receives this view model, so the forms and grids built
        // above already exist when it is constructed.
        Validator = new ProductionOrderTemplateValidator(this);
    }

    /// <summary>
    /// Pre-save hook. Returning false cancels the save. The single extra rule is that the
    /// BasalWeight leading weight needs the ParameterForBasal application setting to have a value.
    /// For example, with leading weight BasalWeight and no ParameterForBasal value, a message box
    /// is shown and false is returned. Any other combination falls through to the base checks.
    /// </summary>
    public override Task<bool> OnBeforeEntitySave()
    {
        // begin - if basal weight is selected then a basal weight parameter must be specified in BestMix settings
        if (ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.ParameterForBasal.Name)
                .Value == null
            && Entity.LeadingWeightName == BestmixProductionOrderLeadingWeight.BasalWeight.Name)
        {
            // Shows an Ok-only stop message titled with the Save label. The method does not wait
            // on its result before cancelling.
            DialogProvider.ShowMessageBox(this,
                BestmixToken.ErrMsg_NoBasalParameterSelected,
                NorrorelTranslateToken.UILabel_Save,
                MsgBoxButton.Ok,
                MsgBoxImage.Stop);

            // A completed task with false, so the caller sees the save refused without running the
            // base checks.
            return Task.FromResult(false);
        }

        // end - if basal weight is selected then a basal weight parameter must be specified in BestMix settings    

        return base.OnBeforeEntitySave();
    }

    #endregion

    /// <summary>
    /// After the base button bar is customized, it adds the four select and deselect buttons from
    /// GetSelectFunctions into the button group numbered 50.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
    }

    /// <summary>
    /// Adds a read-only, one-way Type field to the header form. It shows the translated token of
    /// the entity's DomainSubType, so the subtype is displayed but cannot be edited from here.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductionOrderTemplate> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue,
                displayWidth: DisplayWidth.Width300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding();
    }

    /// <summary>
    /// Builds a fresh collection of four buttons on each call: select and deselect for rows and for
    /// columns. Each pair shares one action with a true or false flag, and its can-execute check is
    /// CanSetSelectRows or CanSetSelectColumn. Each button also gets a HasAccessUpdate predicate.
    /// Because a new collection is returned each time, the button bar and every grid context menu
    /// get separate instances.
    /// </summary>
    private NorrorelMenuItemCollection GetSelectFunctions()
    {
        var functions = new NorrorelMenuItemCollection();

        functions.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow,
            BestmixImage.SelectRow,
            CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows),
            () => HasAccessUpdate,
            240));
        functions.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow,
            BestmixImage.DeselectRow,
            CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows),
            () => HasAccessUpdate,
            250));
        functions.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn,
            BestmixImage.SelectColumn,
            CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn),
            () => HasAccessUpdate,
            260));
        functions.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn,
            BestmixImage.DeselectColumn,
            CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn),
            () => HasAccessUpdate,
            270));

        return functions;
    }

    /// <summary>
    /// Applies the select or deselect flag to the selected rows of the grid shown in the Settings
    /// tab. On any other top-level tab, including Parameters, it does nothing. Each branch returns
    /// early when nothing is selected.
    /// </summary>
    public void SetSelectRows(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                {
                    return;
                }

                // Three independent flags per row, each guarded by its own lock. For example, a
                // row with IsMandatoryReadonly true and IsSettingDisabledForNew false keeps its
                // mandatory value but has Visible (New) set to the flag.
                FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
                {
                    // Select/Deselect the Mandatory checkbox
                    if (!s.IsMandatoryReadonly)
                    {
                        s.Setting.IsUserMandatory = select;
                    }

                    // Select/Deselect the Visible (New) checkbox
                    if (!s.IsSettingDisabledForNew)
                    {
                        s.Setting.IsVisibleNew = select;
                    }

                    // Select/Deselect the Visible (Edit) checkbox
                    if (!s.IsSettingDisabledForEdit)
                    {
                        s.Setting.IsVisibleEdit = select;
                    }
                });
            }
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                if (CompositionMaterialColumnsGridContext.SelectedItems.IsNullOrEmpty())
                {
                    return;
                }

                // Only IsVisible is set on composition rows; these settings have no other flag to
                // switch.
                CompositionMaterialColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                if (CompositionLotColumnsGridContext.SelectedItems.IsNullOrEmpty())
                {
                    return;
                }

                CompositionLotColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty())
                {
                    return;
                }

                // Row selection on the analysis grid touches only IsVisible. The basis and
                // concentrate flags change only through the column command.
                AnalysisColumnsGridContext.SelectedItems.ForEach(s => { s.Setting.IsVisible = select; });
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (TabsGridContext.SelectedItems.IsNullOrEmpty())
                {
                    return;
                }

                // Read-only tab rows are filtered out before the visibility flag is written, so
                // those tabs keep their current visibility.
                TabsGridContext.SelectedItems.Where(s => !s.IsReadOnly).ForEach(s => { s.Setting.IsVisible = select; });
            }
        }
    }

    /// <summary>
    /// Can-execute check for the row commands. It is true only on the Settings tab when the current
    /// settings grid exists and has at least one selected item. Each branch copies the property to
    /// a local before the null check and reads only that local. Any other tab or settings index
    /// gives false.
    /// </summary>
    public bool CanSetSelectRows()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                var fieldConfigurationScreenSettingsGridContext = FieldConfigurationScreenSettingsGridContext;
                if (fieldConfigurationScreenSettingsGridContext is null)
                {
                    return false;
                }

                return !fieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty();
            }
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                var compositionMaterialColumnsGridContext = CompositionMaterialColumnsGridContext;
                if (compositionMaterialColumnsGridContext is null)
                {
                    return false;
                }

                return !compositionMaterialColumnsGridContext.SelectedItems.IsNullOrEmpty();
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                var compositionLotColumnsGridContext = CompositionLotColumnsGridContext;
                if (compositionLotColumnsGridContext is null)
                {
                    return false;
                }

                return !compositionLotColumnsGridContext.SelectedItems.IsNullOrEmpty();
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                var analysisColumnsGridContext = AnalysisColumnsGridContext;
                if (analysisColumnsGridContext is null)
                {
                    return false;
                }

                return !analysisColumnsGridContext.SelectedItems.IsNullOrEmpty();
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                var tabsGridContext = TabsGridContext;
                if (tabsGridContext is null)
                {
                    return false;
                }

                return !tabsGridContext.SelectedItems.IsNullOrEmpty();
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the flag to one column across all rows currently visible in the grid, not just the
    /// selected rows. The column is identified by the selected column's HeaderTokenName. A header
    /// that matches no case leaves everything unchanged. On the Parameters tab, the work is handed
    /// to the parameter selection view model.
    /// </summary>
    public void SetSelectColumns(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                // Without a selected column there is nothing to target, so it returns before
                // gathering rows.
                if (FieldConfigurationScreenSettingsGridContext.SelectedColumn is null)
                {
                    return;
                }

                // VisibleItems is narrowed with OfType to the row type, so rows hidden by
                // filtering and items of other types are not changed.
                var visibleRows = FieldConfigurationScreenSettingsGridContext?.VisibleItems()?.OfType<FormPropertySettingRow>();

                if (visibleRows.IsNullOrEmpty())
                {
                    return;
                }

                // Chooses the flag from the column header token. Each case respects its own
                // read-only flag on the row.
                switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                {
                    // The Create New column sets IsVisibleNew, skipping rows whose setting is
                    // read-only for new.
                    case "Field_AvailableCreateNewForm":
                        visibleRows.ForEach(s =>
                        {
                            if (!s.IsSettingReadOnlyForNew)
                            {
                                s.Setting.IsVisibleNew = select;
                            }
                        });
                        break;
                    // The Edit form column sets IsVisibleEdit, skipping rows read-only for edit.
                    case "Field_AvailableEditForm":
                        visibleRows.ForEach(s =>
                        {
                            if (!s.IsSettingReadOnlyForEdit)
                            {
                                s.Setting.IsVisibleEdit = select;
                            }
                        });
                        break;
                    // Sets IsUserMandatory on rows that are not locked. Deselecting only clears
                    // the mandatory flag and leaves visibility as it was.
                    case "Field_Mandatory":
                        visibleRows.ForEach(s =>
                        {
                            if (!s.IsMandatoryReadonly)
                            {
                                s.Setting.IsUserMandatory = select;

                                // Also ensure that mandatory is always available for new and edit
                                if (select)
                                {
                                    // When selecting, each visibility flag becomes true unless the
                                    // key setting marks that availability Disabled. For example,
                                    // AvailabilityForNew Disabled with AvailabilityForEdit Enabled
                                    // gives IsVisibleNew false and IsVisibleEdit true.
                                    s.Setting.IsVisibleNew = s.KeySetting.AvailabilityForNew !=
                                        Bestmix.Domain.Attributes.AvailabilitySetting.Disabled;
                                    s.Setting.IsVisibleEdit = s.KeySetting.AvailabilityForEdit !=
                                        Bestmix.Domain.Attributes.AvailabilitySetting.Disabled;
                                }
                            }
                        });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                if (CompositionMaterialColumnsGridContext.SelectedColumn is null)
                {
                    return;
                }
                var visibleRows = CompositionMaterialColumnsGridContext?.VisibleItems()?.OfType<GridColumnSettingRow>();

                if (visibleRows.IsNullOrEmpty())
                {
                    return;
                }

                // Material composition rows have only the Available column; a selection on any
                // other column changes nothing.
                if (CompositionMaterialColumnsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    visibleRows.ForEach(s => { s.Setting.IsVisible = select; });
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                if (CompositionLotColumnsGridContext.SelectedColumn is null)
                {
                    return;
                }
                var visibleRows = CompositionLotColumnsGridContext?.VisibleItems()?.OfType<GridColumnSettingRow>();

                if (visibleRows.IsNullOrEmpty())
                {
                    return;
                }

                // The lot grid follows the same rule: only the Available column is acted on.
                if (CompositionLotColumnsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    visibleRows.ForEach(s => { s.Setting.IsVisible = select; });
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisColumnsGridContext.SelectedColumn is null)
                {
                    return;
                }
                var visibleRows = AnalysisColumnsGridContext?.VisibleItems()?.OfType<GridColumnSettingRow>();

                if (visibleRows.IsNullOrEmpty())
                {
                    return;
                }

                // Each of the three analysis headers maps to its own flag. For example, choosing
                // Available Basis sets IsVisibleBasis on every visible row and leaves IsVisible
                // and IsVisibleConcentrate untouched.
                switch (AnalysisColumnsGridContext.SelectedColumn.HeaderTokenName)
                {
                    case "Field_Available":
                        visibleRows.ForEach(s => { s.Setting.IsVisible = select; });
                        break;
                    case "Field_AvailableBasis":
                        visibleRows.ForEach(s => { s.Setting.IsVisibleBasis = select; });
                        break;
                    case "Field_AvailableConcentrate":
                        visibleRows.ForEach(s => { s.Setting.IsVisibleConcentrate = select; });
                        break;
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (TabsGridContext.SelectedColumn is null)
                {
                    return;
                }

                var visibleRows = TabsGridContext?.VisibleItems()?.OfType<TabSettingRow>();

                if (visibleRows.IsNullOrEmpty())
                {
                    return;
                }

                if (TabsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
                {
                    // Read-only tab rows are excluded here as well, matching the row command.
                    visibleRows.Where(s => !s.IsReadOnly).ForEach(s => { s.Setting.IsVisible = select; });
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameterSelection)
        {
            // The parameter selection view model applies column selection to its own grid.
            ParameterSelectionValueViewModel.SetSelectColumns(select);
        }
    }

    /// <summary>
    /// Can-execute check for the column commands. It needs a selected column whose FieldType is
    /// PropertySettings; a column of any other field type disables both column buttons. The
    /// Parameters tab uses the child view model's grid, and every other tab or settings index
    /// returns false.
    /// </summary>
    public bool CanSetSelectColumn()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                return FieldConfigurationScreenSettingsGridContext?.SelectedColumn is not null
                    && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType
                        == NorrorelGridFieldType.PropertySettings;
            }
            else if (SelectedSettingsTabIndex == TabIndexMaterialCompositionSettings)
            {
                return CompositionMaterialColumnsGridContext?.SelectedColumn is not null
                    && CompositionMaterialColumnsGridContext.SelectedColumn.FieldType
                        == NorrorelGridFieldType.PropertySettings;
            }
            else if (SelectedSettingsTabIndex == TabIndexLotCompositionSettings)
            {
                return CompositionLotColumnsGridContext?.SelectedColumn is not null
                    && CompositionLotColumnsGridContext.SelectedColumn.FieldType
                        == NorrorelGridFieldType.PropertySettings;
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                return AnalysisColumnsGridContext?.SelectedColumn is not null
                    && AnalysisColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.PropertySettings;
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                return TabsGridContext?.SelectedColumn is not null
                    && TabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.PropertySettings;
            }
        }
        else if (SelectedTabIndex == TabIndexParameterSelection)
        {
            // Same PropertySettings rule, applied to the parameter selection values grid.
            return ParameterSelectionValueViewModel.ParameterSelectionValuesContext?.SelectedColumn is not null
                && ParameterSelectionValueViewModel.ParameterSelectionValuesContext.SelectedColumn.FieldType ==
                NorrorelGridFieldType.PropertySettings;
        }
        return false;
    }

    #region Extra Information on Top

    /// <summary>
    /// Creates the extra-information view model with one user setting key per grid and wizard
    /// window. Constraint types come from FormulaNutrientConstraintHelper.GetAllNonConcentrate. It
    /// is registered as an edit part before being exposed through
    /// HasExtraInformationValuesViewModel.
    /// </summary>
    private void CreateExtraInformationOnTopTab()
    {
        var extraInformationValuesViewModel = new HasExtraInformationValuesViewModel<ProductionOrderTemplate>(
            new ExtraInformationSequenceRowFactory())
        {
            ExtraGeneralParameterInformationGridSettingKey =
                UserSettingKey.ProductionOrderTemplate_Edit_ExtraGeneralParameterInformationGrid,
            ExtraParameterInformationGridSettingKey =
                UserSettingKey.ProductionOrderTemplate_Edit_ExtraParameterInformationGrid,
            ExtraInformationSequenceGridSettingKey =
                UserSettingKey.ProductionOrderTemplate_Edit_ExtraInformationSequenceGrid,
            ExtraNutrientInformationGridSettingKey =
                UserSettingKey.ProductionOrderTemplate_Edit_ExtraNutrientInformationGrid,
            AddNutrientWizardSettingKey = UserSettingKey.ProductionOrderTemplate_ExtraNutrientInfo_Wizard_Window,
            AddParameterWizardSettingKey = UserSettingKey.ProductionOrderTemplate_ExtraParameterInfo_Wizard_Window,
            PossibleConstraintTypes = FormulaNutrientConstraintHelper.GetAllNonConcentrate()
        };
        // Registers the child with the inherited AddEditViewModelParts, using a one-element
        // collection expression.
        AddEditViewModelParts([extraInformationValuesViewModel]);
        HasExtraInformationValuesViewModel = extraInformationValuesViewModel;
    }

    #endregion

    #region Settings

    /// <summary>
    /// Builds the five settings grids. Each wraps one collection from Entity.TemplateSettings
    /// together with its per-user layout. The generic key type picks which production order field,
    /// composition, analysis or tab keys the grid covers. Every grid gets its own select-function
    /// context menu.
    /// </summary>
    private void CreateScreenSettingsTab()
    {
        FieldConfigurationScreenSettingsGridContext =
            TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<
                ProductionOrderFormFieldKey>(
                Entity.TemplateSettings.FormPropertyScreenSettings,
                FieldConfigurationsGridUserSettings,
                Permissions,
                BestmixDomainType.ProductionOrder,
                Entity.DomainSubType,
                true);
        // The context menu exposes the same four select and deselect actions as the button bar,
        // through a separate collection instance.
        FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();

        CompositionMaterialColumnsGridContext =
            TemplateSettingsHelper.CreateCompositionColumnsGridContext<ProductionOrderMaterialCompositionGridFieldKey
            >(
                Entity.TemplateSettings.CompositionMaterialGridSettings,
                CompositionIngredientColumnsGridUserSettings,
                Permissions);
        CompositionMaterialColumnsGridContext.ContextMenuItems = GetSelectFunctions();

        CompositionLotColumnsGridContext =
            TemplateSettingsHelper.CreateCompositionColumnsGridContext<ProductionOrderLotCompositionGridFieldKey>(
                Entity.TemplateSettings.CompositionLotGridSettings,
                CompositionLotColumnsGridUserSettings,
                Permissions);
        CompositionLotColumnsGridContext.ContextMenuItems = GetSelectFunctions();

        // The analysis builder receives the settings and the user layout, but no permissions
        // object.
        AnalysisColumnsGridContext =
            TemplateSettingsHelper.CreateAnalysisColumnsGridContext<ProductionOrderAnalysisGridFieldKey>(
                Entity.TemplateSettings.AnalysisGridSettings,
                AnalysisColumnsGridUserSettings);
        AnalysisColumnsGridContext.ContextMenuItems = GetSelectFunctions();

        // The tabs grid is keyed by ProductionOrderTabKey and checked against permissions like the
        // field and composition grids.
        TabsGridContext =
            TemplateSettingsHelper.CreateTabsGridContext<ProductionOrderTabKey>(
                Entity.TemplateSettings.TabSettings,
                TabsGridUserSettings,
                Permissions);
        TabsGridContext.ContextMenuItems = GetSelectFunctions();

        // Reapplies the current leading weight's rules to the net and ingoing quantity settings
        // before the checkpoint reset below, so these adjustments are not seen as user edits.
        SetLeadingWeight(Entity.LeadingWeight);

        // Add a checkpoint for the screen settings to avoid persisting the screen settings when not effectively changed.
        ApiClient.ResetPendingChangesCheckpoint(Entity);
    }

    #endregion

    #region General Tab

    /// <summary>
    /// Builds the two General tab forms one after the other. Each form's lookups are fetched inside
    /// its own builder.
    /// </summary>
    private async Task CreateGeneralTab()
    {
        GeneralSettingsFormContext = await CreateGeneralSettingsFormContext();
        EquationsFormContext = await CreateEquationsFormContext();
    }

    /// <summary>
    /// Builds the General tab form. The three list requests start before any field is added, so
    /// they run concurrently, and each is awaited only when its lookup field needs the result. Some
    /// fields appear only for certain entity subtypes, so the field set depends on
    /// DomainSubTypeName.
    /// </summary>
    private async Task<NorrorelFormContext<ProductionOrderTemplate>> CreateGeneralSettingsFormContext()
    {
        var getAllProductionLinesTask = ApiClient.GetListObjects<ListProductionLine>();
        var getAllIngredientPriceListsTask = ApiClient.GetListObjects<ListIngredientPricelist>();
        var configurationsTask = ApiClient.GetListObjects<ListConfiguration>(
            ApiFilter.ForField(nameof(ListConfiguration.IsPublic), true));

        // The form context is created with this view model as its owner.
        NorrorelFormContext<ProductionOrderTemplate> ctx = new(this);

        // Production line lookup over every production line, with no filter.
        ctx.AddFieldForeignKeyLookup(this,
            this,
            BestmixToken.Field_ProductionLine,
            x => x.ProductionLine,
            await getAllProductionLinesTask);

        // Price list lookup limited by a filter to entries whose CustomerId equals -1, shown at
        // width 600.
        ctx.AddFieldForeignKeyLookup(this,
                this,
                BestmixToken.Field_Pricelist,
                x => x.IngredientPricelist,
                await getAllIngredientPriceListsTask,
                new NorrorelFilter<ListIngredientPricelist>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1))
            .WithDisplayWidth(DisplayWidth.Width600);

        // The request above fetches only public configurations. This lookup further narrows them
        // to the ApproveProductionOrders composed type.
        ctx.AddFieldForeignKeyLookup(this,
            this,
            BestmixToken.Field_ApproveConfiguration,
            x => x.ApproveConfiguration,
            await configurationsTask,
            new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName,
                NorrorelFilterOperator.Equals,
                BestmixConfigurationComposedType.ApproveProductionOrders.Name));

        // Composition view is offered only for the MainLevelOptimization subtype. Its change is
        // routed to the SetCompositionView API function rather than to a local callback.
        if (Entity.DomainSubTypeName == BestmixProductionOrderSubType.MainLevelOptimization.Name)
        {
            ctx.AddFieldEnumLookup(this,
                BestmixToken.Field_CompositionView,
                x => x.CompositionViewName,
                BestmixProductionOrderCompositionView.GetAll(),
                ApiFunction.SetCompositionView);
        }

        // Tolerance is bound to the Visual property, shown with two decimals and a percent suffix.
        ctx.AddFieldNumeric(BestmixToken.Field_ToleranceOnTotalQuantity,
                x => x.ToleranceOnTotalQuantityVisual,
                DisplayWidth.Width150)
            .WithNumberOfDecimals(2)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        ctx.AddFieldCheckBox(BestmixToken.Field_AssignProductVersionManually,
            x => x.AssignProductVersionManually);

        ctx.AddFieldCheckBox(BestmixToken.Field_UseProductCompositionAsConstraints,
            x => x.UseProductCompositionAsConstraints);

        // Only optimization types allowed for production orders are offered in the lookup.
        List<BestmixFormulaOptimizationType> possibleOptimizationTypesForProductionOrders =
            BestmixFormulaOptimizationType.GetForProductionOrder();

        // No API function is attached. The callback stores the choice and then raises
        // ShowAllowedDeviation, so the Allowed deviation field reappears or hides at once.
        ctx.AddFieldEnumLookup(this,
            BestmixToken.Field_OptimizationType,
            x => x.OptimizationTypeName,
            possibleOptimizationTypesForProductionOrders,
            NorrorelApiFunction.Nothing,
            async (BestmixFormulaOptimizationType key) =>
            {
                await SetOptimizationType(key);
                // Raised after SetOptimizationType has stored the name, so a reader of
                // ShowAllowedDeviation already sees the new type.
                NotifyOfPropertyChange(nameof(ShowAllowedDeviation));
            });

        // The parameter constraints option exists only for the AllLevelsOptimization subtype, and
        // changes go through SetProductionParameterConstraintsInInclude.
        if (Entity.DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name)
        {
            ctx.AddFieldEnumLookup(this,
                BestmixToken.Field_ProductionParameterConstraintsInInclude,
                x => x.ProductionParameterConstraintsInIncludeName,
                BestmixProductionParameterConstraintsInInclude.GetAll(),
                NorrorelApiFunction.Nothing,
                SetProductionParameterConstraintsInInclude);
        }

        // Same subtype check as above. The leading weight field is therefore also limited to
        // AllLevelsOptimization, and its changes run SetLeadingWeight with its quantity override
        // rules.
        if (Entity.DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name)
        {
            ctx.AddFieldEnumLookup(this,
                BestmixToken.Field_LeadingWeightInProductionOrder,
                x => x.LeadingWeightName,
                BestmixProductionOrderLeadingWeight.GetAll(),
                NorrorelApiFunction.Nothing,
                SetLeadingWeight);
        }

        // Allowed deviation is indented by 25 and shown with two decimals and a percent suffix. It
        // is visible only while ShowAllowedDeviation is true, and edits go through
        // SetAllowedDeviation.
        ctx.AddFieldNumeric(BestmixToken.Field_AllowedDeviation,
                x => x.VisualAllowedDeviation,
                DisplayWidth.Width150,
                SetAllowedDeviation)
            .WithIndentation(25)
            .WithNumberOfDecimals(2)
            .WithDynamicIsVisible(() => ShowAllowedDeviation)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        // A delegate, so the form reads whatever Entity is at the time it asks, not the instance
        // present when the form was built.
        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    /// <summary>
    /// Stores only the type name. The awaited completed task keeps the async signature expected by
    /// the lookup callback.
    /// </summary>
    private async Task SetOptimizationType(BestmixFormulaOptimizationType optimizationType)
    {
        Entity.OptimizationTypeName = optimizationType.Name;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Stores the leading weight name and then adjusts the net and ingoing quantity field settings
    /// to match. Both attribute settings are cast to OverridableFormFieldSettingAttribute, so a
    /// setting of another type would throw InvalidCastException. Leading weight names other than
    /// the two handled cases change only the stored name.
    /// </summary>
    private Task SetLeadingWeight(BestmixProductionOrderLeadingWeight leadingWeight)
    {
        Entity.LeadingWeightName = leadingWeight.Name;

        var ingoingQuantitySetting = (OverridableFormFieldSettingAttribute)ProductionOrderFormFieldKey.IngoingQuantity
            .GetFormFieldSetting(
                BestmixDomainType.ProductionOrder,
                Entity.DomainSubType);
        var netQuantitySetting = (OverridableFormFieldSettingAttribute)ProductionOrderFormFieldKey.NetQuantity
            .GetFormFieldSetting(
                BestmixDomainType.ProductionOrder,
                Entity.DomainSubType);
        // The template's own screen setting for the net quantity field, found by its domain key.
        // Both branches update it together with the attribute.
        var netQuantityFormPropertySetting = Entity.TemplateSettings.FormPropertyScreenSettings
            .GetByDomainKey(OverwritableObject.CreateDomainKey(ProductionOrderFormFieldKey.NetQuantity.Name));

        switch (leadingWeight.Name)
        {
            // Basal weight: net quantity is available for new and edit but never mandatory, and
            // ingoing quantity is not mandatory either. The user-mandatory flag is cleared on both
            // template screen settings.
            case nameof(BestmixProductionOrderLeadingWeight.BasalWeight):
                netQuantitySetting.OverrideMandatory = MandatorySetting.Disabled;
                netQuantitySetting.OverrideAvailabilityForNew = netQuantitySetting.OverrideAvailabilityForEdit =
                    AvailabilitySetting.Enabled;
                netQuantityFormPropertySetting.IsUserMandatory = false;
                ingoingQuantitySetting.OverrideMandatory = MandatorySetting.Disabled;
                Entity.TemplateSettings.FormPropertyScreenSettings.GetByDomainKey(
                        OverwritableObject.CreateDomainKey(ProductionOrderFormFieldKey.IngoingQuantity.Name))
                    .IsUserMandatory = false;
                break;
            // Ingoing weight: the net quantity availability overrides are set to Disabled, while
            // its template flags for visible new, visible edit and user mandatory are all set
            // true. Ingoing quantity becomes mandatory.
            case nameof(BestmixProductionOrderLeadingWeight.IngoingWeight):
                netQuantitySetting.OverrideAvailabilityForNew = netQuantitySetting.OverrideAvailabilityForEdit =
                    AvailabilitySetting.Disabled;
                netQuantityFormPropertySetting.IsVisibleNew = netQuantityFormPropertySetting.IsVisibleEdit =
                    netQuantityFormPropertySetting.IsUserMandatory = true;
                ingoingQuantitySetting.OverrideMandatory = MandatorySetting.Enabled;
                break;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores only the selected option's name; no other setting depends on it here.
    /// </summary>
    private Task SetProductionParameterConstraintsInInclude(
        BestmixProductionParameterConstraintsInInclude productionParameterConstraintsInInclude)
    {
        Entity.ProductionParameterConstraintsInIncludeName = productionParameterConstraintsInInclude.Name;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Public setter used by the Allowed deviation field. The nullable value is written as-is, so
    /// clearing the field stores null.
    /// </summary>
    public async Task SetAllowedDeviation(double? arg)
    {
        Entity.VisualAllowedDeviation = arg;
        await Task.CompletedTask;
    }

    #endregion

    #region Equations Tab

    /// <summary>
    /// Builds the equations form. Equations are fetched with a filter that keeps only the
    /// ProductionOrderEquation subtype, so equations of other types cannot be chosen.
    /// </summary>
    private async Task<NorrorelFormContext<ProductionOrderTemplate>> CreateEquationsFormContext()
    {
        NorrorelFormContext<ProductionOrderTemplate> ctx = new(this);

        var equationList = await ApiClient.GetListObjects<ListEquation>(
            new ApiFilter
            {
                {
                    nameof(ListEquation.DomainSubTypeName),
                    BestmixEquationType.ProductionOrderEquation.Name
                }
            });

        ctx.AddFieldForeignKeyLookup(this,
            this,
            BestmixToken.Field_Equation,
            x => x.Equation,
            equationList);

        // The trigger callback writes the chosen value straight into ExecuteEquationTriggerName
        // and completes synchronously.
        ctx.AddFieldEnumLookup(BestmixToken.Field_ExecuteEquationUponOptimization,
            x => x.ExecuteEquationTriggerName,
            ProcisionExecuteEquationTrigger.GetAll(),
            x =>
            {
                Entity.ExecuteEquationTriggerName = x;
                return Task.CompletedTask;
            },
            DisplayWidth.Width300);

        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    #endregion

    #region ParameterSelection Tab

    /// <summary>
    /// Backing field for the parameter selection child view model.
    /// </summary>
    private ParameterSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        parameterSelectionValueViewModel;

    /// <summary>
    /// Child view model for the Parameters tab. SetSelectColumns and CanSetSelectColumn delegate to
    /// it on that tab, and Dispose releases it.
    /// </summary>
    public ParameterSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        ParameterSelectionValueViewModel
    {
        get => parameterSelectionValueViewModel;
        set
        {
            if (Equals(parameterSelectionValueViewModel, value))
            {
                return;
            }

            parameterSelectionValueViewModel = value;
            OnPropertyChanged(nameof(ParameterSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built with this view model as owner, a grid user setting key, and the
    /// ProductionOrderTemplate origin value.
    /// </summary>
    private void CreateParameterSelectionGridContext()
    {
        ParameterSelectionValueViewModel = ParameterSelectionValueViewModel<ProductionOrderTemplateEditViewModel>.Build(
            this,
            UserSettingKey.IngredientTemplate_Edit_ParameterSelectionGrid,
            ParameterSelectionValueViewModel<ProductionOrderTemplateEditViewModel>.ViewModelOrigin
                .ProductionOrderTemplate);
    }

    #endregion

    #region ExtraInformationOnTop Tab / HasExtraInformationValuesViewModel

    /// <summary>
    /// Backing field for the extra-information child, typed by its interface.
    /// </summary>
    private IHasExtraInformationValuesViewModel hasExtraInformationValuesViewModel;

    /// <summary>
    /// Assigned only by CreateExtraInformationOnTopTab through the private setter.
    /// </summary>
    public IHasExtraInformationValuesViewModel HasExtraInformationValuesViewModel
    {
        get => hasExtraInformationValuesViewModel;
        private set
        {
            if (Equals(hasExtraInformationValuesViewModel, value))
            {
                return;
            }

            hasExtraInformationValuesViewModel = value;
            OnPropertyChanged(nameof(HasExtraInformationValuesViewModel));
        }
    }

    #endregion

    #region NST Tab

    /// <summary>
    /// Backing field for the nutrient selection table child view model.
    /// </summary>
    private NutrientSelectionTableSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        nutrientSelectionTableSelectionValueViewModel;

    /// <summary>
    /// Child view model for the nutrient selection table tab, released in Dispose.
    /// </summary>
    public NutrientSelectionTableSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        NutrientSelectionTableSelectionValueViewModel
    {
        get => nutrientSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(nutrientSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            nutrientSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged(nameof(NutrientSelectionTableSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built with two user setting keys, one for the main grid and one for the per-folder grid.
    /// </summary>
    private void CreateNutrientSelectionTableGridContext()
    {
        NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel<
            ProductionOrderTemplateEditViewModel>.Build(
            this,
            UserSettingKey.ProductMasterTemplate_Edit_ExtraNutrientInformationGrid,
            UserSettingKey.ProductMasterTemplate_Edit_ExtraNutrientInformationPerFolderGrid);
    }

    #endregion

    #region NutrientSelectionFormulation Tab

    /// <summary>
    /// Backing field for the nutrient selection child view model.
    /// </summary>
    private NutrientSelectionValueViewModel<ProductionOrderTemplateEditViewModel, ProductionOrderTemplate>
        nutrientSelectionValueViewModel;

    /// <summary>
    /// Nutrient selection child, typed over both this view model and the template entity.
    /// </summary>
    public NutrientSelectionValueViewModel<ProductionOrderTemplateEditViewModel, ProductionOrderTemplate>
        NutrientSelectionValueViewModel
    {
        get => nutrientSelectionValueViewModel;
        set
        {
            if (Equals(nutrientSelectionValueViewModel, value))
            {
                return;
            }

            nutrientSelectionValueViewModel = value;
            OnPropertyChanged(nameof(NutrientSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Unlike the other child builders, this one is also given Entity, the instance loaded when
    /// OnAfterEntityOpened runs.
    /// </summary>
    private void CreateNutrientSelectionGridContext()
    {
        NutrientSelectionValueViewModel = NutrientSelectionValueViewModel<ProductionOrderTemplateEditViewModel,
                ProductionOrderTemplate>
            .Build(this,
                Entity,
                UserSettingKey.RecipeTemplate_Edit_NutrientSelectionSelectionGrid);
    }

    #endregion

    #region Product Selections Tab

    /// <summary>
    /// Backing field for the product selections child view model.
    /// </summary>
    private ProductSelectionsViewModel<ProductionOrderTemplateEditViewModel, ProductionOrderTemplate>
        productSelectionsViewModel;

    /// <summary>
    /// Product selections child, released in Dispose.
    /// </summary>
    public ProductSelectionsViewModel<ProductionOrderTemplateEditViewModel, ProductionOrderTemplate>
        ProductSelectionsViewModel
    {
        get => productSelectionsViewModel;
        set
        {
            if (Equals(productSelectionsViewModel, value))
            {
                return;
            }

            productSelectionsViewModel = value;
            OnPropertyChanged(nameof(ProductSelectionsViewModel));
        }
    }

    /// <summary>
    /// Built with this view model and the product selections user setting key.
    /// </summary>
    private void CreateProductSelectionsTab()
    {
        ProductSelectionsViewModel = ProductSelectionsViewModel<ProductionOrderTemplateEditViewModel,
            ProductionOrderTemplate>.Build(
            this,
            UserSettingKey.ProductionOrderTemplate_Edit_ProductSelections);
    }

    #endregion

    #region Reports Tab

    /// <summary>
    /// Backing field for the report selection child view model.
    /// </summary>
    private ReportDefinitionSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        reportDefinitionSelectionValueViewModel;

    /// <summary>
    /// Report definition selection child, released in Dispose.
    /// </summary>
    public ReportDefinitionSelectionValueViewModel<ProductionOrderTemplateEditViewModel>
        ReportDefinitionSelectionValueViewModel
    {
        get => reportDefinitionSelectionValueViewModel;
        set
        {
            if (Equals(reportDefinitionSelectionValueViewModel, value))
            {
                return;
            }

            reportDefinitionSelectionValueViewModel = value;
            OnPropertyChanged(nameof(ReportDefinitionSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Reuses the reports layout key that OnInitialized also loads into
    /// ReportsLayoutControlUserSettings.
    /// </summary>
    private void CreateReportDefinitionSelectionFormContext()
    {
        ReportDefinitionSelectionValueViewModel = ReportDefinitionSelectionValueViewModel<ProductionOrderTemplateEditViewModel>.Build(
            this,
            UserSettingKey.ProductionOrderTemplate_Edit_ReportsLayoutControl);
    }

    #endregion

    #region IHasTabIndexValidation

    /// <summary>
    /// One error flag per top-level tab index, with ten slots. Only indexes 0–6 have named
    /// constants.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// Maps a tab index to the names of the fields validated there. General returns the fields
    /// bound in the header, general and equations forms. Nutrient selection returns only the
    /// MandatoryNST property name. Every other index returns an empty list, so no field is linked
    /// to those tabs.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext,
                GeneralSettingsFormContext,
                EquationsFormContext),
            TabIndexNutrientSelection => [nameof(RecipeTemplate.MandatoryNST)],
            _ => []
        };
    }

    #endregion

    #region IHasSubTabIndexValidation

    /// <summary>
    /// A jagged array with a single inner array of ten flags, so only outer index 0 exists. That
    /// matches GetFieldsOnSubTab, which returns fields only for the General tab.
    /// </summary>
    public bool[][] SubTabErrors { get; } = new[]
    {
        new bool[10]
    };

    /// <summary>
    /// Splits the General tab's fields by sub-tab: 0 is the header form, 1 the general form and 2
    /// the equations form. For example, (0, 2) returns the equations fields, while (0, 3) or (1, 0)
    /// returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            switch (subTabIndex)
            {
                case 0: return TabValidator.GetBoundFields(HeaderFormContext);
                case 1: return TabValidator.GetBoundFields(GeneralSettingsFormContext);
                case 2: return TabValidator.GetBoundFields(EquationsFormContext);
            }
        }

        return [];
    }

    #endregion

    #region Dispose pattern

    /// <summary>
    /// Releases four child view models. The null-conditional calls let Dispose run even when
    /// OnAfterEntityOpened never built them.
    /// </summary>
    public void Dispose()
    {
        ParameterSelectionValueViewModel?.Dispose();
        NutrientSelectionTableSelectionValueViewModel?.Dispose();
        ProductSelectionsViewModel?.Dispose();
        ReportDefinitionSelectionValueViewModel?.Dispose();
    }

    #endregion
}

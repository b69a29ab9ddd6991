/*
 * Drives the edit screen for a ProductMasterTemplate entity, spread over top-level tabs and nested
 * settings sub tabs. OnInitialized loads application settings, the working data set and the
 * per-user grid layouts, and picks the starting tab. OnAfterEntityOpened then builds the form
 * contexts and child selection view models, calls TabChangedHandle and creates the validator last.
 * TabChangedHandle builds the settings grids and the extra-information view model only when their
 * tab is selected. The select and deselect buttons route through the three tab index properties to
 * whichever grid is showing, and GetFieldsOnTab/GetFieldsOnSubTab tell tab validation which bound
 * fields sit on each tab.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Management.Products;

/// <summary>
/// Edit view model for ProductMasterTemplate. The two validation interfaces are served by
/// GetFieldsOnTab, GetFieldsOnSubTab, TabErrors and SubTabErrors at the end of the class.
/// </summary>
public class ProductMasterTemplateEditViewModel :
    EditViewModelBase<ProductMasterTemplate>,
    IHasTabIndexValidation,
    IHasSubTabIndexValidation
{

    #region Special Settings

    /// <summary>
    /// Layout setting for the reports control, fetched or created in OnInitialized under a fixed
    /// user setting key.
    /// </summary>
    private IControlUserSetting _reportsLayoutControlUserSettings;
    public IControlUserSetting ReportsLayoutControlUserSettings
    {
        get { return _reportsLayoutControlUserSettings; }
        set
        {
            // Every setter in this class uses this pattern: the static Equals check, which copes
            // with null on either side, skips the assignment and the PropertyChanged event when
            // the value is unchanged, so bindings are not refreshed needlessly.
            if (Equals(_reportsLayoutControlUserSettings, value))
            {
                return;
            }

            _reportsLayoutControlUserSettings = value;
            OnPropertyChanged(nameof(ReportsLayoutControlUserSettings));
        }
    }

    #endregion

    #region GridSettings

    /// <summary>
    /// Per-user layout for the product field configuration grid, handed to TemplateSettingsHelper
    /// when TabChangedHandle builds ProductFieldConfigurationScreenSettingsGridContext.
    /// </summary>
    private IControlUserSetting _productFieldConfigurationsGridUserSettings;
    public IControlUserSetting ProductFieldConfigurationsGridUserSettings
    {
        get { return _productFieldConfigurationsGridUserSettings; }
        set
        {
            if (Equals(_productFieldConfigurationsGridUserSettings, value))
            {
                return;
            }

            _productFieldConfigurationsGridUserSettings = value;
            OnPropertyChanged(nameof(ProductFieldConfigurationsGridUserSettings));
        }
    }
    /// <summary>
    /// Key that OnInitialized passes to GetOrCreateUserSetting to load
    /// ProductFieldConfigurationsGridUserSettings.
    /// </summary>
    protected NorrorelUserSettingKey ProductFieldConfigurationsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_ProductFieldConfigurationsGrid; }

    /// <summary>
    /// Per-user layout for the product tabs grid, used when ProductTabsGridContext is built.
    /// </summary>
    private IControlUserSetting _productTabsGridUserSettings;
    public IControlUserSetting ProductTabsGridUserSettings
    {
        get { return _productTabsGridUserSettings; }
        set
        {
            if (Equals(_productTabsGridUserSettings, value))
            {
                return;
            }

            _productTabsGridUserSettings = value;
            OnPropertyChanged(nameof(ProductTabsGridUserSettings));
        }
    }
    /// <summary>
    /// Key used to load ProductTabsGridUserSettings in OnInitialized.
    /// </summary>
    protected NorrorelUserSettingKey ProductTabsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_ProductTabsGrid; }

    /// <summary>
    /// Per-user layout for the product master field configuration grid, used when
    /// ProductMasterFieldConfigurationScreenSettingsGridContext is built.
    /// </summary>
    private IControlUserSetting _productMasterFieldConfigurationsGridUserSettings;
    public IControlUserSetting ProductMasterFieldConfigurationsGridUserSettings
    {
        get { return _productMasterFieldConfigurationsGridUserSettings; }
        set
        {
            if (Equals(_productMasterFieldConfigurationsGridUserSettings, value))
            {
                return;
            }

            _productMasterFieldConfigurationsGridUserSettings = value;
            OnPropertyChanged(nameof(ProductMasterFieldConfigurationsGridUserSettings));
        }
    }
    /// <summary>
    /// Key used to load ProductMasterFieldConfigurationsGridUserSettings in OnInitialized.
    /// </summary>
    protected NorrorelUserSettingKey ProductMasterFieldConfigurationsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_ProductMasterFieldConfigurationsGrid; }

    /// <summary>
    /// Per-user layout for the product master tabs grid, used when ProductMasterTabsGridContext is
    /// built.
    /// </summary>
    private IControlUserSetting _productMasterTabsGridUserSettings;
    public IControlUserSetting ProductMasterTabsGridUserSettings
    {
        get { return _productMasterTabsGridUserSettings; }
        set
        {
            if (Equals(_productMasterTabsGridUserSettings, value))
            {
                return;
            }

            _productMasterTabsGridUserSettings = value;
            OnPropertyChanged(nameof(ProductMasterTabsGridUserSettings));
        }
    }
    /// <summary>
    /// Key used to load ProductMasterTabsGridUserSettings in OnInitialized.
    /// </summary>
    protected NorrorelUserSettingKey ProductMasterTabsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_ProductMasterTabsGrid; }

    /// <summary>
    /// Per-user layout for the composition columns grid, passed to
    /// CreateCompositionColumnsGridContext.
    /// </summary>
    private IControlUserSetting _compositionColumnsGridUserSettings;
    public IControlUserSetting CompositionColumnsGridUserSettings
    {
        get { return _compositionColumnsGridUserSettings; }
        set
        {
            if (Equals(_compositionColumnsGridUserSettings, value))
            {
                return;
            }

            _compositionColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(CompositionColumnsGridUserSettings));
        }
    }
    /// <summary>
    /// Key used to load CompositionColumnsGridUserSettings in OnInitialized.
    /// </summary>
    protected NorrorelUserSettingKey CompositionColumnsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_CompositionColumnsGrid; }

    /// <summary>
    /// Per-user layout for the analysis columns grid, passed to CreateAnalysisColumnsGridContext.
    /// </summary>
    private IControlUserSetting _analysisColumnsGridUserSettings;
    public IControlUserSetting AnalysisColumnsGridUserSettings
    {
        get { return _analysisColumnsGridUserSettings; }
        set
        {
            if (Equals(_analysisColumnsGridUserSettings, value))
            {
                return;
            }

            _analysisColumnsGridUserSettings = value;
            OnPropertyChanged(nameof(AnalysisColumnsGridUserSettings));
        }
    }
    /// <summary>
    /// Key used to load AnalysisColumnsGridUserSettings in OnInitialized.
    /// </summary>
    protected NorrorelUserSettingKey AnalysisColumnsGridContextKey { get => UserSettingKey.ProductMasterTemplate_Edit_AnalysisColumnsGrid; }

    #endregion

    #region Variables

    /// <summary>
    /// Index of the top-level tab, compared against the TabIndex constants below (0 to 8). Setting
    /// it does not run TabChangedHandle by itself; the view has to call TabChanged for lazily built
    /// content to appear.
    /// </summary>
    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
        get { return _selectedTabIndex; }
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Selected index kept for binding; it only raises a change notification when the index
    /// actually differs.
    /// </summary>
    private int _extraInformationSelectedIndex;
    public int ExtraInformationSelectedIndex
    {
        get { return _extraInformationSelectedIndex; }
        set
        {
            if (_extraInformationSelectedIndex == value)
            {
                return;
            }

            _extraInformationSelectedIndex = value;
            OnPropertyChanged(nameof(ExtraInformationSelectedIndex));
        }
    }

    /// <summary>
    /// Sub tab index of the current top-level tab, kept for binding.
    /// </summary>
    private int _selectedSubTabIndex;
    public int SelectedSubTabIndex
    {
        get { return _selectedSubTabIndex; }
        set
        {
            if (_selectedSubTabIndex == value)
            {
                return;
            }

            _selectedSubTabIndex = value;
            OnPropertyChanged(nameof(SelectedSubTabIndex));
        }
    }

    /// <summary>
    /// Second-level selection inside the Settings tab, compared with TabIndexProductMasterSettings
    /// (0) and TabIndexProductSettings (1) by the select and can-select methods.
    /// </summary>
    private int _settingsSubTabIndex;
    public int SettingsSubTabIndex
    {
        get { return _settingsSubTabIndex; }
        set
        {
            if (_settingsSubTabIndex == value)
            {
                return;
            }

            _settingsSubTabIndex = value;
            OnPropertyChanged(nameof(SettingsSubTabIndex));
        }
    }

    /// <summary>
    /// Values of SettingsSubTabIndex: 0 is the product master settings group, 1 is the product
    /// settings group.
    /// </summary>
    protected int TabIndexProductMasterSettings => 0;
    protected int TabIndexProductSettings => 1;

    /// <summary>
    /// Third-level selection used when SettingsSubTabIndex is TabIndexProductMasterSettings; it
    /// picks between the field configuration grid and the tabs grid.
    /// </summary>
    private int _productMasterSettingsSubTabIndex;
    public int ProductMasterSettingsSubTabIndex
    {
        get { return _productMasterSettingsSubTabIndex; }
        set
        {
            if (_productMasterSettingsSubTabIndex == value)
            {
                return;
            }

            _productMasterSettingsSubTabIndex = value;
            OnPropertyChanged(nameof(ProductMasterSettingsSubTabIndex));
        }
    }

    /// <summary>
    /// Values of ProductMasterSettingsSubTabIndex: 0 is field configuration, 1 is tab settings.
    /// </summary>
    protected int TabIndexProductMasterFieldConfigurationSettings => 0;
    protected int TabIndexProductMasterTabSettings => 1;

    /// <summary>
    /// Third-level selection used when SettingsSubTabIndex is TabIndexProductSettings; it picks one
    /// of four product grids.
    /// </summary>
    private int _productSettingsSubTabIndex;
    public int ProductSettingsSubTabIndex
    {
        get { return _productSettingsSubTabIndex; }
        set
        {
            if (_productSettingsSubTabIndex == value)
            {
                return;
            }

            _productSettingsSubTabIndex = value;
            OnPropertyChanged(nameof(ProductSettingsSubTabIndex));
        }
    }

    /// <summary>
    /// Values of ProductSettingsSubTabIndex, 0 to 3. For example Settings tab (1), product settings
    /// (1) and sub tab 2 route row and column commands to ProductAnalysisColumnsGridContext.
    /// </summary>
    protected int TabIndexProductFieldConfigurationSettings => 0;
    protected int TabIndexProductCompositionSettings => 1;
    protected int TabIndexProductAnalysisSettings => 2;
    protected int TabIndexProductTabSettings => 3;

    #endregion

    #region Visible

    /// <summary>
    /// Top-level tab indexes. They are const, not computed properties like the sub tab indexes,
    /// because GetFieldsOnTab uses them as switch case labels, which must be constants.
    /// </summary>
    protected const int TabIndexGeneral = 0;
    protected const int TabIndexSettings = 1;
    protected const int TabIndexNutrientSelection = 2;
    protected const int TabIndexParameters = 3;
    protected const int TabIndexAllergenSelections = 4;
    protected const int TabIndexClaimSelections = 5;
    protected const int TabIndexLibrary = 6;
    protected const int TabIndexReportSelection = 7;
    protected const int TabIndexExtraInfoOnTop = 8;

    /// <summary>
    /// Each visibility flag asks the permission service for one function permission on every read;
    /// nothing is cached, so a changed permission shows once the binding reads it again.
    /// </summary>
    public bool IsScreenSettingsTabVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabScreenSettings, false); }
    public bool IsNutrientSelectionsTabVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabNutrientSelections, false); }
    public bool IsParametersTabVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabParameters, false); }
    public bool IsAllergenSelectionsVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabAllergenSelections, false); }
    public bool IsClaimSelectionsVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabClaimSelections, false); }
    public bool IsLibraryVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabLibrary, false); }
    public bool IsReportsTabVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabReports, false); }
    public bool IsExtraInfoOnTopTabVisible { get => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterTemplate_TabExtraInfoOnTop, false); }

    /// <summary>
    /// Fixed sub tab index value, exposed for derived classes and bindings.
    /// </summary>
    protected int ExtraInformationSubTabIndexSequence => 3;

    /// <summary>
    /// Also decides in OnAfterEntityOpened whether EquationsFormContext is created at all; when the
    /// feature is off that context stays null.
    /// </summary>
    public bool EquationVisible => Permissions.HasFeature(BestmixFeature.UseEquations);
    /// <summary>
    /// Reads _appSettings, so it has a value only after OnInitialized has assigned the settings;
    /// the _appSettings setter raises a change for this property.
    /// </summary>
    public bool UsePremixVisible => _appSettings.UsePremix;

    #endregion

    #region FormContexts

    /// <summary>
    /// Form for price list, batch weight, activation, use options, GHS and premix fields, built by
    /// CreateGeneralParametersFormContext.
    /// </summary>
    private NorrorelFormContext<ProductMasterTemplate> _generalParametersFormContext;
    public NorrorelFormContext<ProductMasterTemplate> GeneralParametersFormContext
    {
        get { return _generalParametersFormContext; }
        set
        {
            if (Equals(_generalParametersFormContext, value))
            {
                return;
            }

            _generalParametersFormContext = value;
            OnPropertyChanged(nameof(GeneralParametersFormContext));
        }
    }

    /// <summary>
    /// Form for the three equation lookups; it stays null unless EquationVisible was true when the
    /// entity opened.
    /// </summary>
    private NorrorelFormContext<ProductMasterTemplate> _equationsFormContext;
    public NorrorelFormContext<ProductMasterTemplate> EquationsFormContext
    {
        get { return _equationsFormContext; }
        set
        {
            if (Equals(_equationsFormContext, value))
            {
                return;
            }

            _equationsFormContext = value;
            OnPropertyChanged(nameof(EquationsFormContext));
        }
    }

    #endregion

    #region GridContexts
    /// <summary>
    /// Grid over Entity.TemplateSettings.ProductIntermediateScreenSettings. It and the five grids
    /// below are built together in TabChangedHandle the first time the Settings tab is handled.
    /// </summary>
    private NorrorelGridContext<FormPropertySettingRow> _productFieldConfigurationScreenSettingsGridContext;
    public NorrorelGridContext<FormPropertySettingRow> ProductFieldConfigurationScreenSettingsGridContext
    {
        get { return _productFieldConfigurationScreenSettingsGridContext; }
        set
        {
            if (Equals(_productFieldConfigurationScreenSettingsGridContext, value))
            {
                return;
            }

            _productFieldConfigurationScreenSettingsGridContext = value;
            OnPropertyChanged(nameof(ProductFieldConfigurationScreenSettingsGridContext));
        }
    }

    /// <summary>
    /// Grid of product composition column settings, built from ProductCompositionGridSettings with
    /// the swing filter applied.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> _productCompositionColumnsGridContext;
    public NorrorelGridContext<GridColumnSettingRow> ProductCompositionColumnsGridContext
    {
        get => _productCompositionColumnsGridContext;
        set
        {
            if (Equals(_productCompositionColumnsGridContext, value))
            {
                return;
            }

            _productCompositionColumnsGridContext = value;
            OnPropertyChanged(nameof(ProductCompositionColumnsGridContext));
        }
    }

    /// <summary>
    /// Grid of product analysis column settings, built from ProductAnalysisGridSettings with the
    /// swing filter applied.
    /// </summary>
    private NorrorelGridContext<GridColumnSettingRow> _productAnalysisColumnsGridContext;
    public NorrorelGridContext<GridColumnSettingRow> ProductAnalysisColumnsGridContext
    {
        get { return _productAnalysisColumnsGridContext; }
        set
        {
            if (Equals(_productAnalysisColumnsGridContext, value))
            {
                return;
            }

            _productAnalysisColumnsGridContext = value;
            OnPropertyChanged(nameof(ProductAnalysisColumnsGridContext));
        }
    }

    /// <summary>
    /// Grid of product tab settings; the approval status tab is filtered out when approval roles
    /// are not in use.
    /// </summary>
    private NorrorelGridContext<TabSettingRow> _productTabsGridContext;
    public NorrorelGridContext<TabSettingRow> ProductTabsGridContext
    {
        get { return _productTabsGridContext; }
        set
        {
            if (Equals(_productTabsGridContext, value))
            {
                return;
            }

            _productTabsGridContext = value;
            OnPropertyChanged(nameof(ProductTabsGridContext));
        }
    }

    /// <summary>
    /// Grid over ProductMasterIntermediateScreenSettings. TabChangedHandle uses its null state as
    /// the signal that none of the six settings grids exist yet.
    /// </summary>
    private NorrorelGridContext<FormPropertySettingRow> _productMasterFieldConfigurationScreenSettingsGridContext;
    public NorrorelGridContext<FormPropertySettingRow> ProductMasterFieldConfigurationScreenSettingsGridContext
    {
        get { return _productMasterFieldConfigurationScreenSettingsGridContext; }
        set
        {
            if (Equals(_productMasterFieldConfigurationScreenSettingsGridContext, value))
            {
                return;
            }

            _productMasterFieldConfigurationScreenSettingsGridContext = value;
            OnPropertyChanged(nameof(ProductMasterFieldConfigurationScreenSettingsGridContext));
        }
    }

    /// <summary>
    /// Grid of product master tab settings, built without a filter.
    /// </summary>
    private NorrorelGridContext<TabSettingRow> _productMasterTabsGridContext;
    public NorrorelGridContext<TabSettingRow> ProductMasterTabsGridContext
    {
        get { return _productMasterTabsGridContext; }
        set
        {
            if (Equals(_productMasterTabsGridContext, value))
            {
                return;
            }

            _productMasterTabsGridContext = value;
            OnPropertyChanged(nameof(ProductMasterTabsGridContext));
        }
    }
    #endregion

    #region WorkingDataset
    /// <summary>
    /// Backing field for _appSettings; it is null until OnInitialized runs.
    /// </summary>
    private ApplicationSettings _applicationSettings;
    /// <summary>
    /// Private property so that assigning new settings also raises a change for UsePremixVisible,
    /// which refreshes the premix field's dynamic visibility.
    /// </summary>
    private ApplicationSettings _appSettings
    {
        get { return _applicationSettings; }
        set
        {
            if (Equals(_applicationSettings, value))
            {
                return;
            }

            _applicationSettings = value;
            OnPropertyChanged(nameof(UsePremixVisible));
            OnPropertyChanged(nameof(_appSettings));
        }
    }

    /// <summary>
    /// Created in OnInitialized; its swing state and unit system drive the analysis filter and the
    /// batch weight unit.
    /// </summary>
    private WorkingDataSet _workingDataSet;
    #endregion

    #region HasExtraInformationValues ViewModel
    /// <summary>
    /// Built lazily the first time the extra info tab is handled; null until then, which is also
    /// the guard against building it twice.
    /// </summary>
    private IHasExtraInformationValuesViewModel _hasExtraInformationValuesViewModel;
    public IHasExtraInformationValuesViewModel HasExtraInformationValuesViewModel
    {
        get { return _hasExtraInformationValuesViewModel; }
        protected set
        {
            if (Equals(_hasExtraInformationValuesViewModel, value))
            {
                return;
            }

            _hasExtraInformationValuesViewModel = value;
            OnPropertyChanged(nameof(HasExtraInformationValuesViewModel));
        }
    }
    #endregion

    /// <summary>
    /// Computed on each read through the constraint helper, so every caller gets a fresh list; it
    /// is passed into the extra information view model.
    /// </summary>
    protected List<BestmixFormulaNutrientValueType> PossibleConstraintTypes => FormulaNutrientConstraintHelper.GetNonAbsolute(true);

    /// <summary>
    /// Runs before the entity is opened. Application settings and the working data set must exist
    /// here because OnAfterEntityOpened reads the unit system and TabChangedHandle reads swing and
    /// approval settings.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);

        // An existing entity opens on the Settings tab (1) and a new one on General (0), so for an
        // existing entity the settings grids are built during OnAfterEntityOpened.
        SelectedTabIndex = !IsNewlyCreatedEntity ? TabIndexSettings : TabIndexGeneral;

        // All grid layouts are loaded here, before TabChangedHandle needs them;
        // GetOrCreateUserSetting means a first-time user receives a setting object rather than
        // none.
        ReportsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductMasterTemplate_Edit_ReportsLayoutControl);

        ProductFieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductFieldConfigurationsGridContextKey);
        ProductTabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductTabsGridContextKey);

        ProductMasterFieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductMasterFieldConfigurationsGridContextKey);
        ProductMasterTabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductMasterTabsGridContextKey);

        CompositionColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CompositionColumnsGridContextKey);
        AnalysisColumnsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(AnalysisColumnsGridContextKey);
    }

    /// <summary>
    /// Builds the screen content once the entity is loaded. TabChangedHandle runs after the child
    /// view models so the starting tab's lazy content is ready, and the validator comes last so it
    /// sees the finished form contexts.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        await CreateDefaultLabelSelectionTableGridContext();

        await CreateGeneralParametersFormContext();
        // Equations form is only built when the feature is enabled, which leaves
        // EquationsFormContext null for GetFieldsOnTab otherwise.
        if (EquationVisible)
        {
            await CreateEquationsFormContext();
        }

        CreateNutrientSelectionTableGridContext();
        CreateParameterSelectionGridContext();
        CreateAllergenSelectionTableGridContext();
        CreateClaimSelectionTableGridContext();

        await CreateLibraryValuesViewModel();

        CreateReportDefinitionSelectionFormContext();

        // Builds whatever the starting tab needs lazily, for example the six settings grids when
        // an existing entity opens on the Settings tab.
        await TabChangedHandle();

        Validator = new ProductMasterTemplateValidator(this);
    }

    /// <summary>
    /// Adds the four select and deselect buttons to the group numbered 50 of the base button bar.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
    }

    /// <summary>
    /// Builds a new collection on every call, so each grid receives its own menu items. The buttons
    /// show when HasAccessUpdate is true and are enabled by CanSetSelectRows or CanSetSelectColumn,
    /// which read the tab indexes when evaluated; 240 to 270 are passed as each button's last
    /// argument.
    /// </summary>
    private NorrorelMenuItemCollection GetSelectFunctions()
    {
        var result = new NorrorelMenuItemCollection();
        result.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() => SetSelectRows(true), () => CanSetSelectRows()), () => HasAccessUpdate, 240));
        result.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => SetSelectRows(false), () => CanSetSelectRows()), () => HasAccessUpdate, 250));
        result.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(() => SetSelectColumns(true), () => CanSetSelectColumn()), () => HasAccessUpdate, 260));
        result.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(() => SetSelectColumns(false), () => CanSetSelectColumn()), () => HasAccessUpdate, 270));
        return result;
    }

    /// <summary>
    /// Sets or clears flags on the selected rows of the grid that the three tab indexes point to,
    /// or hands off to the parameter selection view model on the Parameters tab. Other tabs and
    /// unmatched sub tab values do nothing.
    /// </summary>
    public void SetSelectRows(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SettingsSubTabIndex == TabIndexProductMasterSettings)
            {
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterFieldConfigurationSettings)
                {
                    // Returns early when nothing is selected; the grid context itself is used
                    // without a null check, unlike in CanSetSelectRows.
                    if (ProductMasterFieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Each flag has its own lock: a row with IsMandatoryReadonly set keeps its
                    // mandatory value, yet with select true its IsVisibleNew and IsVisibleEdit
                    // still become true unless those are disabled too.
                    ProductMasterFieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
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
                }
                else if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterTabSettings)
                {
                    if (ProductMasterTabsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Read-only tab rows are filtered out, so their IsVisible value never changes
                    // through this command.
                    ProductMasterTabsGridContext.SelectedItems.Where(s => !s.IsReadOnly).ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
            }
            else if (SettingsSubTabIndex == TabIndexProductSettings)
            {
                if (ProductSettingsSubTabIndex == TabIndexProductFieldConfigurationSettings)
                {
                    if (ProductFieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Same three-flag logic as the product master field grid, applied to the
                    // product field configuration rows.
                    ProductFieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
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
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductCompositionSettings)
                {
                    if (ProductCompositionColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Composition column rows carry no read-only check here, so every selected
                    // row's IsVisible is set.
                    ProductCompositionColumnsGridContext.SelectedItems.ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductAnalysisSettings)
                {
                    if (ProductAnalysisColumnsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Analysis column rows are handled like composition rows: every selected row's
                    // IsVisible is set.
                    ProductAnalysisColumnsGridContext.SelectedItems.ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductTabSettings)
                {
                    if (ProductTabsGridContext.SelectedItems.IsNullOrEmpty())
                    {
                        return;
                    }

                    // As with product master tabs, read-only product tab rows are left untouched.
                    ProductTabsGridContext.SelectedItems.Where(s => !s.IsReadOnly).ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            // On the Parameters tab the parameter selection view model applies its own row logic.
            ParameterSelectionValueViewModel.SetSelectRows(select);
        }
    }

    /// <summary>
    /// Mirrors the routing of SetSelectRows and answers whether it would do anything. Each branch
    /// evaluates as a lifted nullable bool: a null grid or null SelectedItems gives null, and ! on
    /// null stays null, which ?? turns into false. An empty selection gives !true, so false; one or
    /// more selected rows gives true.
    /// </summary>
    public bool CanSetSelectRows()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SettingsSubTabIndex == TabIndexProductMasterSettings)
            {
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterFieldConfigurationSettings)
                {
                    return !ProductMasterFieldConfigurationScreenSettingsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterTabSettings)
                {
                    return !ProductMasterTabsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
            }
            else if (SettingsSubTabIndex == TabIndexProductSettings)
            {
                if (ProductSettingsSubTabIndex == TabIndexProductFieldConfigurationSettings)
                {
                    return !ProductFieldConfigurationScreenSettingsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductCompositionSettings)
                {
                    return !ProductCompositionColumnsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductAnalysisSettings)
                {
                    return !ProductAnalysisColumnsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductTabSettings)
                {
                    return !ProductTabsGridContext?.SelectedItems?.IsNullOrEmpty() ?? false;
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            // Returns false while the parameter selection view model has not been built yet.
            return ParameterSelectionValueViewModel?.CanSetSelectRows() ?? false;
        }

        // Reached for General, Nutrient selection and the other tabs, and for sub tab values
        // outside the handled ranges.
        return false;
    }

    /// <summary>
    /// Unlike SetSelectRows, this acts on all rows the grid currently shows, through its
    /// VisibleItems delegate, and only on the column that is selected, identified by its header
    /// token name.
    /// </summary>
    public void SetSelectColumns(bool select)
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SettingsSubTabIndex == TabIndexProductMasterSettings)
            {
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterFieldConfigurationSettings)
                {
                    // Needs a selected column; CanSetSelectColumn further limits the command to
                    // Boolean columns.
                    if (ProductMasterFieldConfigurationScreenSettingsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // OfType keeps only field configuration rows from the visible items, and a
                    // missing or empty result ends the call below.
                    var screenSettings = ProductMasterFieldConfigurationScreenSettingsGridContext?.VisibleItems.Invoke()?.OfType<FormPropertySettingRow>();
                    if (screenSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    // Column header tokens pick which flag is changed; a column not named here
                    // leaves every row unchanged. This path checks the IsSettingReadOnlyFor flags,
                    // while SetSelectRows checks the IsSettingDisabledFor flags.
                    switch (ProductMasterFieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_AvailableCreateNewForm":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForNew)
                                {
                                    s.Setting.IsVisibleNew = select;
                                }
                            });
                            break;

                        case "Field_AvailableEditForm":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForEdit)
                                {
                                    s.Setting.IsVisibleEdit = select;
                                }
                            });
                            break;

                        // Marking a whole column mandatory also resets visibility: with select
                        // true, a row whose key has AvailabilityForNew of 0 gets IsVisibleNew
                        // false, and a non-zero value gives true. With select false only
                        // IsUserMandatory is cleared and visibility stays as it was.
                        case "Field_Mandatory":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsMandatoryReadonly)
                                {
                                    s.Setting.IsUserMandatory = select;
                                    if (select)
                                    {
                                        s.Setting.IsVisibleNew = s.KeySetting.AvailabilityForNew != 0;
                                        s.Setting.IsVisibleEdit = s.KeySetting.AvailabilityForEdit != 0;
                                    }
                                }
                            });
                            break;
                    }
                }
                else if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterTabSettings)
                {
                    if (ProductMasterTabsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // Only tab setting rows are kept; the sole handled column is Field_Available.
                    var tabSettings = ProductMasterTabsGridContext?.VisibleItems.Invoke()?.OfType<TabSettingRow>();
                    if (tabSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (ProductMasterTabsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            // Read-only tab rows are skipped, as in SetSelectRows.
                            tabSettings.Where(s => !s.IsReadOnly).ForEach(s =>
                            {
                                s.Setting.IsVisible = select;
                            });
                            break;
                    }
                }
            }
            else if (SettingsSubTabIndex == TabIndexProductSettings)
            {
                if (ProductSettingsSubTabIndex == TabIndexProductFieldConfigurationSettings)
                {
                    if (ProductFieldConfigurationScreenSettingsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // Same handling as the product master field configuration grid, applied to the
                    // product field grid's visible rows.
                    var screenSettings = ProductFieldConfigurationScreenSettingsGridContext?.VisibleItems.Invoke()?.OfType<FormPropertySettingRow>();
                    if (screenSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (ProductFieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_AvailableCreateNewForm":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForNew)
                                {
                                    s.Setting.IsVisibleNew = select;
                                }
                            });
                            break;

                        case "Field_AvailableEditForm":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsSettingReadOnlyForEdit)
                                {
                                    s.Setting.IsVisibleEdit = select;
                                }
                            });
                            break;

                        // Same mandatory rule as above: selecting also derives both visibility
                        // flags from the key's availability values.
                        case "Field_Mandatory":
                            screenSettings.ForEach(s =>
                            {
                                if (!s.IsMandatoryReadonly)
                                {
                                    s.Setting.IsUserMandatory = select;
                                    if (select)
                                    {
                                        s.Setting.IsVisibleNew = s.KeySetting.AvailabilityForNew != 0;
                                        s.Setting.IsVisibleEdit = s.KeySetting.AvailabilityForEdit != 0;
                                    }
                                }
                            });
                            break;
                    }
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductCompositionSettings)
                {
                    if (ProductCompositionColumnsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // Composition column rows have only the Field_Available column handled, and
                    // every visible row is changed.
                    var columnsSettings = ProductCompositionColumnsGridContext?.VisibleItems.Invoke()?.OfType<GridColumnSettingRow>();
                    if (columnsSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (ProductCompositionColumnsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            columnsSettings.ForEach(s =>
                            {
                                s.Setting.IsVisible = select;
                            });
                            break;
                    }
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductAnalysisSettings)
                {
                    if (ProductAnalysisColumnsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // Analysis columns follow the same rule as composition columns.
                    var columnsSettings = ProductAnalysisColumnsGridContext?.VisibleItems.Invoke()?.OfType<GridColumnSettingRow>();
                    if (columnsSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (ProductAnalysisColumnsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            columnsSettings.ForEach(s =>
                            {
                                s.Setting.IsVisible = select;
                            });
                            break;
                    }
                }
                else if (ProductSettingsSubTabIndex == TabIndexProductTabSettings)
                {
                    if (ProductTabsGridContext.SelectedColumn == null)
                    {
                        return;
                    }

                    // Product tab rows: Field_Available on every visible row that is not
                    // read-only.
                    var tabSettings = ProductTabsGridContext?.VisibleItems.Invoke()?.OfType<TabSettingRow>();
                    if (tabSettings.IsNullOrEmpty())
                    {
                        return;
                    }

                    switch (ProductTabsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case "Field_Available":
                            tabSettings.Where(s => !s.IsReadOnly).ForEach(s =>
                            {
                                s.Setting.IsVisible = select;
                            });
                            break;
                    }
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            // On the Parameters tab the parameter selection view model applies its own column
            // logic.
            ParameterSelectionValueViewModel.SetSelectColumns(select);
        }
    }

    /// <summary>
    /// The column command is enabled only for a selected column of Boolean field type; a text
    /// column or no selection gives false. The Parameters tab defers to the parameter selection
    /// view model, and every other case returns false.
    /// </summary>
    public bool CanSetSelectColumn()
    {
        if (SelectedTabIndex == TabIndexSettings)
        {
            if (SettingsSubTabIndex == TabIndexProductMasterSettings)
            {
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterFieldConfigurationSettings)
                {
                    return ProductMasterFieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && ProductMasterFieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
                if (ProductMasterSettingsSubTabIndex == TabIndexProductMasterTabSettings)
                {
                    return ProductMasterTabsGridContext?.SelectedColumn != null && ProductMasterTabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
            }
            else if (SettingsSubTabIndex == TabIndexProductSettings)
            {
                if (ProductSettingsSubTabIndex == TabIndexProductFieldConfigurationSettings)
                {
                    return ProductFieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && ProductFieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
                if (ProductSettingsSubTabIndex == TabIndexProductCompositionSettings)
                {
                    return ProductCompositionColumnsGridContext?.SelectedColumn != null && ProductCompositionColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
                if (ProductSettingsSubTabIndex == TabIndexProductAnalysisSettings)
                {
                    return ProductAnalysisColumnsGridContext?.SelectedColumn != null && ProductAnalysisColumnsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
                if (ProductSettingsSubTabIndex == TabIndexProductTabSettings)
                {
                    return ProductTabsGridContext?.SelectedColumn != null && ProductTabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.Boolean;
                }
            }
        }
        else if (SelectedTabIndex == TabIndexParameters)
        {
            return ParameterSelectionValueViewModel?.CanSetSelectColumn() ?? false;
        }

        return false;
    }

    /// <summary>
    /// Builds content for the current tab on first visit and is a no-op afterwards. With Entity
    /// still null it returns at once, so nothing can be built from missing template settings.
    /// </summary>
    protected Task TabChangedHandle()
    {
        if (Entity == null)
        {
            return Task.CompletedTask;
        }

        if (SelectedTabIndex == TabIndexSettings)
        {
            #region Product Settings
            // The six settings grids are always assigned together in this block, so checking this
            // one grid is enough to know whether the block has run.
            if (ProductMasterFieldConfigurationScreenSettingsGridContext == null)
            {
                // Stays null when swing is enabled, meaning the swing columns are listed; it is
                // passed to both the composition and the analysis grid.
                NorrorelFilter<GridColumnSettingRow> analysisFilter = null;
                // Columns swing
                if (!_workingDataSet.SwingEnabled())
                {
                    // And of two NotEqual conditions: any row whose key name is SwingMin or
                    // SwingMax is excluded, and every other row passes.
                    analysisFilter = new NorrorelFilter<GridColumnSettingRow>(
                        NorrorelBooleanOperator.And,
                        new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaAnalysisGridFieldKey.SwingMin.Name),
                        new NorrorelFilter<GridColumnSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaAnalysisGridFieldKey.SwingMax.Name));
                }

                // Null means all product tabs are listed; the filter below drops the approval
                // status tab when approval roles are off.
                NorrorelFilter<TabSettingRow> tabFilter = null;
                if (!_appSettings.UseApprovalRoles)
                {
                    tabFilter = new NorrorelFilter<TabSettingRow>(x => x.Key.Name, NorrorelFilterOperator.NotEqual, FormulaTabKey.ApprovalStatus.Name);
                }

                // Each grid reads its rows from the entity's TemplateSettings, so edits in the
                // grid change the entity's settings, and each gets its own select menu from
                // GetSelectFunctions.
                ProductMasterFieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<ProductMasterFormFieldKey>(Entity.TemplateSettings.ProductMasterIntermediateScreenSettings, ProductMasterFieldConfigurationsGridUserSettings, Permissions, BestmixDomainType.ProductMaster);
                ProductMasterFieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();

                ProductMasterTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<ProductMasterTabKey>(Entity.TemplateSettings.ProductMasterTabSettings, ProductMasterTabsGridUserSettings, Permissions);
                ProductMasterTabsGridContext.ContextMenuItems = GetSelectFunctions();

                ProductFieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<FormulaFormFieldKey>(Entity.TemplateSettings.ProductIntermediateScreenSettings, ProductFieldConfigurationsGridUserSettings, Permissions, BestmixDomainType.Product);
                ProductFieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();

                // Composition rows are converted from the stored settings with
                // FormulaCompositionGridFieldKey before the grid is built, and the swing filter is
                // applied here as well.
                ProductCompositionColumnsGridContext = TemplateSettingsHelper.CreateCompositionColumnsGridContext(GridColumnSettingRow.FromSettings<FormulaCompositionGridFieldKey>(Entity.TemplateSettings.ProductCompositionGridSettings), CompositionColumnsGridUserSettings, Permissions, analysisFilter);
                ProductCompositionColumnsGridContext.ContextMenuItems = GetSelectFunctions();

                ProductAnalysisColumnsGridContext = TemplateSettingsHelper.CreateAnalysisColumnsGridContext(GridColumnSettingRow.FromSettings<FormulaAnalysisGridFieldKey>(Entity.TemplateSettings.ProductAnalysisGridSettings), AnalysisColumnsGridUserSettings, false, analysisFilter);
                ProductAnalysisColumnsGridContext.ContextMenuItems = GetSelectFunctions();

                // Only the product tabs grid gets the approval filter; the product master tabs
                // grid above has none.
                ProductTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<FormulaTabKey>(Entity.TemplateSettings.ProductTabSettings, ProductTabsGridUserSettings, Permissions, tabFilter);
                ProductTabsGridContext.ContextMenuItems = GetSelectFunctions();
            }
            #endregion
        }
        // Built once, the first time the extra info tab (8) is handled; a non-null property keeps
        // later tab changes from building a second one.
        if (SelectedTabIndex == TabIndexExtraInfoOnTop && HasExtraInformationValuesViewModel == null)
        {
            // The sequence rows come from the entity and whether approval roles are used; each
            // grid and wizard inside gets its own user setting key.
            var hasExtraInformationValuesViewModel = new HasExtraInformationValuesViewModel<ProductMasterTemplate>(ExtraInformationSequenceRowFactory.ForProductMasterTemplate(Entity, _appSettings.UseApprovalRoles))
            {
                ExtraGeneralParameterInformationGridSettingKey = UserSettingKey.ProductMasterTemplate_Edit_ExtraGeneralParameterInformationGrid,
                ExtraParameterInformationGridSettingKey = UserSettingKey.ProductMasterTemplate_Edit_ExtraParameterInformationGrid,
                ExtraInformationSequenceGridSettingKey = UserSettingKey.ProductMasterTemplate_Edit_ExtraInformationSequenceGrid,
                ExtraNutrientInformationGridSettingKey = UserSettingKey.ProductMasterTemplate_Edit_ExtraNutrientInformationGrid,

                AddNutrientWizardSettingKey = UserSettingKey.ProductMasterTemplate_ExtraNutrientInfo_Wizard_Window,
                AddParameterWizardSettingKey = UserSettingKey.FormulaTemplate_ExtraParameterInfo_Wizard_Window,

                PossibleConstraintTypes = PossibleConstraintTypes
            };

            // The new view model is handed to the base class as an edit view model part before it
            // is exposed through the property.
            AddEditViewModelParts([hasExtraInformationValuesViewModel]);

            HasExtraInformationValuesViewModel = hasExtraInformationValuesViewModel;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Public entry point for the view on a tab switch; it runs the same lazy building as
    /// OnAfterEntityOpened.
    /// </summary>
    public Task TabChanged()
    {
        return TabChangedHandle();
    }
    
    /// <summary>
    /// Fetches price lists from the API, then adds the general fields. DynamicEntity makes every
    /// field read the current Entity rather than the one present at build time.
    /// </summary>
    public async Task CreateGeneralParametersFormContext()
    {
        var ctx = new NorrorelFormContext<ProductMasterTemplate>(this);

        var priceList = await ApiClient.GetListObjects<ListIngredientPricelist>();

        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Pricelist, x => x.IngredientPricelist, priceList, null)
            .WithDisplayWidth(DisplayWidth.Width600);

        // Symbol of the working data set's composition unit, shown after the batch weight; it is
        // null when there is no unit system.
        var batchWeightUnitSymbol = _workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
        // Edits go through SetBatchWeight, which calls a server function, and are not written
        // straight to the property; two decimals are shown.
        var batchWeightField = ctx.AddFieldNumeric(BestmixToken.Field_BatchWeight, x => x.VisualBatchWeight, DisplayWidth.Width150, SetBatchWeight, null);
        batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(batchWeightUnitSymbol);
        batchWeightField.NumberOfDecimals = 2;

        ctx.AddFieldCheckBox(BestmixToken.Field_ActivateNewProduct, x => x.ActivateNewProduct);
        ctx.AddFieldLabel(BestmixToken.UILabel_WhenUsedAsSubProduct);
        // Both use options offer the same option list and write the chosen name to the entity
        // through their change handlers; the indentation places them under the sub-product label.
        ctx.AddFieldEnumLookup(BestmixToken.Field_UsePrice, x => x.UsePriceOptionName, () => BestmixProductMasterUseOption.GetAll(), UsePriceOptionChanged, DisplayWidth.Width150)
            .WithIndentation(25);
        ctx.AddFieldEnumLookup(BestmixToken.Field_UseAnalysis, x => x.UseAnalysisOptionName, () => BestmixProductMasterUseOption.GetAll(), UseAnalysisOptionChanged, DisplayWidth.Width150)
            .WithIndentation(25);

        // The GHS checkbox exists only with the GHS feature; it carries a form field key and an
        // information dialog.
        if (Permissions.HasFeature(BestmixFeature.GHS))
        {
            var informationDialog = new FieldInformationDialogViewModel(BestmixImage.ProductMasterTemplate, BestmixToken.Field_InformationPerformGhsClassification, BestmixToken.Field_PerformGhsClassificationInfoIconMessage);
            ctx.AddFieldCheckBox(BestmixToken.Field_PerformGhsClassification, x => x.PerformGhsClassification)
                .WithKey(ProductMasterFormFieldKey.PerformGhsClassification)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(informationDialog, this));
        }

        // Premix visibility is re-evaluated from UsePremixVisible, so the field hides or shows
        // when the application settings change.
        ctx.AddFieldCheckBox(BestmixToken.Field_Premix, x => x.Premix)
            .WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(
                Image, BestmixToken.MsgBox_PremixInformation_Title, BestmixToken.MsgBox_PremixInformationProduct_Message, this))
            .WithDynamicIsVisible(() => UsePremixVisible);

        ctx.DynamicEntity = () => Entity;

        GeneralParametersFormContext = ctx;
    }

    /// <summary>
    /// Writes the selected option name straight to the entity without any server call.
    /// </summary>
    private Task UsePriceOptionChanged(string selectedOption)
    {
        Entity.UsePriceOptionName = selectedOption;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same as UsePriceOptionChanged, for the analysis option.
    /// </summary>
    private Task UseAnalysisOptionChanged(string selectedOption)
    {
        Entity.UseAnalysisOptionName = selectedOption;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds a read-only text field showing the translated subtype, and a user settings table lookup
    /// whose list is filtered to tables of the ProductMasterTemplate type.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductMasterTemplate> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Width300)
            .WithIsReadOnly(true);

        var userSettingsTables = await ApiClient.GetListObjects<ListUserSettingsTable>();

        formContext.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_UserSettingsTable, x => x.UserSettingsTable, userSettingsTables,
                new NorrorelFilter<ListUserSettingsTable>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUserSettingsTableType.ProductMasterTemplate.Name))
            .WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(
                    NorrorelImage.Information,
                    BestmixToken.Tooltip_FieldInformation.WithParams(NorrorelTranslateToken.Field_UserSettingsTable),
                    BestmixToken.Tooltip_Template_UserSettingsTable,
                    this));
    }

    /// <summary>
    /// Loads equations once and shares the list and one filter among the three lookups, so each
    /// lookup offers only equations whose domain type is Recipe.
    /// </summary>
    public async Task CreateEquationsFormContext()
    {
        var ctx = new NorrorelFormContext<ProductMasterTemplate>(this);

        var equations = await ApiClient.GetListObjects<ListEquation>();

        var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Recipe.Name);

        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_RequirementsEquation, x => x.RequirementsEquation, () => equations, () => equationFilter);
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_EvaluationEquation, x => x.EvaluationEquation, () => equations, () => equationFilter);
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_FinancialEquation, x => x.FinancialEquation, () => equations, () => equationFilter);

        ctx.DynamicEntity = () => Entity;

        EquationsFormContext = ctx;
    }

    /// <summary>
    /// Sends the entered value to the SetBatchWeight API function for the entity; a null value is
    /// passed through as-is.
    /// </summary>
    protected async Task SetBatchWeight(double? arg)
    {
        await ExecuteFunction(ApiFunction.SetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
    }

    #region DefaultLabelSelection
    /// <summary>
    /// Default label selection part, built first in OnAfterEntityOpened.
    /// </summary>
    private DefaultLabelSelectionViewModel<ProductMasterTemplateEditViewModel> _defaultLabelSelectionViewModel;
    public DefaultLabelSelectionViewModel<ProductMasterTemplateEditViewModel> DefaultLabelSelectionViewModel
    {
        get { return _defaultLabelSelectionViewModel; }
        set
        {
            if (Equals(_defaultLabelSelectionViewModel, value))
            {
                return;
            }

            _defaultLabelSelectionViewModel = value;
            OnPropertyChanged(nameof(DefaultLabelSelectionViewModel));
        }
    }

    
    /// <summary>
    /// Builds the default label selection view model for this screen with its grid's user setting
    /// key.
    /// </summary>
    private async Task CreateDefaultLabelSelectionTableGridContext()
    {
        DefaultLabelSelectionViewModel =
            await DefaultLabelSelectionViewModel<ProductMasterTemplateEditViewModel>.Build(
                this, UserSettingKey.ProductMasterTemplate_Edit_DefaultLabelSelectionGrid);
    }
    #endregion

    #region NutrientSelectionTableSelectionValue
    /// <summary>
    /// Nutrient selection table part of the Nutrient selection tab.
    /// </summary>
    private NutrientSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> _nutrientSelectionTableSelectionValueViewModel;
    public NutrientSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> NutrientSelectionTableSelectionValueViewModel
    {
        get { return _nutrientSelectionTableSelectionValueViewModel; }
        set
        {
            if (Equals(_nutrientSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            _nutrientSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged(nameof(NutrientSelectionTableSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built synchronously with two grid layout keys, one of them for the per-folder grid.
    /// </summary>
    private void CreateNutrientSelectionTableGridContext()
    {
        NutrientSelectionTableSelectionValueViewModel =
            NutrientSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel>.Build(
                this, UserSettingKey.ProductMasterTemplate_Edit_NutrientSelectionTableSelectionGrid, UserSettingKey.ProductMasterTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
    }
    #endregion

    #region ParameterSelectionValue
    /// <summary>
    /// Parameters tab part; the select and deselect commands hand off to it when SelectedTabIndex
    /// is TabIndexParameters.
    /// </summary>
    private ParameterSelectionValueViewModel<ProductMasterTemplateEditViewModel> _parameterSelectionValueViewModel;
    public ParameterSelectionValueViewModel<ProductMasterTemplateEditViewModel> ParameterSelectionValueViewModel
    {
        get { return _parameterSelectionValueViewModel; }
        set
        {
            if (Equals(_parameterSelectionValueViewModel, value))
            {
                return;
            }

            _parameterSelectionValueViewModel = value;
            OnPropertyChanged(nameof(ParameterSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built with the ProductMasterTemplate origin and its grid layout key.
    /// </summary>
    private void CreateParameterSelectionGridContext()
    {
        ParameterSelectionValueViewModel = ParameterSelectionValueViewModel<ProductMasterTemplateEditViewModel>.Build(
            this, UserSettingKey.ProductMasterTemplate_Edit_ParameterSelectionGrid, ParameterSelectionValueViewModel<ProductMasterTemplateEditViewModel>.ViewModelOrigin.ProductMasterTemplate);
    }
    #endregion

    #region AllergenSelectionTableSelectionValue
    /// <summary>
    /// Allergen selection table part of the Allergen selections tab.
    /// </summary>
    private AllergenSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> _allergenSelectionTableSelectionValueViewModel;
    public AllergenSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> AllergenSelectionTableSelectionValueViewModel
    {
        get { return _allergenSelectionTableSelectionValueViewModel; }
        set
        {
            if (Equals(_allergenSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            _allergenSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged(nameof(AllergenSelectionTableSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built for the Product domain type with its grid layout key.
    /// </summary>
    private void CreateAllergenSelectionTableGridContext()
    {
        AllergenSelectionTableSelectionValueViewModel =
            AllergenSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel>.Build(this, UserSettingKey.ProductMasterTemplate_Edit_AllergenSelectionTableSelectionGrid, BestmixDomainType.Product);
    }
    #endregion

    #region ClaimSelectionTableSelectionValue
    /// <summary>
    /// Claim selection table part of the Claim selections tab.
    /// </summary>
    private ClaimSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> _claimSelectionTableSelectionValueViewModel;
    public ClaimSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel> ClaimSelectionTableSelectionValueViewModel
    {
        get { return _claimSelectionTableSelectionValueViewModel; }
        set
        {
            if (Equals(_claimSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            _claimSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged(nameof(ClaimSelectionTableSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built with the claim grid layout key.
    /// </summary>
    private void CreateClaimSelectionTableGridContext()
    {
        ClaimSelectionTableSelectionValueViewModel =
            ClaimSelectionTableSelectionValueViewModel<ProductMasterTemplateEditViewModel>.Build(this, UserSettingKey.ProductMasterTemplate_Edit_ClaimSelectionTableSelectionGrid);
    }
    #endregion

    #region Library
    /// <summary>
    /// Library values part of the Library tab.
    /// </summary>
    private LibraryValuesViewModel _libraryValuesViewModel;
    public LibraryValuesViewModel LibraryValuesViewModel
    {
        get { return _libraryValuesViewModel; }
        set
        {
            if (Equals(_libraryValuesViewModel, value))
            {
                return;
            }

            _libraryValuesViewModel = value;
            OnPropertyChanged(nameof(LibraryValuesViewModel));
        }
    }

    /// <summary>
    /// Built from the current Entity with the template origin, so the entity must already be loaded
    /// when this runs.
    /// </summary>
    private async Task CreateLibraryValuesViewModel()
    {
        LibraryValuesViewModel = await LibraryValuesViewModel.Build(Entity, UserSettingKey.ProductMasterTemplate_LibraryValuesGrid, LibraryValuesViewModel.ViewModelOrigin.FromTemplate);
    }
    #endregion

    #region ReportDefinition Selection

    /// <summary>
    /// Report definition selection part of the Reports tab.
    /// </summary>
    private ReportDefinitionSelectionValueViewModel<ProductMasterTemplateEditViewModel> _itemReportDefinitionSelectionValueViewModel;
    public ReportDefinitionSelectionValueViewModel<ProductMasterTemplateEditViewModel> ItemReportDefinitionSelectionValueViewModel
    {
        get { return _itemReportDefinitionSelectionValueViewModel; }
        set
        {
            if (Equals(_itemReportDefinitionSelectionValueViewModel, value))
            {
                return;
            }

            _itemReportDefinitionSelectionValueViewModel = value;
            OnPropertyChanged(nameof(ItemReportDefinitionSelectionValueViewModel));
        }
    }

    /// <summary>
    /// Built with its grid layout key and false passed as its last argument.
    /// </summary>
    private void CreateReportDefinitionSelectionFormContext()
    {
        ItemReportDefinitionSelectionValueViewModel = ReportDefinitionSelectionValueViewModel<ProductMasterTemplateEditViewModel>.Build(this, UserSettingKey.ProductMasterTemplate_Edit_ItemReportDefinitionSelectionGrid, false);
    }

    #endregion

    #region Mandatory
    /// <summary>
    /// Tells tab validation which field names belong to a top-level tab. General combines the bound
    /// fields of the header, general and equations forms plus the label selection name; three other
    /// tabs return one fixed name, and every other tab, Settings included, returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        switch (tabIndex)
        {
            case TabIndexGeneral:
                // EquationsFormContext can be null here when the equation feature is off.
                return [.. TabValidator.GetBoundFields([HeaderFormContext, GeneralParametersFormContext, EquationsFormContext]), "RecipeLabelSettings"];
            case TabIndexNutrientSelection:
                return ["MandatoryNST"];
            case TabIndexAllergenSelections:
                return ["MandatoryAllergenSelectionTable"];
            case TabIndexClaimSelections:
                return ["MandatoryClaimSelectionTable"];
            default:
                return new List<string>();
        }
    }

    /// <summary>
    /// Only General has sub tabs mapped: 0 is the header form, 1 the general parameters form plus
    /// label settings, and 2 the equations form. Any other tab or sub tab returns an empty list.
    /// </summary>
    public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            switch (subTabIndex)
            {
                case 0:
                    return TabValidator.GetBoundFields([HeaderFormContext]);
                case 1:
                    return [.. TabValidator.GetBoundFields([GeneralParametersFormContext]), "RecipeLabelSettings"];
                case 2:
                    return TabValidator.GetBoundFields([EquationsFormContext]);
            }
        }

        return new List<string>();
    }

    /// <summary>
    /// Array with Errors for each Tab (Index is TabIndex)
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// Array of Array (From TabIndex 0 to other Tabs ) to store Errors for sub Tabs (Index is TabIndex and SubTabIndex)
    /// </summary>
    public bool[][] SubTabErrors { get; } = [new bool[10]];
    #endregion
}

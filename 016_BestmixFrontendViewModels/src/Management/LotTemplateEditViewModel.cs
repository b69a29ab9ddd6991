/*
 * Drives the lot template edit screen: a header form, a settings form, an equations form, three
 * grids that edit the template's screen, analysis and tab settings, and a nutrient selection view.
 * OnInitialized chooses the starting tab, builds the two extra form contexts from list objects
 * fetched through ApiClient, and loads one user setting per grid. OnAfterEntityOpened then builds
 * the grids from Entity.TemplateSettings, passing in those user settings, so it relies on
 * OnInitialized having run first. The select and deselect buttons act only on the Settings tab,
 * and SelectedSettingsTabIndex decides which grid they change. TabErrors, SubTabErrors and the
 * GetFieldsOn methods tell tab validation which bound fields belong to which tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Attributes;
using Bestmix.Business.Validators;
using Bestmix.Domain;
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
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Represents a view model for editing a lot template and its settings in screen settings, equations, and grid views.
    /// </summary>
    /// <remarks>This view model manages the state and behavior for editing lot templates, including tab
    /// navigation, user settings controls, and context menu actions for various grid contexts. It coordinates the
    /// initialization of form and grid contexts specific to lot templates and their configuration, enabling users to
    /// customize lot templates and associated settings within the application. LotTemplateEditViewModel is typically
    /// used in scenarios where users need to configure lot template options, manage tab selections, and interact with
    /// analysis, field configuration, and tab settings grids.</remarks>
    public class LotTemplateEditViewModel : EditViewModelBase<LotTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation
    {
        #region Tab

        /// <summary>
        /// Backing field for the top-level tab. The constants below are the indices that
        /// SelectedTabIndex is compared against in OnInitialized, in the select functions and in
        /// GetFieldsOnTab.
        /// </summary>
        private int _selectedTabIndex;
        private const int TabIndexGeneral = 0;
        private const int TabIndexSettings = 1;
        private const int TabIndexNutrientSelection = 2;

        /// <summary>
        /// Raises PropertyChanged only when the index actually changes, so setting the same tab
        /// again causes no notification.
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
        /// Index of the sub-tab inside the Settings tab. The select functions use it to pick which
        /// of the three settings grids to change.
        /// </summary>
        private int _selectedSettingsTabIndex;

        public int SelectedSettingsTabIndex
        {
            get => _selectedSettingsTabIndex;
            set
            {
                if (_selectedSettingsTabIndex == value) return;
                _selectedSettingsTabIndex = value;
                OnPropertyChanged(nameof(SelectedSettingsTabIndex));
            }
        }

        /// <summary>
        /// Settings sub-tab indices: 0 is field configuration, 1 is analysis and 2 is tabs. They
        /// are properties rather than constants, so the code compares them with if chains instead
        /// of switch patterns.
        /// </summary>
        protected int TabIndexFieldConfigurationSettings => 0;

        protected int TabIndexAnalysisSettings => 1;

        protected int TabIndexTabSettings => 2;

        /// <summary>
        /// Separate from SelectedSettingsTabIndex. The row and column select functions never read
        /// this value.
        /// </summary>
        private int _selectedSubTabIndex;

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

        /// <summary>
        /// Re-evaluated from the user's function permissions on every read. No change notification
        /// is raised for it.
        /// </summary>
        public bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.LotTemplateEdit_Tab_ScreenSettings);
        
        public bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.LotTemplateEdit_Tab_NutrientSelections);

        /// <summary>
        /// Shown only when the entity's subtype is the product lot subtype. While Entity is null,
        /// the left side is null, so the comparison is made against null.
        /// </summary>
        public bool IsEquationsVisible => Entity?.DomainSubTypeName == BestmixLotSubType.ProductLot.Name;
        #endregion

        #region Settings

        /// <summary>
        /// Both contexts are replaced wholesale by CreateSettingsFormContext and
        /// CreateEquationsFormContext. GetFieldsOnTab and GetFieldsOnSubTab read their bound fields
        /// for validation.
        /// </summary>
        private NorrorelFormContext<LotTemplate> _settingsFormContext;
        private NorrorelFormContext<LotTemplate> _equationsFormContext;

        /// <summary>
        /// Assigning a different context instance raises PropertyChanged so bound views rebind.
        /// Assigning an equal instance is ignored.
        /// </summary>
        public NorrorelFormContext<LotTemplate> SettingsFormContext
        {
            get => _settingsFormContext;
            set
            {
                if (Equals(_settingsFormContext, value))
                    return;
                _settingsFormContext = value;
                OnPropertyChanged(nameof(SettingsFormContext));
            }
        }

        public NorrorelFormContext<LotTemplate> EquationsFormContext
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

        #endregion

        #region Defaults

        /// <summary>
        /// The grid contexts are created in OnAfterEntityOpened. The user settings that store each
        /// grid's layout are obtained earlier, in OnInitialized.
        /// </summary>
        private NorrorelGridContext<FormPropertySettingRow> _fieldConfigurationScreenSettingsGridContext;
        private NorrorelGridContext<GridColumnSettingRow> _analysisGridContext;
        private NorrorelGridContext<TabSettingRow> _lotTabsGridContext;
        private IControlUserSetting _fieldConfigurationsGridUserSettings;
        private IControlUserSetting _analysisGridUserSettings;
        private IControlUserSetting _tabsGridUserSettings;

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

        public NorrorelGridContext<GridColumnSettingRow> AnalysisGridContext
        {
            get => _analysisGridContext;
            set
            {
                if (Equals(_analysisGridContext, value)) 
                    return;
                _analysisGridContext = value;
                OnPropertyChanged(nameof(AnalysisGridContext));
            }
        }

        public NorrorelGridContext<TabSettingRow> LotTabsGridContext
        {
            get => _lotTabsGridContext;
            set
            {
                if (Equals(_lotTabsGridContext, value)) 
                    return;
                _lotTabsGridContext = value;
                OnPropertyChanged(nameof(LotTabsGridContext));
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

        public IControlUserSetting AnalysisGridUserSettings
        {
            get => _analysisGridUserSettings;
            set
            {
                if (Equals(_analysisGridUserSettings, value))
                    return;
                _analysisGridUserSettings = value;
                OnPropertyChanged(nameof(AnalysisGridUserSettings));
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

        /// <summary>
        /// The base initialization runs first. The two form contexts are then built one after the
        /// other, each awaiting its own API fetches, before the grid user settings are loaded.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // A newly created template opens on the General tab (0). An existing one opens
            // directly on the Settings tab (1).
            SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexSettings;

            await CreateSettingsFormContext();
            await CreateEquationsFormContext();
            // GetOrCreateUserSetting is called with a separate key per grid, so each grid keeps
            // its own stored layout.
            FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LotTemplate_Edit_FieldConfigurationsGrid);
            AnalysisGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LotTemplate_Edit_AnalysisGrid);
            TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LotTemplate_Edit_TabsGrid);
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            _ = new ApplicationSettings(ClientContext);

            // The field configuration grid edits IntermediateScreenSettings for the Lot domain
            // type and the entity's subtype. Each grid gets its own collection from
            // GetSelectFunctions, because every call creates new button instances.
            FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<LotFormFieldKey>(Entity.TemplateSettings.IntermediateScreenSettings, FieldConfigurationsGridUserSettings, Permissions, BestmixDomainType.Lot, Entity.DomainSubType, true);
            FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();

            // The analysis grid edits AnalysisSettings. The tabs grid below edits TabSettings and,
            // like the field configuration grid, also receives Permissions.
            AnalysisGridContext = TemplateSettingsHelper.CreateAnalysisColumnsGridContext<LotAnalysisGridFieldKey>(Entity.TemplateSettings.AnalysisSettings, AnalysisGridUserSettings);
            AnalysisGridContext.ContextMenuItems = GetSelectFunctions();

            LotTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<LotTabKey>(Entity.TemplateSettings.TabSettings, TabsGridUserSettings, Permissions);
            LotTabsGridContext.ContextMenuItems = GetSelectFunctions();

            CreateNutrientSelectionTableGridContext();

            // The validator is assigned last, after every grid and the nutrient selection view
            // model have been set.
            Validator = new LotTemplateValidator(this);
        }

        #endregion

        /// <summary>
        /// Adds a Type field to the header after the base fields. It shows the translated name of
        /// the entity's subtype, is read-only and binds one way, so the value is never written
        /// back.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<LotTemplate> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Add some additional non-editable fields
            formContext
            .AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.MediumLarge)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);
        }

        public override async Task OnAfterEntitySaved()
        {
            await base.OnAfterEntitySaved();
        }

        /// <summary>
        /// Puts the same four select and deselect buttons into button group 50. This is a separate
        /// collection from the grid context menus, built by another GetSelectFunctions call.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
        }

        /// <summary>
        /// Builds four buttons: select row, deselect row, select column and deselect column. Each
        /// button's visibility depends on HasAccessUpdate. Row buttons are enabled through
        /// CanSetSelectRows and column buttons through CanSetSelectColumn, which checks the state
        /// before the action runs.
        /// </summary>
        private NorrorelMenuItemCollection GetSelectFunctions()
        {
            var selectFunctionButtons = new NorrorelMenuItemCollection();
            selectFunctionButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_SelectRow,
                    BestmixImage.SelectRow,
                    CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows),
                    () => HasAccessUpdate,
                    240));
            selectFunctionButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_DeselectRow,
                    BestmixImage.DeselectRow,
                    CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows),
                    () => HasAccessUpdate,
                    250));
            selectFunctionButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_SelectColumn,
                    BestmixImage.SelectColumn,
                    CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn),
                    () => HasAccessUpdate,
                    260));
            selectFunctionButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_DeselectColumn,
                    BestmixImage.DeselectColumn,
                    CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn),
                    () => HasAccessUpdate,
                    270));

            return selectFunctionButtons;
        }

        /// <summary>
        /// Sets or clears flags on the highlighted rows of the current settings grid. It does
        /// nothing unless the Settings tab is active. The grid contexts are dereferenced without
        /// null checks, so they must already exist from OnAfterEntityOpened. CanSetSelectRows
        /// guards the button for that case.
        /// </summary>
        public void SetSelectRows(bool select)
        {
            if (SelectedTabIndex != TabIndexSettings) return;

            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty()) return;
                // Each flag is skipped on its own if the row locks it. For example, deselecting a
                // row whose IsMandatoryReadonly is true leaves IsUserMandatory unchanged but still
                // clears IsVisibleNew and IsVisibleEdit, unless those flags are disabled too.
                FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(s =>
                {
                    if (s.IsMandatoryReadonly == false )
                        s.Setting.IsUserMandatory = select;

                    if (s.IsSettingDisabledForNew == false )
                        s.Setting.IsVisibleNew = select;

                    if (s.IsSettingDisabledForEdit == false )
                        s.Setting.IsVisibleEdit = select;
                });
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisGridContext.SelectedItems.IsNullOrEmpty()) return;
                AnalysisGridContext.SelectedItems.ForEach(s =>
                {
                    // Analysis rows have no lock flag, so every selected row's visibility is set.
                    s.Setting.IsVisible = select;
                });
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (LotTabsGridContext.SelectedItems.IsNullOrEmpty()) return;
                // Read-only tab rows are filtered out, so their visibility never changes from
                // here.
                LotTabsGridContext.SelectedItems.Where(s => s.IsReadOnly == false).ForEach(s =>
                {
                    s.Setting.IsVisible = select;
                });
            }
        }

        /// <summary>
        /// Mirrors the dispatch in SetSelectRows but uses null-conditional access. A missing grid
        /// or selection yields a null bool, and comparing it with false returns false, so the
        /// button stays disabled.
        /// </summary>
        public bool CanSetSelectRows()
        {
            if (SelectedTabIndex != TabIndexSettings) return false;

            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                return FieldConfigurationScreenSettingsGridContext?.SelectedItems?.IsNullOrEmpty() == false;
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                return AnalysisGridContext?.SelectedItems?.IsNullOrEmpty() == false;
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                return LotTabsGridContext?.SelectedItems?.IsNullOrEmpty() == false;
            };

            return false;
        }

        /// <summary>
        /// Applies a value to every visible row of the current settings grid for one column, chosen
        /// by the selected column's header token. Columns that do not match any case are ignored,
        /// even when CanSetSelectColumn allowed the command.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            if (SelectedTabIndex != TabIndexSettings) return;

            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null) return;

                // OfType keeps only rows of the grid's row type from VisibleItems. The method
                // returns early when no such rows exist.
                var allItems = FieldConfigurationScreenSettingsGridContext?.VisibleItems()?.OfType<FormPropertySettingRow>();
                if (allItems.IsNullOrEmpty()) return;

                // The header token name is compared with the nameof of the translate-token
                // members, so the cases depend on the column headers using exactly those tokens.
                switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                {
                    case nameof(NorrorelTranslateToken.Field_AvailableCreateNewForm):
                        allItems.ForEach(s =>
                        {
                            // In column mode the create and edit flags are guarded by
                            // IsSettingReadOnlyForNew and IsSettingReadOnlyForEdit, not the
                            // Disabled flags that SetSelectRows checks.
                            if (s.IsSettingReadOnlyForNew == false )
                                s.Setting.IsVisibleNew = select;
                        });
                        break;
                    case nameof(NorrorelTranslateToken.Field_AvailableEditForm):
                        allItems.ForEach(s =>
                        {
                            if (s.IsSettingReadOnlyForEdit == false )
                                s.Setting.IsVisibleEdit = select;
                        });
                        break;
                    case nameof(NorrorelTranslateToken.Field_Mandatory):
                        allItems.ForEach(s =>
                        {
                            if (s.IsMandatoryReadonly == false )
                            {
                                s.Setting.IsUserMandatory = select;

                                // Making a field mandatory also makes it visible wherever its key
                                // setting's availability is not Disabled. For example, with
                                // AvailabilityForNew Disabled and AvailabilityForEdit not
                                // Disabled, IsVisibleNew becomes false and IsVisibleEdit becomes
                                // true. Clearing Mandatory leaves visibility as it was.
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
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                if (AnalysisGridContext.SelectedColumn == null) return;

                var allItems = AnalysisGridContext?.VisibleItems()?.OfType<GridColumnSettingRow>();
                if (allItems.IsNullOrEmpty()) return;

                // Only the Available column is handled for analysis rows. Every visible row's
                // IsVisible is set, with no read-only check.
                if (AnalysisGridContext.SelectedColumn.HeaderTokenName == nameof(NorrorelTranslateToken.Field_Available))
                {
                    allItems.ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                if (LotTabsGridContext.SelectedColumn == null) return;

                var allItems = LotTabsGridContext?.VisibleItems()?.OfType<TabSettingRow>();
                if (allItems.IsNullOrEmpty()) return;

                if (LotTabsGridContext.SelectedColumn.HeaderTokenName == nameof(NorrorelTranslateToken.Field_Available))
                {
                    // Tab rows marked read-only keep their visibility when the whole Available
                    // column is set.
                    allItems.Where(s => s.IsReadOnly == false).ForEach(s =>
                    {
                        s.Setting.IsVisible = select;
                    });
                }
            }
        }

        /// <summary>
        /// Enables the column buttons only on the Settings tab, and only when the current grid has
        /// a selected column of the BooleanCheckBox field type. A missing grid or column
        /// short-circuits to false.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            if (SelectedTabIndex != TabIndexSettings) return false;

            if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
            {
                return FieldConfigurationScreenSettingsGridContext?.SelectedColumn != null &&
                        FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldType.BooleanCheckBox;
            }
            else if (SelectedSettingsTabIndex == TabIndexAnalysisSettings)
            {
                return AnalysisGridContext?.SelectedColumn != null &&
                        AnalysisGridContext.SelectedColumn.FieldType == Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldType.BooleanCheckBox;
            }
            else if (SelectedSettingsTabIndex == TabIndexTabSettings)
            {
                return LotTabsGridContext?.SelectedColumn != null &&
                        LotTabsGridContext.SelectedColumn.FieldType == Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridFieldType.BooleanCheckBox;
            }

            return false;
        }
        
        /// <summary>
        /// Fetches sites, statuses, nutrient tolerance tables and lot packagings before adding any
        /// field, so the lookups have their data ready. Only sites that are not system sites,
        /// statuses whose domain type is Lot and packagings with a weight unit are offered.
        /// Tolerance tables are offered unfiltered.
        /// </summary>
        public async Task CreateSettingsFormContext()
        {
            var ctx = new NorrorelFormContext<LotTemplate>(this);

            var sitesList = await ApiClient.GetListObjects<ListSite>();
            var sites = sitesList.Where(x => x.SystemSite == false);

            var statusesList = await ApiClient.GetListObjects<ListStatus>();
            var statuses = statusesList.Where(status => status.ForDomainTypeName == BestmixDomainType.Lot.Name).ToList();

            var nutrientToleranceTables = await ApiClient.GetListObjects<ListNutrientToleranceTable>();

            var packagingsList = await ApiClient.GetListObjects<ListLotPackaging>();
            var packagings = packagingsList.Where(x => x.Unit.UnitType == BestmixUnitType.WeightUnit);

            // The lookups receive lambdas over the fetched lists. The site and packaging Where
            // queries are deferred and are re-run over the already-fetched lists on each call,
            // while the statuses are materialized once with ToList.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Site, x => x.Site, () => sites);
            ctx.AddFieldCheckBox(BestmixToken.Field_UnlimitedQuantity, x => x.HasUnlimitedQuantity);

            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Status, x => x.Status, () => statuses);
            ctx.AddFieldForeignKeyLookup(this, this, BestmixDomainType.NutrientToleranceTable.TranslateToken, x => x.NutrientToleranceTable, () => nutrientToleranceTables);
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Packaging, x => x.LotPackaging, () => packagings);

            // Needed so that code behind gets called
            ctx.DynamicEntity = () => Entity;

            SettingsFormContext = ctx;
        }

        /// <summary>
        /// Offers only equations the user has read permission for and whose domain type is
        /// Ingredient. The list is fetched once, when the context is built.
        /// </summary>
        public async Task CreateEquationsFormContext()
        {
            var ctx = new NorrorelFormContext<LotTemplate>(this);

            // Ingredient equations
            var equationsList = await ApiClient.GetListObjects<ListEquation>();
            var equations = equationsList.Where(x => x.HasReadPermission && x.ForDomainType == BestmixDomainType.Ingredient);

            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Equation, x => x.Equation, () => equations);


            // Needed so that code behind gets called
            ctx.DynamicEntity = () => Entity;

            EquationsFormContext = ctx;
        }

        #region Nutrient Selection

        /// <summary>
        /// Holds the nutrient selection table view, built once per opened entity by
        /// CreateNutrientSelectionTableGridContext.
        /// </summary>
        private NutrientSelectionTableSelectionValueViewModel<LotTemplateEditViewModel> _nutrientSelectionTableSelectionValueViewModel;

        public NutrientSelectionTableSelectionValueViewModel<LotTemplateEditViewModel> NutrientSelectionTableSelectionValueViewModel
        {
            get => _nutrientSelectionTableSelectionValueViewModel;
            set
            {
                if (Equals(_nutrientSelectionTableSelectionValueViewModel, value))
                    return;
                _nutrientSelectionTableSelectionValueViewModel = value;
                OnPropertyChanged(nameof(NutrientSelectionTableSelectionValueViewModel));
            }
        }

        /// <summary>
        /// The view is built with this view model as its owner and with two user setting keys, one
        /// per nutrient selection table and one per folder, so each grid variant stores its own
        /// layout.
        /// </summary>
        private void CreateNutrientSelectionTableGridContext()
        {
            NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel<LotTemplateEditViewModel>.Build(
                viewModel: this,
                userSettingKeyPerNst: UserSettingKey.LotTemplate_Edit_NutrientSelectionTableSelectionGrid,
                userSettingKeyPerFolder: UserSettingKey.LotTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Error flags per top-level tab, with room for ten tabs. SubTabErrors has a single inner
        /// array, which matches GetFieldsOnSubTab returning fields only for the General tab.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];
        public bool[][] SubTabErrors { get; } = new bool[][]
        {
                new bool[10],
        };

        /// <summary>
        /// The General tab collects the bound fields of the header, settings and equations contexts
        /// together. The nutrient selection tab reports the fixed name "MandatoryNST". The Settings
        /// tab and any other index return an empty list, so no field errors are attributed to them.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex) =>
            tabIndex switch
            {
                TabIndexGeneral =>
                    TabValidator.GetBoundFields(HeaderFormContext, SettingsFormContext, EquationsFormContext),
                TabIndexNutrientSelection =>
                    new List<string> { "MandatoryNST" },
                _ => new List<string>()
            };

        /// <summary>
        /// Inside the General tab, sub-tab 0 maps to the header form, 1 to the settings form and 2
        /// to the equations form. Any other combination yields an empty list.
        /// </summary>
        public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
        {
            if (tabIndex == TabIndexGeneral)
            {
                return subTabIndex switch
                {
                    0 => TabValidator.GetBoundFields(HeaderFormContext),
                    1 => TabValidator.GetBoundFields(SettingsFormContext),
                    2 => TabValidator.GetBoundFields(EquationsFormContext),
                    _ => new List<string>()
                };
            }
            return new List<string>();
        }

        #endregion
    }
}

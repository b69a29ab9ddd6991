/*
 * Edits a contract template across three tabs: general, screen settings and nutrient selection.
 * OnInitialized picks the starting tab, builds the settings form (its status lookup is fetched
 * from the API) and loads the user settings for two grids. OnAfterEntityOpened passes those user
 * settings, with the entity's template settings, into the field-configuration grid and the tabs
 * grid, then builds the nutrient selection view model and the validator. Four select/deselect
 * buttons appear both in the grids' context menus and in the button bar; what they change depends
 * on SelectedTabIndex and SelectedScreenSettingsSubTabIndex. GetFieldsOnTab and GetFieldsOnSubTab
 * report which bound fields belong to each tab for error marking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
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
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// The two validation interfaces are served by TabErrors and SubTabErrors together with
    /// GetFieldsOnTab and GetFieldsOnSubTab, which map tab indexes to field names.
    /// </summary>
    public sealed class ContractTemplateEditViewModel : EditViewModelBase<ContractTemplate>, IHasTabIndexValidation, IHasSubTabIndexValidation
    {
        /// <summary>
        /// Top-level tab indexes. The select/deselect commands act only while SelectedTabIndex
        /// equals TabIndexScreenSettings (1).
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexScreenSettings = 1;
        private const int TabIndexNutrientSelection = 2;

        private int _selectedTabIndex;
        private int _selectedSubTabIndex;

        /// <summary>
        /// Subtabs of the general tab; only GetFieldsOnSubTab reads them, to split header fields
        /// from settings fields.
        /// </summary>
        private const int SubTabIndexGeneralHeader = 0;
        private const int SubTabIndexGeneralSettings = 1;

        /// <summary>
        /// Subtabs of the screen settings tab. They decide whether the select commands work on the
        /// field-configuration grid (0) or the tabs grid (1).
        /// </summary>
        private const int SubTabIndexScreenSettingsFieldConfigurationSettings = 0;
        private const int SubTabIndexScreenSettingsTabSettings = 1;

        /// <summary>
        /// Kept apart from _selectedSubTabIndex: the select commands read this index, and
        /// GetFieldsOnSubTab uses its own subtab index for the general tab.
        /// </summary>
        private int _selectedScreenSettingsSubTabIndex;

        private NorrorelFormContext<ContractTemplate>? _settingsFormContext;
        private NorrorelGridContext<FormPropertySettingRow>? _fieldConfigurationScreenSettingsGridContext;
        private NorrorelGridContext<TabSettingRow>? _tabsGridContext;

        private IControlUserSetting? _fieldConfigurationsGridUserSettings;
        private IControlUserSetting? _tabsGridUserSettings;
        
        /// <summary>
        /// Ten flags indexed by tab index, although only indexes 0 to 2 are defined here.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];
        /// <summary>
        /// Only one inner array exists, so only outer index 0 is present. That matches
        /// TabIndexGeneral, the only tab for which GetFieldsOnSubTab returns fields.
        /// </summary>
        public bool[][] SubTabErrors { get; } = [new bool[10]];
        
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Returning on an unchanged value stops a change notification from being raised
                // when nothing changed.
                if (_selectedTabIndex == value)
                    return;
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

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

        public int SelectedScreenSettingsSubTabIndex
        {
            get => _selectedScreenSettingsSubTabIndex;
            set
            {
                if (_selectedScreenSettingsSubTabIndex == value)
                    return;
                _selectedScreenSettingsSubTabIndex = value;
                OnPropertyChanged(nameof(SelectedScreenSettingsSubTabIndex));
            }
        }

        /// <summary>
        /// Evaluated on every read from Permissions, so the tab follows the current function
        /// permissions rather than a cached value.
        /// </summary>
        public bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ContractTemplateEdit_Tab_NutrientSelections);

        public bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(
            BestmixFunctionPermission.ContractTemplateEdit_Tab_ScreenSettings);
		
        public NorrorelFormContext<ContractTemplate>? SettingsFormContext
        {
            get => _settingsFormContext;
            set
            {
                // Same guard pattern as the index setters; the bindings are notified only when a
                // different context is assigned.
                if (Equals(_settingsFormContext, value))
                    return;
                _settingsFormContext = value;
                OnPropertyChanged(nameof(SettingsFormContext));
            }
        }
        
        public NorrorelGridContext<FormPropertySettingRow>? FieldConfigurationScreenSettingsGridContext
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
        
        public NorrorelGridContext<TabSettingRow>? TabsGridContext
        {
            get => _tabsGridContext;
            set
            {
                if (Equals(_tabsGridContext, value))
                    return;
                _tabsGridContext = value;
                OnPropertyChanged(nameof(TabsGridContext));
            }
        }

        public IControlUserSetting? FieldConfigurationsGridUserSettings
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
        
        public IControlUserSetting? TabsGridUserSettings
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
        /// Generic over this view model type and assigned once per opened entity by
        /// CreateNutrientSelectionTableGridContext.
        /// </summary>
        private NutrientSelectionTableSelectionValueViewModel<ContractTemplateEditViewModel>? _nutrientSelectionTableSelectionValueViewModel;

        public NutrientSelectionTableSelectionValueViewModel<ContractTemplateEditViewModel>? NutrientSelectionTableSelectionValueViewModel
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
        /// Runs the base initialization first, then prepares what OnAfterEntityOpened later needs:
        /// the settings form and both grid user settings.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Index 1 is TabIndexScreenSettings, the tab where the select/deselect buttons take
            // effect.
            SelectedTabIndex = IsNewlyCreatedEntity ? 0 : 1; //Open the second tab for existing entities.
            // Awaited, so the status list is loaded before the grid user settings are read.
            await CreateSettingsFormContext();
            // GetOrCreate returns a stored setting for the key or makes a new one. Both values are
            // handed to the grid builders in OnAfterEntityOpened; they are still null if that runs
            // first.
            FieldConfigurationsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ContractTemplate_Edit_FieldConfigurationsGrid);
            TabsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ContractTemplate_Edit_TabsGrid);
        }

        /// <summary>
        /// Builds every context that depends on the opened Entity and ends by creating the
        /// validator, once all grids exist.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();
            // The field-configuration grid is built from the entity's own template settings, so
            // the row actions below edit settings that belong to this entity.
            var screenSettings = Entity.TemplateSettings.IntermediateScreenSettings;

            // The grid is typed by ContractFormFieldKey and scoped to the Contract domain type
            // plus the entity's subtype, so only contract form fields are listed.
            FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<ContractFormFieldKey>(screenSettings, FieldConfigurationsGridUserSettings, Permissions, BestmixDomainType.Contract, Entity.DomainSubType,
                true, null, null);
            // One collection instance is shared by the context menus of both grids; the button bar
            // gets its own collection from a separate call.
            var contextMenuItems = GetSelectionMenuItems();
            FieldConfigurationScreenSettingsGridContext.ContextMenuItems = contextMenuItems;

            // Tab rows come from Entity.TemplateSettings.TabSettings and are typed by
            // ContractTabKey.
            TabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<ContractTabKey>(Entity.TemplateSettings.TabSettings, TabsGridUserSettings, Permissions, null);
            TabsGridContext.ContextMenuItems = contextMenuItems;
            
            // Rebuilt on every entity open, replacing any earlier nutrient selection view model.
            CreateNutrientSelectionTableGridContext();
            
            // The validator is created with this view model, after all grids and contexts have
            // been assigned.
            Validator = new ContractTemplateValidator(this);
        }
        
        /// <summary>
        /// Adds the same four select/deselect buttons to button group 50, next to whatever the base
        /// bar already holds.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            // GetSelectionMenuItems builds fresh button instances, so these are separate objects
            // from the context-menu buttons.
            var selectionMenuItems = GetSelectionMenuItems().ToArray();
            buttonGroupsCollection.AddToSpecificGroup(50, selectionMenuItems);
        }
        
        /// <summary>
        /// Adds a read-only, one-way text field to the header showing the translated name of the
        /// entity's subtype.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ContractTemplate> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);
            
            // The path DomainSubType.TranslateToken.TokenTranslatedValue is read only, never
            // written back, because the field is one-way bound.
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.W300).WithIsReadOnly(true).WithIsOneWayBinding(true);
        }

        /// <summary>
        /// Builds the settings form, whose only field is a status lookup.
        /// </summary>
        private async Task CreateSettingsFormContext()
        {
            var ctx = new NorrorelFormContext<ContractTemplate>(this);
            // Filters list objects by DomainSubTypeName equal to the contract status type name, so
            // only contract statuses are offered.
            var filterStatus = ApiFilter.ForField("DomainSubTypeName", BestmixStatusType.ContractStatus.Name);
            // The status list is fetched once here. The lookup lambda below returns this same
            // captured list on every call.
            var statuses = await ApiClient.GetListObjects<ListStatus>(filterStatus);
            // The lookup is bound to the Status property and labelled with the status field token.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Status, x => x.Status, () => statuses);
            // A delegate is used so the form reads Entity each time it is invoked, rather than
            // keeping the entity that existed when the form was built.
            ctx.DynamicEntity = () => Entity;
            
            SettingsFormContext = ctx;
        }

        /// <summary>
        /// Builds the nutrient selection view model with one user-setting key for its selection
        /// grid and one for its per-folder grid.
        /// </summary>
        private void CreateNutrientSelectionTableGridContext()
        {
            NutrientSelectionTableSelectionValueViewModel = NutrientSelectionTableSelectionValueViewModel<ContractTemplateEditViewModel>.Build(this, UserSettingKey.LotTemplate_Edit_NutrientSelectionTableSelectionGrid,
                UserSettingKey.LotTemplate_Edit_NutrientSelectionTableSelectionPerFolderGrid);
        }

        /// <summary>
        /// Four buttons with order values 240, 250, 260 and 270. All are shown only while
        /// HasAccessUpdate is true. The row pair is enabled by CanSetSelectRows and the column pair
        /// by CanSetSelectColumn.
        /// </summary>
        private NorrorelMenuItemCollection GetSelectionMenuItems()
        {
            var result = new NorrorelMenuItemCollection();

            result.Add(
                new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow,
                        CommandBuilder.Create(() => SetSelectRows(true), CanSetSelectRows),
                        () => HasAccessUpdate, 240)
            );
            result.Add(
                new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow,
                        CommandBuilder.Create(() => SetSelectRows(false), CanSetSelectRows),
                        () => HasAccessUpdate, 250)
            );

            result.Add(
                new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn,
                        CommandBuilder.Create(() => SetSelectColumns(true), CanSetSelectColumn),
                        () => HasAccessUpdate, 260));
            result.Add(
                new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn,
                        CommandBuilder.Create(() => SetSelectColumns(false), CanSetSelectColumn),
                        () => HasAccessUpdate, 270));

            return result;
        }

        /// <summary>
        /// Sets or clears flags on the selected rows of the active screen settings grid. On any
        /// other tab or subtab it does nothing.
        /// </summary>
        public void SetSelectRows(bool select)
        {
            switch (SelectedTabIndex)
            {
                case (TabIndexScreenSettings):
                {
                    switch (SelectedScreenSettingsSubTabIndex)
                    {
                        case (SubTabIndexScreenSettingsFieldConfigurationSettings):
                        {
                            // Returns with no change when no row is selected.
                            if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty()) return;

                            foreach (var row in FieldConfigurationScreenSettingsGridContext.SelectedItems)
                            {
                                // Each flag is changed only if that row does not lock it. Example:
                                // a row with IsMandatoryReadonly true and both disabled flags
                                // false keeps its mandatory value but still has both visibility
                                // flags set to select.
                                if (!row.IsMandatoryReadonly)
                                    row.Setting.IsUserMandatory = select;
                                
                                if (!row.IsSettingDisabledForNew)
                                    row.Setting.IsVisibleNew = select;

                                if (!row.IsSettingDisabledForEdit)
                                    row.Setting.IsVisibleEdit = select;
                            }
                        }
                        break;
                        case (SubTabIndexScreenSettingsTabSettings):
                        {
                            // Returns when nothing is selected in the tabs grid.
                            if (TabsGridContext.SelectedItems.IsNullOrEmpty()) return;

                            // Read-only tab rows are skipped, so their IsVisible never changes.
                            foreach (var row in TabsGridContext.SelectedItems.Where(s => !s.IsReadOnly))
                            {
                                row.Setting.IsVisible = select;
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Follows the same dispatch as SetSelectRows. It is true only on the screen settings tab
        /// when the active grid exists and has a selection.
        /// </summary>
        public bool CanSetSelectRows()
        {
            switch (SelectedTabIndex)
            {
                case (TabIndexScreenSettings):
                {
                    switch (SelectedScreenSettingsSubTabIndex)
                    {
                        case (SubTabIndexScreenSettingsFieldConfigurationSettings):
                        {
                            return FieldConfigurationScreenSettingsGridContext != null && !FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty();
                        }
                        case (SubTabIndexScreenSettingsTabSettings):
                        {
                            return TabsGridContext != null && !TabsGridContext.SelectedItems.IsNullOrEmpty();
                        }
                        default: return false;
                    }
                }
                default: return false;
            }
        }

        /// <summary>
        /// Unlike SetSelectRows, this acts on every row returned by VisibleItems of the active
        /// grid, choosing one flag by the selected column.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            switch (SelectedTabIndex)
            {
                case (TabIndexScreenSettings):
                {
                    switch (SelectedScreenSettingsSubTabIndex)
                    {
                        case (SubTabIndexScreenSettingsFieldConfigurationSettings):
                        {
                            // With no selected column there is no flag to change, so nothing
                            // happens.
                            if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null) return;
                            // OfType keeps only FormPropertySettingRow items. The empty check
                            // below stops the loops when no rows remain.
                            var rows = FieldConfigurationScreenSettingsGridContext?.VisibleItems().OfType<FormPropertySettingRow>();
                            if (rows.IsNullOrEmpty()) return;

                            // The column is recognised by its header token name. A column with any
                            // other name changes nothing, even though CanSetSelectColumn enabled
                            // the command.
                            switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                            {
                                case "Field_AvailableCreateNewForm":
                                {
                                    foreach (var row in rows)
                                    {
                                        // This path checks IsSettingReadOnlyForNew, while
                                        // SetSelectRows checks IsSettingDisabledForNew for the
                                        // same flag, so the two commands can skip different rows.
                                        if (!row.IsSettingReadOnlyForNew)
                                            row.Setting.IsVisibleNew = select;
                                    }
                                }
                                    break;
                                case "Field_AvailableEditForm":
                                {
                                    foreach (var row in rows)
                                    {
                                        // As in the create-form case, rows with
                                        // IsSettingReadOnlyForEdit keep their IsVisibleEdit value.
                                        if (!row.IsSettingReadOnlyForEdit)
                                            row.Setting.IsVisibleEdit = select;
                                    }
                                }
                                    break;
                                case "Field_Mandatory":
                                {
                                    foreach (var row in rows)
                                    {
                                        if (!row.IsMandatoryReadonly)
                                        {
                                            // On deselect only IsUserMandatory is cleared; the
                                            // visibility flags keep their values.
                                            row.Setting.IsUserMandatory = select;

                                                if (select)
                                                {
                                                    // Mandatory on its own isn't enough. When a field is
                                                    // made mandatory, it is also shown on every form its
                                                    // key setting allows. A field whose availability is
                                                    // Disabled is switched off instead.
                                                    row.Setting.IsVisibleNew = row.KeySetting.AvailabilityForNew != AvailabilitySetting.Disabled;
                                                    // Example: AvailabilityForNew is Disabled and
                                                    // AvailabilityForEdit is any other value. After
                                                    // selecting the column, IsVisibleNew is false and
                                                    // IsVisibleEdit is true.
                                                    row.Setting.IsVisibleEdit = row.KeySetting.AvailabilityForEdit != AvailabilitySetting.Disabled;
                                                }
                                        }
                                    }
                                }
                                    break;
                            }
                        }
                        break;
                        case (SubTabIndexScreenSettingsTabSettings):
                        {
                            if (TabsGridContext.SelectedColumn == null) return;
                            var rows = TabsGridContext?.VisibleItems().OfType<TabSettingRow>();
                            if (rows.IsNullOrEmpty()) return;

                            // The tabs grid handles only the Field_Available column.
                            switch (TabsGridContext.SelectedColumn.HeaderTokenName)
                            {
                                case "Field_Available":
                                {
                                    // Read-only tab rows are skipped here as they are in the
                                    // row-based command.
                                    foreach (var row in rows.Where(s => !s.IsReadOnly))
                                    {
                                        row.Setting.IsVisible = select;
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// True only on the screen settings tab when the active grid's selected column has field
        /// type OneByTwo. A null grid or null column gives false through the null-conditional
        /// pattern.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            switch (SelectedTabIndex)
            {
                case (TabIndexScreenSettings):
                {
                    switch (SelectedScreenSettingsSubTabIndex)
                    {
                        case (SubTabIndexScreenSettingsFieldConfigurationSettings):
                            return FieldConfigurationScreenSettingsGridContext?.SelectedColumn is { FieldType: NorrorelGridFieldType.OneByTwo };

                        case (SubTabIndexScreenSettingsTabSettings):
                            return TabsGridContext?.SelectedColumn is { FieldType: NorrorelGridFieldType.OneByTwo };

                        default: return false;
                    }
                }
                default: return false;
            }
        }

        /// <summary>
        /// General collects the bound fields of both the header and settings forms. Nutrient
        /// selection reports the single name "MandatoryNST". Screen settings and any other index
        /// return an empty list, so no field error marks those tabs.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            List<string> fields = tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext, SettingsFormContext),
                TabIndexNutrientSelection => new List<string> { "MandatoryNST" },
                _ => new List<string>()
            };

            return fields;
        }

        /// <summary>
        /// Only the general tab is split: subtab 0 maps to header form fields and subtab 1 to
        /// settings form fields. Every other tab or subtab returns an empty list.
        /// </summary>
        public List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
        {
            List<string> fields;

            switch (tabIndex)
            {
                case TabIndexGeneral:
                    switch (subTabIndex)
                    {
                        case SubTabIndexGeneralHeader:
                            fields = TabValidator.GetBoundFields(HeaderFormContext);
                            break;

                        case SubTabIndexGeneralSettings:
                            fields = TabValidator.GetBoundFields(SettingsFormContext);
                            break;

                        default:
                            fields = [];
                            break;
                    }

                    break;

                default:
                    fields = [];
                    break;
            }

            return fields;
        }
    }
}

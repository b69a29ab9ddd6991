/*
 * Runs the edit screen for a customer template. Its tabs cover the general header, the screen
 * settings (a field configuration grid and a tab visibility grid), parameters, locations, model
 * animal groups and livestock parameters. OnInitialized picks the starting tab, loads grid user
 * settings and creates the parameter, location and livestock button sub-controls.
 * OnAfterEntityOpened then builds the grids and lookup forms from the opened Entity and installs
 * the validator, so it needs a loaded entity. Grids read rows through DynamicItems lambdas over
 * Entity collections, and most edits go out as API or shared functions. The select and deselect
 * commands instead toggle flags directly on settings rows, routed by SelectedTabIndex and
 * SelectedSettingsTabIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.CustomerTemplates;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using CalveTix.ApiClient;

namespace Bestmix.Frontend.ViewModels.Management.CustomerTemplates
{
    /// <summary>
    /// Edit view model for CustomerTemplate. It implements IHasTabIndexValidation through TabErrors
    /// and GetFieldsOnTab, so validation results can be mapped to the top-level tabs.
    /// </summary>
    public class CustomerTemplateEditViewModel : EditViewModelBase<CustomerTemplate>, IHasTabIndexValidation
    {
        private int _selectedTabIndex;
        /// <summary>
        /// Positions of the top-level tabs. SelectedTabIndex is compared against these in the row
        /// and column selection commands and in OnInitialized.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexSettings = 1;
        private const int TabIndexParameters = 2;

        /// <summary>
        /// Raises PropertyChanged only when the index actually changes. Setting the same value
        /// again is ignored.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                this.OnPropertyChanged(e => e.SelectedTabIndex);
            }
        }

        /// <summary>
        /// Each visibility flag below checks the permission on every read; nothing is cached, so a
        /// permission change shows up on the next binding refresh.
        /// </summary>
        public bool IsScreenSettingsVisible
        {
            get
            {
                return this.Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.CustomerTemplateEdit_Tab_ScreenSettings);
            }
        }

        public bool IsParametersVisible
        {
            get
            {
                return this.Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.CustomerTemplateEdit_Tab_Parameters);
            }
        }

        public bool IsLocationsVisible
        {
            get
            {
                return this.Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .CustomerTemplateEdit_Tab_Locations);
            }
        }

        public bool IsAnimalGroupsVisible
        {
            get
            {
                return this.Permissions.HasFunctionPermission(BestmixFunctionPermission
                    .CustomerTemplateEdit_Tab_AnimalGroups);
            }
        }

        public bool IsLivestockVisible
        {
            get
            {
                // The livestock tab needs both the Feed feature and the tab permission. Missing
                // either one hides it.
                return this.Permissions.HasFeature(BestmixFeature.Feed) && this.Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.CustomerTemplateEdit_Tab_Livestock);
            }
        }
        
        private int _selectedSettingsTabIndex;
        public int SelectedSettingsTabIndex
        {
            get => _selectedSettingsTabIndex;
            set
            {
                if (_selectedSettingsTabIndex == value) return;
                _selectedSettingsTabIndex = value;
                this.OnPropertyChanged(e => e.SelectedSettingsTabIndex);
            }
        }
        
        /// <summary>
        /// The settings sub-tab indices are properties rather than constants, so the switch
        /// statements below can only test them in "when" guards and not as case labels.
        /// </summary>
        protected int TabIndexFieldConfigurationSettings
        {
            get => 0;
        }
        
        protected int TabIndexTabSettings
        {
            get => 1;
        }

        /// <summary>
        /// Loaded in OnInitialized and handed to TemplateSettingsHelper when the tabs grid is built
        /// in CreateScreenSettingsTab. It must therefore be set before OnAfterEntityOpened runs.
        /// </summary>
        private ControlUserSetting _tabsGridUserSettings;

        public ControlUserSetting TabsGridUserSettings
        {
            get => _tabsGridUserSettings;
            private set
            {
                if (Equals(_tabsGridUserSettings, value)) return;
                _tabsGridUserSettings = value;
                this.OnPropertyChanged(e => e.TabsGridUserSettings);
            }
        }
        
        /// <summary>
        /// Loaded in OnInitialized and passed into the field configuration grid built in
        /// CreateScreenSettingsTab.
        /// </summary>
        private IControlUserSetting _fieldConfigurationsGridUserSettings;
        public IControlUserSetting FieldConfigurationsGridUserSettings
        {
            get => _fieldConfigurationsGridUserSettings;
            set
            {
                if (Equals(_fieldConfigurationsGridUserSettings, value)) return;
                _fieldConfigurationsGridUserSettings = value;
                this.OnPropertyChanged(e => e.FieldConfigurationsGridUserSettings);
            }
        }
        
        /// <summary>
        /// Grid over the entity's intermediate screen settings. SetSelectRows and SetSelectColumns
        /// change its rows when the settings tab shows the field configuration sub-tab.
        /// </summary>
        private NorrorelGridContext<FormPropertySettingRow> _fieldConfigurationScreenSettingsGridContext;
        public NorrorelGridContext<FormPropertySettingRow> FieldConfigurationScreenSettingsGridContext
        {
            get => _fieldConfigurationScreenSettingsGridContext;
            set
            {
                if (Equals(_fieldConfigurationScreenSettingsGridContext, value)) return;
                _fieldConfigurationScreenSettingsGridContext = value;
                this.OnPropertyChanged(e => e.FieldConfigurationScreenSettingsGridContext);
            }
        }

        /// <summary>
        /// Grid over the entity's tab settings. It is the target of the selection commands when the
        /// settings tab shows the tab settings sub-tab.
        /// </summary>
        private NorrorelGridContext<TabSettingRow> _customerTabsGridContext;

        public NorrorelGridContext<TabSettingRow> CustomerTabsGridContext
        {
            get => _customerTabsGridContext;
            set
            {
                if (Equals(_customerTabsGridContext, value)) return;
                _customerTabsGridContext = value;
                this.OnPropertyChanged(e => e.CustomerTabsGridContext);
            }
        }

        /// <summary>
        /// Created empty in OnInitialized and bound to the entity in OnAfterEntityOpened.
        /// SetSelectColumns and CanSetSelectColumn delegate to it on the parameters tab.
        /// </summary>
        private CustomerTemplateParameterViewModel _parameterControl;

        public CustomerTemplateParameterViewModel ParameterControl
        {
            get => _parameterControl;
            set
            {
                if (Equals(_parameterControl, value)) return;
                _parameterControl = value;
                this.OnPropertyChanged(e => e.ParameterControl);
            }
        }
        
        private CustomerTemplateLocationParametersViewModel _locationsParameterControl;
        public CustomerTemplateLocationParametersViewModel LocationsParameterControl
        {
            get => _locationsParameterControl;
            set
            {
                if (Equals(_locationsParameterControl, value)) return;
                _locationsParameterControl = value;
                this.OnPropertyChanged(e => e.LocationsParameterControl);
            }
        }
        
        private NorrorelGridContext<ModelAnimalGroupValue> _modelAnimalGroupsGridContext;

        public NorrorelGridContext<ModelAnimalGroupValue> ModelAnimalGroupsGridContext
        {
            get => _modelAnimalGroupsGridContext;
            set
            {
                if (Equals(_modelAnimalGroupsGridContext, value)) return;
                _modelAnimalGroupsGridContext = value;
                this.OnPropertyChanged(e => e.ModelAnimalGroupsGridContext);
            }
        }
        
        /// <summary>
        /// Lookup form whose chosen item lands in SelectedParameter through
        /// SelectedParameterChanged.
        /// </summary>
        private INorrorelFormContext _selectParameterForm;

        public INorrorelFormContext SelectParameterForm
        {
            get => _selectParameterForm;
            set
            {
                if (Equals(_selectParameterForm, value)) return;
                _selectParameterForm = value;
                this.OnPropertyChanged(e => e.SelectParameterForm);
            }
        }

        private ListParameter _selectedParameter;

        /// <summary>
        /// Parameter picked in SelectParameterForm. AddModelAnimalGroupParameter needs it to be
        /// non-null.
        /// </summary>
        public ListParameter SelectedParameter
        {
            get => _selectedParameter;
            set
            {
                if (Equals(_selectedParameter, value)) return;
                _selectedParameter = value;
                this.OnPropertyChanged(e => e.SelectedParameter);
            }
        }
        
        private string _selectedModelAnimalGroupName;

        /// <summary>
        /// Holds the name chosen in SelectModelAnimalGroupForm. AddModelAnimalGroupParameter
        /// resolves it to a model animal group with GetByName.
        /// </summary>
        public string SelectedModelAnimalGroupName
        {
            get => _selectedModelAnimalGroupName;
            set
            {
                // Uses ordinal comparison, so names differing only in case count as a change.
                if (string.Equals(_selectedModelAnimalGroupName, value, StringComparison.Ordinal)) return;
                _selectedModelAnimalGroupName = value;
                this.OnPropertyChanged(e => e.SelectedModelAnimalGroupName);
            }
        }

        /// <summary>
        /// Rebuilt from scratch by CreateModelAnimalGroupSelection each time the selected model
        /// animal groups change.
        /// </summary>
        private NorrorelFormContext<CustomerTemplateEditViewModel> _selectModelAnimalGroupForm;

        public NorrorelFormContext<CustomerTemplateEditViewModel> SelectModelAnimalGroupForm
        {
            get => _selectModelAnimalGroupForm;
            set
            {
                if (Equals(_selectModelAnimalGroupForm, value)) return;
                _selectModelAnimalGroupForm = value;
                this.OnPropertyChanged(e => e.SelectModelAnimalGroupForm);
            }
        }
        
        private NorrorelGridContext<ModelAnimalGroupParameterValue> _modelAnimalGroupValuesGridContext;

        public NorrorelGridContext<ModelAnimalGroupParameterValue> ModelAnimalGroupValuesGridContext
        {
            get => _modelAnimalGroupValuesGridContext;
            set
            {
                if (Equals(_modelAnimalGroupValuesGridContext, value)) return;
                _modelAnimalGroupValuesGridContext = value;
                this.OnPropertyChanged(e => e.ModelAnimalGroupValuesGridContext);
            }
        }
        
        /// <summary>
        /// Holds the single plus button created in OnInitialized. Its flyout adds numeric
        /// parameters to the livestock selection.
        /// </summary>
        private NorrorelMenuItemCollection _livestockParameterButtons;

        public NorrorelMenuItemCollection LivestockParameterButtons
        {
            get => _livestockParameterButtons;
            set
            {
                if (Equals(_livestockParameterButtons, value)) return;
                _livestockParameterButtons = value;
                this.OnPropertyChanged(e => e.LivestockParameterButtons);
            } 
        }
        
        /// <summary>
        /// Grid of livestock parameters chosen for the template. Its SelectedItemChanged drives the
        /// stage values filter and label.
        /// </summary>
        private NorrorelGridContext<LivestockParameterSelectionValue> _livestockParameterSelectionGridContext;

        public NorrorelGridContext<LivestockParameterSelectionValue> LivestockParameterSelectionGridContext
        {
            get => _livestockParameterSelectionGridContext;
            private set
            {
                if (Equals(_livestockParameterSelectionGridContext, value)) return;
                _livestockParameterSelectionGridContext = value;
                this.OnPropertyChanged(e => e.LivestockParameterSelectionGridContext);
            }
        }

        private NorrorelGridContext<LivestockStageValue> _livestockStageValuesGridContext;

        public NorrorelGridContext<LivestockStageValue> LivestockStageValuesGridContext
        {
            get => _livestockStageValuesGridContext;
            set
            {
                if (Equals(_livestockStageValuesGridContext, value)) return;
                _livestockStageValuesGridContext = value;
                this.OnPropertyChanged(e => e.LivestockStageValuesGridContext);
            }
        }

        /// <summary>
        /// Starts as a ParameterId filter over an empty list. SelectedLivestockParameterChanged
        /// restores this same filter whenever no livestock parameter is selected.
        /// </summary>
        private NorrorelFilter<LivestockStageValue> _livestockStageValuesFilter = new NorrorelFilter<LivestockStageValue>(
            x => x.ParameterId, new List<int>(), true);

        public NorrorelFilter<LivestockStageValue> LivestockStageValuesFilter
        {
            get => _livestockStageValuesFilter;
            set
            {
                if (Equals(_livestockStageValuesFilter, value)) return;
                _livestockStageValuesFilter = value;
                this.OnPropertyChanged(e => e.LivestockStageValuesFilter);
            }
        }
        
        /// <summary>
        /// Fixed at ten flags, so only tab indices 0 to 9 can be flagged.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        /// <summary>
        /// Only the general tab reports its fields, taken from the header form bindings. Every
        /// other index yields an empty list, so field errors can only be assigned to the general
        /// tab.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex switch
            {
                TabIndexGeneral => this.TabValidator.GetBoundFields(this.HeaderFormContext),
                _ => []
            };
        }
        
        /// <summary>
        /// Default header for the stage values grid. SelectedLivestockParameterChanged replaces it
        /// with a parameter-specific label and resets it to this token when the selection clears.
        /// </summary>
        private NorrorelTranslateToken _selectedLivestockParameterToken = BestmixToken.Field_LivestockStage;
        public NorrorelTranslateToken SelectedLivestockParameterToken
        {
            get => _selectedLivestockParameterToken;
            set
            {
                if (Equals(_selectedLivestockParameterToken, value)) return;
                _selectedLivestockParameterToken = value;
                this.OnPropertyChanged(e => e.SelectedLivestockParameterToken);
            }
        }
        
        public override async Task OnInitialized()
        {
            // The base initialization has to finish first, because the permissions and user
            // settings service used below come from the base class.
            await base.OnInitialized();
            // Existing templates open on the parameters tab when the user may see it. New ones, or
            // users without that permission, start on the general tab (0).
            this.SelectedTabIndex = !IsNewlyCreatedEntity
                                    && IsParametersVisible ? TabIndexParameters : TabIndexGeneral;
            TabsGridUserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.CustomerTemplate_Edit_TabsGrid);
            FieldConfigurationsGridUserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.CustomerTemplate_Edit_FieldsGrid);
            // Both sub-controls are created without data. OnAfterEntityOpened later calls
            // Initialize(Entity) on each.
            ParameterControl = new CustomerTemplateParameterViewModel();
            LocationsParameterControl = new CustomerTemplateLocationParametersViewModel();
            // The plus button's selection handler reads LivestockParameterSelectionGridContext
            // when it fires. That grid only exists after OnAfterEntityOpened.
            LivestockParameterButtons = new NorrorelMenuItemCollection
            {
                CreateLivestockParameterPlusButton()
            };
        }

        public override async Task OnAfterEntityOpened()
        {
            // Builds every entity-dependent part after the base has opened the entity. The order
            // matters: the screen settings grids use user settings loaded in OnInitialized, and
            // the model animal group form reads the Selected flags.
            await base.OnAfterEntityOpened();
            CreateScreenSettingsTab();
            ParameterControl.Initialize(Entity);
            LocationsParameterControl.Initialize(Entity);
            CreateModelAnimalGroupsContext();
            CreateModelAnimalGroupValuesGridContext();
            // The parameter lookup and the model animal group lookup are forms built
            // asynchronously. The livestock grids follow them.
            await CreateParameterSelection();
            await CreateModelAnimalGroupSelection();
            // The selection grid and the stage values grid must both exist before a row is
            // selected, because selection changes the filter the stage grid reads.
            CreateLivestockParameterSelectionContext();
            CreateLivestockStageValuesContext();
            // Starts with the first livestock parameter selected, or none when the template has no
            // livestock parameters.
            LivestockParameterSelectionGridContext.SelectedItem =
                this.Entity.LivestockParameterValues.ParameterSelection.FirstOrDefault();
            // Loads the parameter list objects with a null argument and passes them to the
            // validator. The validator is assigned last, after all contexts exist.
            var listObjects = await this.ApiClient.GetListObjects<ListParameter>(null);
            Validator = new CustomerTemplateValidator(this, listObjects);
        }
        
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // Adds the four select and deselect buttons to button group 50 of the grouped button
            // bar.
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
            buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
        }

        /// <summary>
        /// Builds a new collection of four buttons on each call. The button bar and both settings
        /// grids' context menus each get their own instances.
        /// </summary>
        private NorrorelMenuItemCollection GetSelectFunctions()
        {
            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
           
            // Each button is enabled through its CanSet check and shown only while the user has
            // update access. The trailing numbers are passed to the button as given.
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, CommandBuilder.Create(() =>
            {
                 SetSelectRows(true);
            }, CanSetSelectRows),
                () => this.HasAccessUpdate, 240));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, CommandBuilder.Create(() => 
            { SetSelectRows(false);}, CanSetSelectRows),
                () => this.HasAccessUpdate, 250));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, CommandBuilder.Create(
                () => {SetSelectColumns(true);
                }, CanSetSelectColumn),
                () => this.HasAccessUpdate, 260));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, CommandBuilder.Create(
                () => { SetSelectColumns(false);
                }, CanSetSelectColumn),
                () => this.HasAccessUpdate, 270));
            return buttons;
        }
        
        /// <summary>
        /// Sets or clears flags on the currently selected rows of whichever settings grid is
        /// showing. Every other tab is left untouched.
        /// </summary>
        public void SetSelectRows(bool select)
        {
            switch (this.SelectedTabIndex)
            {
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings:

                    // Each flag is written only when the row does not lock it. For example, with
                    // select true on a row whose IsMandatoryReadonly is set, IsUserMandatory keeps
                    // its value while IsVisibleNew and IsVisibleEdit change if they are not
                    // disabled.
                    if (FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty()) return;
                    FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach((FormPropertySettingRow s) =>
                    {
                        if (!s.IsMandatoryReadonly) s.Setting.IsUserMandatory = select;
                        if (!s.IsSettingDisabledForNew) s.Setting.IsVisibleNew = select;
                        if (!s.IsSettingDisabledForEdit) s.Setting.IsVisibleEdit = select;
                    });
                    return;
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexTabSettings:

                    // Read-only tab rows are skipped, so their IsVisible value never changes here.
                    if (CustomerTabsGridContext.SelectedItems.IsNullOrEmpty()) return;
                    CustomerTabsGridContext.SelectedItems.Where(s => !s.IsReadOnly)
                        .ForEach((TabSettingRow s)
                                 => s.Setting.IsVisible = select);
                    break;
            }
        }
        
        /// <summary>
        /// Row commands are enabled only on the settings tab when the visible sub-tab's grid exists
        /// and has selected rows. On the parameters tab they are always disabled.
        /// </summary>
        public bool CanSetSelectRows()
        {
            switch (SelectedTabIndex)
            {
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings:

                    return FieldConfigurationScreenSettingsGridContext != null
                           && !FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty();
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexTabSettings:
                    return CustomerTabsGridContext != null && !CustomerTabsGridContext.SelectedItems.IsNullOrEmpty();
                default: return false;
            }
        }
        
        /// <summary>
        /// Applies to every visible row of the selected column in the active grid, not just the
        /// selected rows. On the parameters tab the work goes to ParameterControl.
        /// </summary>
        public void SetSelectColumns(bool select)
        {
            switch (this.SelectedTabIndex)
            {
                case TabIndexSettings when this.SelectedSettingsTabIndex == TabIndexTabSettings:
                {
                    if (this.CustomerTabsGridContext.SelectedColumn == null) return;
                    var visibleItems = this.CustomerTabsGridContext
                        ?.VisibleItems()
                        .OfType<TabSettingRow>();
                    
                    if (visibleItems.IsNullOrEmpty()) return;
                    // The column is identified by its header token name compared against the
                    // token's nameof. Only the Available column changes tab visibility; any other
                    // column does nothing.
                    if (this.CustomerTabsGridContext.SelectedColumn.HeaderTokenName ==
                        nameof(BestmixToken.Field_Available))
                    {
                        visibleItems.Where(s => !s.IsReadOnly).ForEach((TabSettingRow s) =>
                        {
                            s.Setting.IsVisible = select;
                        });
                    }
                    break;
                }
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings:
                {
                    if (this.FieldConfigurationScreenSettingsGridContext.SelectedColumn == null) return;
                    var visibleItems = FieldConfigurationScreenSettingsGridContext
                        ?.VisibleItems()
                        .OfType<FormPropertySettingRow>();
                    if (visibleItems.IsNullOrEmpty()) return;
                    
                    // Each of the three recognised columns maps to one setting flag. Any other
                    // selected column leaves the rows unchanged.
                    switch (this.FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
                    {
                        case nameof(BestmixToken.Field_AvailableCreateNewForm):
                            visibleItems.ForEach(s =>
                            { if (!s.IsSettingReadOnlyForNew) s.Setting.IsVisibleNew = select; });
                            break;
                        case nameof(BestmixToken.Field_AvailableEditForm):
                            visibleItems.ForEach(s =>
                            { if (!s.IsSettingReadOnlyForEdit) s.Setting.IsVisibleEdit = select; });
                            break;
                        case nameof(BestmixToken.Field_Mandatory):
                            // Making a field mandatory also sets its visibility from the key's
                            // availability. For example, AvailabilityForNew 0 gives IsVisibleNew
                            // false even though the field is now mandatory. Clearing mandatory
                            // leaves visibility as it was.
                            visibleItems.ForEach(s =>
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
                    break;
                }
                case TabIndexParameters:
                {
                    ParameterControl.SetSelectColumns(select);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Column commands need a selected boolean column on the settings grids. On the parameters
        /// tab the decision is delegated.
        /// </summary>
        public bool CanSetSelectColumn()
        {
            switch (this.SelectedTabIndex)
            {
                case TabIndexSettings when this.SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings:
                    return FieldConfigurationScreenSettingsGridContext?.SelectedColumn is
                    {
                        FieldType: NorrorelGridFieldType.BoolField
                    };
                case TabIndexSettings when SelectedSettingsTabIndex == TabIndexTabSettings:
                    return CustomerTabsGridContext?.SelectedColumn is {FieldType: NorrorelGridFieldType.BoolField};
            }
            
            // Reached only when neither settings case matched, because the switch above has no
            // default.
            if (SelectedTabIndex == TabIndexParameters)
                return ParameterControl.CanSetSelectColumn();

            return false;
        }

        /// <summary>
        /// Builds the two screen settings grids over the entity's TemplateSettings and gives each
        /// its own copy of the select and deselect context menu.
        /// </summary>
        private void CreateScreenSettingsTab()
        {
            this.CustomerTabsGridContext =
                TemplateSettingsHelper.CreateTabsGridContext<CustomerTabKey>(
                    this.Entity.TemplateSettings.TabSettings,
                    TabsGridUserSettings,
                    this.Permissions,
                    null);
            this.CustomerTabsGridContext.ContextMenuItems = GetSelectFunctions();
            this.FieldConfigurationScreenSettingsGridContext =
                TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<CustomerFormFieldKey>(
                    this.Entity.TemplateSettings.IntermediateScreenSettings,
                    FieldConfigurationsGridUserSettings,
                    this.Permissions,
                    null,
                    null,
                    true);
            this.FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();
        }

        /// <summary>
        /// Lists every model animal group of the entity with a Select checkbox. A single cell edit
        /// calls ModelAnimalGroupSelectionEdited, and the header checkbox calls
        /// SetSelectModelAnimalGroups.
        /// </summary>
        private void CreateModelAnimalGroupsContext()
        {
            var gridContext = new NorrorelGridContext<ModelAnimalGroupValue>();
            gridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .CustomerTemplate_Edit_AnimalGroupTab_ModelGrid);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
                x => x.ModelAnimalGroupProperty.TranslateToken.TokenTranslatedValue);
            gridContext.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Selected,
                true, ModelAnimalGroupSelectionEdited)
                .WithShowHeaderCheckBox()
                .WithHeaderCheckboxChanged(SetSelectModelAnimalGroups);
            // The rows are read from the Entity on each evaluation, so a reloaded entity is
            // reflected without rebuilding the grid.
            gridContext.DynamicItems = () => this.Entity.ModelAnimalGroups;
            ModelAnimalGroupsGridContext = gridContext;
        }

        /// <summary>
        /// Changes only the groups currently visible in the grid. For example, with groups A, B and
        /// C where C is filtered out, clearing the header checkbox clears A and B and removes their
        /// parameter values. Being async void, it is not awaited by whoever invokes it.
        /// </summary>
        private async void SetSelectModelAnimalGroups(bool selected)
        {
            // When the grid provides no visible-items delegate, the method returns without
            // changing anything.
            var visibleItems = ModelAnimalGroupsGridContext.VisibleItems?.Invoke();
            if (visibleItems == null) return;
            this.Entity.ModelAnimalGroups.Where(ma => visibleItems.Contains(ma))
                .ToList().ForEach(ag => ag.Selected = selected);
            
            // On deselect, only the names of the visible groups are passed. Parameter values of
            // hidden groups are kept.
            if (!selected)
            {
                await RemoveModelAnimalGroupParameters(this
                    .Entity.ModelAnimalGroups.Where(g => visibleItems.Contains(g))
                    .Select(g => g.ModelAnimalGroupPropertyName)
                    .ToHashSet());
            }
            
            // Rebuilds the group lookup so it offers only the groups that are still selected.
            await CreateModelAnimalGroupSelection();
        }

        /// <summary>
        /// The row's Selected flag already holds the new value. Clearing it removes all parameter
        /// values for that one group, and the lookup is rebuilt either way.
        /// </summary>
        private async Task ModelAnimalGroupSelectionEdited(RowCellValue arg)
        {
            await Task.FromResult(true);
            var row = (ModelAnimalGroupValue) arg.CurrentRow;
            if (!row.Selected)
            {
                await RemoveModelAnimalGroupParameters([row.ModelAnimalGroupPropertyName]);
            }
            await CreateModelAnimalGroupSelection();
        }

        private async Task CreateParameterSelection()
        {
            // The lookup writes into SelectedParameter and reports changes to
            // SelectedParameterChanged. It is filtered by ParameterFilterNoTableNoReport.
            var formContext = await CommonFormContexts
                .CreateFormContextForLookupWithSelect<CustomerTemplateEditViewModel, ListParameter>(
                    this,
                    BestmixToken.UiLabel_SelectParameter,
                    x => x.SelectedParameter,
                    false,
                    false,
                    SelectedParameterChanged,
                    ParameterFilterHelper.ParameterFilterNoTableNoReport(),
                    displayWidth: DisplayWidth.EXTRA_LARGE);
            SelectParameterForm = formContext;
            SelectParameterForm.ShowLabels = false;
        }

        private async Task SelectedParameterChanged(IEnumerable<ListParameter> listObjects)
        {
            await Task.FromResult(true);
            // Takes the first chosen item, so an empty selection sets SelectedParameter to null.
            var item = listObjects.FirstOrDefault();
            SelectedParameter = item;
        }
        
        private async Task CreateModelAnimalGroupSelection()
        {
            await Task.FromResult(true);
            // Creates a new form each call rather than updating the old one, so the view rebinds
            // through the property change. Its options are the ModelAnimalGroupProperty values of
            // the selected groups only.
            SelectModelAnimalGroupForm = new NorrorelFormContext<CustomerTemplateEditViewModel>(this);
            var modelAnimalGroups = this.Entity.ModelAnimalGroups.Where(m => m.Selected)
                .Select(m => m.ModelAnimalGroupProperty).ToList();
            SelectModelAnimalGroupForm
                .AddFieldEnumLookup(
                    BestmixToken.Field_SelectModelAnimalGroup,
                    BestmixToken.Field_SelectModelAnimalGroup,
                    vm => vm.SelectedModelAnimalGroupName,
                    modelAnimalGroups,
                    SelectedModelAnimalGroupChanged,
                    DisplayWidth.Auto).WithShowFailureIndicator(false);
            SelectModelAnimalGroupForm.ShowLabels = false;
            SelectModelAnimalGroupForm.Entity = this;
            SelectModelAnimalGroupForm.LabelWidth = 0;
        }
        
        private async Task SelectedModelAnimalGroupChanged(string arg)
        {
            await Task.FromResult(true);
            SelectedModelAnimalGroupName = arg;
        }

        /// <summary>
        /// Lists the entity's parameter values per model animal group. The parameter column is
        /// edited through a lookup. The value column's editor follows each row's DataType,
        /// ListValues and NumberOfDecimals, and its edits go to OnGridCellUserEdited.
        /// </summary>
        private void CreateModelAnimalGroupValuesGridContext()
        {
            var gridContext = new NorrorelGridContext<ModelAnimalGroupParameterValue>();
            gridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .CustomerTemplate_Edit_AnimalGroupTab_ParameterGrid);
            gridContext.AddSubEntityLookupEditFields<ModelAnimalGroupParameterValue, ListParameter>(
                m => m.ParameterValue.Parameter, null);
            gridContext.AddFieldLabel(BestmixToken.Field_ModelAnimalGroup,
                x => x.ModelAnimalGroupProperty.TranslateToken.TokenTranslatedValue)
                .WithIsSortable(false);
            var layoutSettings =
                this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .ParameterListValueSelection_GridLayout);
            var listLookupSettings =
                this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .ParameterListValueSelection_Lookup);
            gridContext.AddFieldVariableType("paramvalue",
                    NorrorelTranslateToken.Field_Value,
                    x => x.ParameterValue.VisualValue,
                    x => x.ParameterValue.DataType,
                    x => x.ParameterValue.ListValues,
                    x => x
                        .ParameterValue.NumberOfDecimals,
                    2000,
                    true,
                    onGridCellUserEdited: OnGridCellUserEdited,
                    settingForListValuesGrid: layoutSettings,
                    settingForListValuesLookup: listLookupSettings)
                .WithIsSortable(false);
            gridContext.DynamicItems = () => this.Entity.ModelAnimalGroupsParameterValues;

            // Delete removes the selected rows after confirmation. The command is available with
            // read access.
            gridContext.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete,
                    this.CommandBuilder.CreateAsync(async o =>
                    {
                        await RemoveModelAnimalGroupParameters();
                    }, null, Key.Delete),
                    () => HasAccessRead)
            };

            // Rows can be dragged only within this grid. ItemsDropping rejects drops from
            // elsewhere, and ItemsAfterDropped renumbers the sequences.
            gridContext.DragDropMode = NorrorelGridDragDropMode.ItemOnly;
            gridContext.DragDropRelocationHandledByGridControl = true;
            gridContext.ItemsDropping = ItemsDropping;
            gridContext.ItemsAfterDropped = ItemsAfterDropped;
            
            ModelAnimalGroupValuesGridContext = gridContext;
        }

        /// <summary>
        /// Renumbers Sequence from 0 in the current order of ModelAnimalGroupsParameterValues. For
        /// example, rows in order C, A, B receive 0, 1 and 2.
        /// </summary>
        private Task ItemsAfterDropped(IList<object> items, ModelAnimalGroupParameterValue row, 
            DragDropTargetMode mode, INorrorelGridContext source)
        {
            int sequence = 0;
            
            this.Entity.ModelAnimalGroupsParameterValues.ForEach(x => x.Sequence = sequence++);
            return Task.FromResult(true);
        }
        
        private Task<bool> ItemsDropping(IList<object> items, ModelAnimalGroupParameterValue row, DragDropTargetMode mode, object sourceDataContext,
            bool isSelfOriginated)
        {
            // Accepts a drop only when it started in this same grid.
            return Task.FromResult(isSelfOriginated);
        }

        /// <summary>
        /// Sends the parameter id, group name, raw cell value as a JSON object and the data type to
        /// the API. The value is not written to the row locally.
        /// </summary>
        private async Task OnGridCellUserEdited(RowCellValue arg)
        {
            var row = (ModelAnimalGroupParameterValue) arg.CurrentRow;
            var value = arg.CellValue;
            var funcArg = new FunctionArgument()
                .WithInt(row.ParameterValue.ParameterId)
                .WithString(row.ModelAnimalGroupPropertyName)
                .WithJsonObject(value)
                .WithEnum(row.ParameterValue.DataType);
            await ExecuteFunction(ApiFunction.SetModelAnimalGroupParameterValue, Entity, funcArg);
        }

        public async Task AddModelAnimalGroupParameter()
        {
            await Task.FromResult(true);
            // Returns silently unless both a parameter and a group name are chosen. Unlike the
            // other calls here, ExecuteFunction receives only the argument and not Entity.
            if (SelectedParameter is null || string.IsNullOrEmpty(SelectedModelAnimalGroupName)) return;
            var sel = SelectedModelAnimalGroupName!;
            var arg = new FunctionArgument()
                .WithInt(SelectedParameter.Id)
                .WithEnum(BestmixModelAnimalGroup.GetByName(sel));
            await ExecuteFunction(ApiFunction.AddModelAnimalGroupParameterValues, arg);
        }

        /// <summary>
        /// Removes the grid's selected parameter values after a Yes/No warning. Any answer other
        /// than true leaves everything unchanged.
        /// </summary>
        private async Task RemoveModelAnimalGroupParameters()
        {
            var selectedRows = ModelAnimalGroupValuesGridContext.SelectedItems;
            if (selectedRows == null || !selectedRows.Any()) return;
            
            var messageBoxResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters,
                BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo,
                MsgBoxImage.Warning);

            if (messageBoxResult == true)
            {
                // Each row is identified by the pair of group name and parameter id.
                var arg = new RemoveModelAnimalGroupParameterValuesArg(selectedRows.Select(v =>
                    new ModelAnimalGroupParameterValueKey
                    {
                        ModelAnimalGroupPropertyName = v.ModelAnimalGroupPropertyName,
                        ParameterId = v.ParameterValue.ParameterId
                    }));
                
                await ExecuteFunction(ApiFunction.RemoveModelAnimalGroupParameterValues, arg);
                
                // Clears the grid selection only after the removal call has completed.
                ModelAnimalGroupValuesGridContext.ResetSelectedItem();
            }
        }
        
        /// <summary>
        /// Removes every parameter value whose group name is in the set, without asking for
        /// confirmation. When no row matches, no API call is made.
        /// </summary>
        private async Task RemoveModelAnimalGroupParameters(HashSet<string> modelAnimalGroupNames)
        {
            var rows = this.Entity.ModelAnimalGroupsParameterValues.Where(r => modelAnimalGroupNames.Contains(r.ModelAnimalGroupPropertyName)).ToList();

            if (!rows.Any()) return;
            
            var arg = new RemoveModelAnimalGroupParameterValuesArg(rows.Select(v =>
                new ModelAnimalGroupParameterValueKey
                {
                    ModelAnimalGroupPropertyName = v.ModelAnimalGroupPropertyName,
                    ParameterId = v.ParameterValue.ParameterId
                    
                }));

            await ExecuteFunction(ApiFunction.RemoveModelAnimalGroupParameterValues, arg);
            
        }
        
        /// <summary>
        /// After base handling, a Parameter created by this view itself triggers a data refresh, so
        /// the new parameter can be found by the lookups. Notifications from elsewhere or of other
        /// types only get the base handling.
        /// </summary>
        public override async Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
        {
            await base.HandleAsync(entityNotification, cancellationToken);
            if (entityNotification.IsSelfOriginated && entityNotification.DomainObjectType == nameof(Parameter) &&
                entityNotification.Action == EntityAction.Created)
            {
                await this.RefreshData(true, true);
            }
        }
        
        /// <summary>
        /// Lists the livestock parameters chosen for the template with read-only parameter details
        /// and an editable priority. Its selection drives the stage values grid through
        /// SelectedLivestockParameterChanged.
        /// </summary>
        private void CreateLivestockParameterSelectionContext()
        {
            var gridContext = new NorrorelGridContext<LivestockParameterSelectionValue>();
            gridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .CustomerTemplate_Edit_LivestockTab_ParameterGrid);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder,
                x => x.Parameter.Folder.DisplayValue);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.Parameter.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
                x => x.Parameter.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                    x => x.Parameter.ExtendedDescriptionText)
                .WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type,
                v => v.Parameter.DataType.TranslateToken.TokenTranslatedValue);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit,
                v => v.Parameter.Unit.DescriptionOrNoDescription);
            gridContext.AddFieldNumericInt(BestmixToken.Field_Priority, v => v.Priority, 
                isEditable: true, OnLivestockParameterPriorityChanged);

            // Adds to the grid's existing context menu collection instead of replacing it. Delete
            // triggers RemoveLivestockParameters.
            gridContext.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete,
                CommandBuilder.CreateAsync(RemoveLivestockParameters, null, Key.Delete),
                () => HasAccessRead));
            gridContext.DynamicItems = () => Entity.LivestockParameterValues.ParameterSelection;
            
            gridContext.SelectedItemChanged = SelectedLivestockParameterChanged;
            
            LivestockParameterSelectionGridContext = gridContext;
        }
        
        /// <summary>
        /// The cell value is cast to int?, so an emptied cell sends null. The change goes through
        /// the shared function with Entity rather than an API function.
        /// </summary>
        private async Task OnLivestockParameterPriorityChanged(RowCellValue arg)
        {
            var row = (LivestockParameterSelectionValue) arg.CurrentRow;
            var value = arg.CellValue;
            await this.ExecuteSharedFunction<CustomerTemplate>(
                SharedFunction.SetLivestockParameterPriority,
                Entity,
                new FunctionArgument().WithDomainKey(row.DomainKey).WithInt((int?)value));
        }


        /// <summary>
        /// A selected parameter gets a header built from its code and description, and the stage
        /// grid is filtered to its ParameterId. With no selection, both fall back to the defaults.
        /// </summary>
        private async Task SelectedLivestockParameterChanged(LivestockParameterSelectionValue arg)
        {
            await Task.CompletedTask;
            
            if (arg is not null)
            {
                SelectedLivestockParameterToken = BestmixToken.UiLabel_LivestockStageValue.WithParams(
                    arg.Parameter.Code, arg.Parameter.DescriptionOrNoDescription);
                // The stage grid reads this property through DynamicFixedFilter, so the new filter
                // applies the next time the grid evaluates it.
                LivestockStageValuesFilter = new NorrorelFilter<LivestockStageValue>(x => x.ParameterId,
                    NorrorelFilterOperator.Equal, arg.ParameterId);
            }
            else
            {
                SelectedLivestockParameterToken = BestmixToken.Field_LivestockStage;
                LivestockStageValuesFilter = new NorrorelFilter<LivestockStageValue>(x => x.ParameterId,
                    new List<int>(), true);
            }
        }

        /// <summary>
        /// Collects the domain keys before showing the warning, then removes them only on a Yes
        /// answer.
        /// </summary>
        private async Task RemoveLivestockParameters()
        {
            var selectedRows = LivestockParameterSelectionGridContext.SelectedItems;
            if (!selectedRows.Any()) return;

            var keys = selectedRows.Select(x => x.DomainKey).ToList();
            
            var messageBoxResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters,
                BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo,
                MsgBoxImage.Warning);
            
            if (messageBoxResult == true)
            {
                await ExecuteFunction(ApiFunction.RemoveLivestockParameters, Entity,
                    new FunctionArgument().WithDomainKeyList(keys));
                // After removal, selects the first remaining parameter, or none if the list is now
                // empty. That updates the stage filter as well.
                LivestockParameterSelectionGridContext.SelectedItem = Entity.LivestockParameterValues.ParameterSelection
                    .FirstOrDefault();
            }
           
        }
        
        private void CreateLivestockStageValuesContext()
        {
            // Names the two properties the min/max decorators depend on.
            var decorateList = new Expression<Func<LivestockStageValue, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum
            };
            
            // Shows per-stage minimum and maximum for all livestock parameters. The fixed filter
            // narrows the rows to the parameter selected in the other grid, and edits go to
            // OnLivestockMinEdited and OnLivestockMaxEdited.
            var gridContext = new NorrorelGridContext<LivestockStageValue>();
            gridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CustomerTemplate_Edit_LivestockTab_LivestockStagesGrid);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.LivestockStage.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
                x => x.LivestockStage.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                    x => x.LivestockStage.ExtendedDescriptionText)
                .WithIsVisible(false);
            gridContext.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, 
                    isEditable: true, 
                    x => x.Parameter.NumberOfDecimals, OnLivestockMinEdited)
                .WithDecorator(x => ParameterLivestockRestrictionsDecorator(x, nameof(LivestockStageValue.VisualMinimum)), decorateList);
            gridContext.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, 
                    isEditable: true, 
                    x => x.Parameter.NumberOfDecimals, OnLivestockMaxEdited)
                .WithDecorator(x => ParameterLivestockRestrictionsDecorator(x, nameof(LivestockStageValue.VisualMaximum)), decorateList);
            gridContext.DynamicItems = () => Entity.LivestockParameterValues.ParameterLivestockValues;
            gridContext.DynamicFixedFilter = () => LivestockStageValuesFilter;
            // The decorators below set RowColor and AlternateRowColor on rows; this grid has
            // custom row colouring switched on.
            gridContext.EnableCustomRowColoring = true;
            LivestockStageValuesGridContext = gridContext;
        }

        /// <summary>
        /// Sends the row key, the property name and the new value, which is null for an emptied
        /// cell. The name string matches nameof(LivestockStageValue.VisualMinimum) used by the
        /// decorator.
        /// </summary>
        private async Task OnLivestockMinEdited(RowCellValue arg)
        {
            var row = (LivestockStageValue) arg.CurrentRow;
            var value = (double?) arg.CellValue;
            await ExecuteFunction(ApiFunction.SetLivestockParameterValue, Entity,
                new FunctionArgument()
                    .WithDomainKey(row.DomainKey)
                    .WithString("VisualMinimum")
                    .WithDouble(value));
        }
        
        /// <summary>
        /// Same as the minimum edit, but for VisualMaximum.
        /// </summary>
        private async Task OnLivestockMaxEdited(RowCellValue arg)
        {
            var row = (LivestockStageValue) arg.CurrentRow;
            var value = (double?) arg.CellValue;
            await ExecuteFunction(ApiFunction.SetLivestockParameterValue, Entity,
                new FunctionArgument()
                    .WithDomainKey(row.DomainKey)
                    .WithString("VisualMaximum")
                    .WithDouble(value));
        }

        private NorrorelMenuFlyoutButton CreateLivestockParameterPlusButton()
        {
            var header = BestmixToken.UiLabel_AddParameter;
            // The flyout offers only numeric parameters the user can read.
            var selectParameterFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListParameter>();
            
            selectParameterFlyout.Filter = new NorrorelFilter<ListParameter>(NorrorelBooleanOperator.AND,
                new NorrorelFilter<ListParameter>(e => e.DomainSubTypeName,
                    BestmixParameterType.NumericParameter.Name),
                new NorrorelFilter<ListParameter>(e => e.HasReadPermission, true)
            );
            // After the API adds the chosen parameter ids, the last row of the selection list
            // becomes selected.
            selectParameterFlyout.EntitiesSelected += async (object? sender, EntitiesSelectedEventArgs args) =>
            {
                var listIds = args.Entities.Select(x => x.Id).ToList();

                await ExecuteFunction(ApiFunction.AddLivestockParameters, Entity,
                    new FunctionArgument().WithIntList(listIds));
                LivestockParameterSelectionGridContext.SelectedItem = Entity.LivestockParameterValues
                    .ParameterSelection.LastOrDefault();
            };
            
            return NorrorelPlusButtonBuilder.Create(header, selectParameterFlyout);
        }

        /// <summary>
        /// Runs for both the minimum and maximum cells. When min exceeds max, each cell gets its
        /// own cancel icon and message and the row is coloured dark and light red. For example, min
        /// 5 and max 3 marks both cells and reds the row.
        /// </summary>
        private NorrorelGridCellDecoration ParameterLivestockRestrictionsDecorator(RowCellValue<LivestockStageValue> arg, string fieldName)
        {
            var rowData = arg.CurrentRow;
            var returnDecollection = new NorrorelGridCellDecoration();
            
            if (!ValidateLivestockMinMaxRow(rowData?.VisualMinimum, rowData?.VisualMaximum))
            {
                if (fieldName == nameof(LivestockStageValue.VisualMinimum))
                {
                    returnDecollection.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                }

                if (fieldName == nameof(LivestockStageValue.VisualMaximum))
                {
                    returnDecollection.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }
                arg.CurrentRow.RowColor = BestmixColor.GridCellColorDarkRed;
                arg.CurrentRow.AlternateRowColor = BestmixColor.GridCellColorLightRed;
                return returnDecollection;
            }
            
            // A valid row has its colours reset, so a row fixed after an error loses the red.
            arg.CurrentRow.RowColor = null;
            arg.CurrentRow.AlternateRowColor = null;
            return returnDecollection;
            
        }
        
        /// <summary>
        /// A missing minimum or maximum counts as valid. Each present value is converted through
        /// its string form before comparing.
        /// </summary>
        private bool ValidateLivestockMinMaxRow(double? min, double? max)
        {
            double? minimumValue = default;
            double? maximumValue = default;
            
            if (min.HasValue)
            {
                minimumValue = double.Parse(min.ToString());
            }
            else
            {
                return true;
            }
            
            if (max.HasValue)
            {
                maximumValue = double.Parse(max.ToString());
            }
            else
            {
                return true;
            }
            
            // Invalid only when min exceeds max by more than 0.000001. For example, min 10.0000005
            // and max 10 passes, because 9.9999995 is not greater than 10, while min 10.1 and max
            // 10 fails.
            return !(minimumValue - 0.000001 > maximumValue);
        }
    }
}

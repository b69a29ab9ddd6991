/*
 * Drives the edit screen for a packaging material template, whose four top-level tabs are general,
 * settings, parameters and packaging properties; the settings tab has two sub-tabs, for field
 * configuration and for tab settings. Once the entity is open, grids are built over its
 * TemplateSettings and the parameter and packaging-property sub view models are created. Only then
 * is the validator attached. Four select and deselect commands, shown both on the button bar and
 * in each grid's context menu, act on whichever grid the selected tab and sub-tab point to. On the
 * parameters tab, the commands hand the work to the parameter sub view model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Attributes;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Management.Common;

namespace Bestmix.Frontend.ViewModels.Management.Packaging;

public class PackagingMaterialTemplateEditViewModel : EditViewModelBase<PackagingMaterialTemplate>, IHasTabIndexValidation
{
	/// <summary>
	/// Backs SelectedSettingsTabIndex: 0 is the field configuration sub-tab and 1 is the tab
	/// settings sub-tab, matching TabIndexFieldConfigurationSettings and TabIndexTabSettings.
	/// </summary>
	private int montageSettingsTabIndex;

	/// <summary>
	/// Top-level tab positions. The select methods compare SelectedTabIndex with the literals 1 and
	/// 2, which equal TabIndexSettings and TabIndexParameters.
	/// </summary>
	private const int TabIndexGeneral = 0;

	private const int TabIndexSettings = 1;

	private const int TabIndexParameters = 2;

	private const int TabIndexPackagingProperties = 3;

	private int selectedTabIndex;

	private NorrorelGridContext<FormPropertySettingRow> fieldConfigurationScreenSettingsGridContext;

	private NorrorelGridContext<TabSettingRow> packagingMaterialTabsGridContext;

	private IControlUserSetting fieldConfigurationsGridUserSettings;

	private IControlUserSetting tabsGridUserSettings;

	private ParameterSelectionValueViewModel<PackagingMaterialTemplateEditViewModel> parameterSelectionValueViewModel;
	private PackagingPropertySelectionViewModel<PackagingMaterialTemplateEditViewModel> packagingPropertySelectionViewModel;
	/// <summary>
	/// The four CanSet predicates route on this value, so changing tabs changes which grid the
	/// select buttons act on.
	/// </summary>
	public int SelectedTabIndex
	{
		get
		{
			return selectedTabIndex;
		}
		set
		{
			if (selectedTabIndex != value)
			{
				selectedTabIndex = value;
				OnPropertyChanged("SelectedTabIndex");
			}
		}
	}

	public int SelectedSettingsTabIndex
	{
		get
		{
			return montageSettingsTabIndex;
		}
		set
		{
			if (montageSettingsTabIndex != value)
			{
				montageSettingsTabIndex = value;
				OnPropertyChanged("SelectedSettingsTabIndex");
			}
		}
	}

	protected int TabIndexFieldConfigurationSettings => 0;

	protected int TabIndexTabSettings => 1;

	/// <summary>
	/// Read from the permission service on every get; nothing is cached.
	/// </summary>
	public bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.PackagingMaterialTemplateEdit_Tab_ScreenSettings);

	public bool IsParametersVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.PackagingMaterialTemplateEdit_Tab_Parameters);

	public bool IsPackagingPropertiesVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.PackagingMaterialTemplateEdit_Tab_PackagingProperties);

	public NorrorelGridContext<FormPropertySettingRow> FieldConfigurationScreenSettingsGridContext
	{
		get
		{
			return fieldConfigurationScreenSettingsGridContext;
		}
		set
		{
			if (!object.Equals(fieldConfigurationScreenSettingsGridContext, value))
			{
				fieldConfigurationScreenSettingsGridContext = value;
				OnPropertyChanged("FieldConfigurationScreenSettingsGridContext");
			}
		}
	}

	public NorrorelGridContext<TabSettingRow> PackagingMaterialTabsGridContext
	{
		get
		{
			return packagingMaterialTabsGridContext;
		}
		set
		{
			if (!object.Equals(packagingMaterialTabsGridContext, value))
			{
				packagingMaterialTabsGridContext = value;
				OnPropertyChanged("PackagingMaterialTabsGridContext");
			}
		}
	}

	public IControlUserSetting FieldConfigurationsGridUserSettings
	{
		get
		{
			return fieldConfigurationsGridUserSettings;
		}
		set
		{
			if (!object.Equals(fieldConfigurationsGridUserSettings, value))
			{
				fieldConfigurationsGridUserSettings = value;
				OnPropertyChanged("FieldConfigurationsGridUserSettings");
			}
		}
	}

	public IControlUserSetting TabsGridUserSettings
	{
		get
		{
			return tabsGridUserSettings;
		}
		set
		{
			if (!object.Equals(tabsGridUserSettings, value))
			{
				tabsGridUserSettings = value;
				OnPropertyChanged("TabsGridUserSettings");
			}
		}
	}

	/// <summary>
	/// Ten slots, indexed by tab position, which is more than the four top-level tabs.
	/// </summary>
	public bool[] TabErrors { get; } = new bool[10];

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// A new entity, or a user without the parameters permission, starts on the general tab
		// (0). Opening an existing template with that permission starts on the parameters tab (2).
		SelectedTabIndex = ((base.IsNewlyCreatedEntity || !IsParametersVisible) ? 0 : 2);
		TabsGridUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.PackagingMaterialTemplate_Edit_TabsGrid);
	}

	public override async Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened();
		// Built here rather than in OnInitialized because the grids wrap
		// base.Entity.TemplateSettings, which exists only once the entity is open. The select
		// commands then change the rows' Setting objects.
		FieldConfigurationScreenSettingsGridContext = TemplateSettingsHelper.CreateFieldConfigurationSettingsGridContext<PackagingMaterialFormFieldKey>(base.Entity.TemplateSettings.IntermediateScreenSettings, FieldConfigurationsGridUserSettings, base.Permissions, BestmixDomainType.PackagingMaterial);
		// Each grid gets its own fresh collection from GetSelectFunctions, holding the same four
		// commands that CustomizeGroupedButtonBar puts into group 50.
		FieldConfigurationScreenSettingsGridContext.ContextMenuItems = GetSelectFunctions();
		PackagingMaterialTabsGridContext = TemplateSettingsHelper.CreateTabsGridContext<PackagingMaterialTabKey>(base.Entity.TemplateSettings.TabSettings, TabsGridUserSettings, base.Permissions);
		PackagingMaterialTabsGridContext.ContextMenuItems = GetSelectFunctions();
		CreateParameterSelectionGridContext();
		CreatePackagingPropertySelectionGridContext();
		// Assigned last, so the validator is built after the grids and both sub view models exist.
		base.Validator = new PackagingMaterialTemplateValidator(this);
	}

	public override async Task OnAfterEntitySaved()
	{
		await base.OnAfterEntitySaved();
	}

	public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
	{
		await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
		buttonGroupsCollection.AddToSpecificGroup(50, GetSelectFunctions().ToArray());
	}

	/// <summary>
	/// Builds select row, deselect row, select column and deselect column. The row commands are
	/// enabled by CanSetSelectRows and the column commands by CanSetSelectColumn. All four also
	/// depend on HasAccessUpdate.
	/// </summary>
	private NorrorelMenuItemCollection GetSelectFunctions()
	{
		NorrorelMenuItemCollection norrorelMenuItemCollection = new NorrorelMenuItemCollection();
		norrorelMenuItemCollection.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, base.CommandBuilder.Create(delegate
		{
			SetSelectRows(select: true);
		}, CanSetSelectRows), () => HasAccessUpdate, 240, false));
		norrorelMenuItemCollection.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, base.CommandBuilder.Create(delegate
		{
			SetSelectRows(select: false);
		}, CanSetSelectRows), () => HasAccessUpdate, 250, false));
		norrorelMenuItemCollection.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, base.CommandBuilder.Create(delegate
		{
			SetSelectColumns(select: true);
		}, CanSetSelectColumn), () => HasAccessUpdate, 260, false));
		norrorelMenuItemCollection.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, base.CommandBuilder.Create(delegate
		{
			SetSelectColumns(select: false);
		}, CanSetSelectColumn), () => HasAccessUpdate, 270, false));
		return norrorelMenuItemCollection;
	}

	/// <summary>
	/// On the field configuration sub-tab, each selected row gets its mandatory, visible-on-new and
	/// visible-on-edit flags set to select, skipping any flag the row locks. On the tab settings
	/// sub-tab, IsVisible is set on each selected row that is not read-only. Tabs 0 and 3 are left
	/// unchanged.
	/// </summary>
	public void SetSelectRows(bool select)
	{
		if (SelectedTabIndex == 1)
		{
			if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
			{
				// An empty selection leaves every setting untouched.
				if (!FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty())
				{
					FieldConfigurationScreenSettingsGridContext.SelectedItems.ForEach(delegate(FormPropertySettingRow s)
					{
						if (!s.IsMandatoryReadonly)
						{
							s.Setting.IsUserMandatory = select;
						}
						// The row path checks the Disabled flags, while SetSelectColumns checks
						// the ReadOnly flags for the same settings.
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
			}
			else if (SelectedSettingsTabIndex == TabIndexTabSettings && !PackagingMaterialTabsGridContext.SelectedItems.IsNullOrEmpty())
			{
				PackagingMaterialTabsGridContext.SelectedItems.Where((TabSettingRow s) => !s.IsReadOnly).ForEach(delegate(TabSettingRow s)
				{
					s.Setting.IsVisible = select;
				});
			}
		}
		else if (SelectedTabIndex == 2)
		{
			// Called without a null check; CanSetSelectRows returns false while this sub view
			// model is null.
			ParameterSelectionValueViewModel.SetSelectRows(select);
		}
	}

	/// <summary>
	/// Mirrors the routing of SetSelectRows. It returns true only when the grid that would be
	/// changed exists and has selected rows. Unknown sub-tabs and tabs 0 and 3 fall through to
	/// false.
	/// </summary>
	public bool CanSetSelectRows()
	{
		if (SelectedTabIndex == 1)
		{
			if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
			{
				return FieldConfigurationScreenSettingsGridContext != null && !FieldConfigurationScreenSettingsGridContext.SelectedItems.IsNullOrEmpty();
			}
			if (SelectedSettingsTabIndex == TabIndexTabSettings)
			{
				return PackagingMaterialTabsGridContext != null && !PackagingMaterialTabsGridContext.SelectedItems.IsNullOrEmpty();
			}
		}
		else if (SelectedTabIndex == 2)
		{
			return ParameterSelectionValueViewModel?.CanSetSelectRows() ?? false;
		}
		return false;
	}

	/// <summary>
	/// Unlike the row path, this changes every visible row of the grid rather than the selected
	/// ones, so rows hidden by filtering are left as they are. The setting that changes is chosen
	/// by the header token of the selected column.
	/// </summary>
	public void SetSelectColumns(bool select)
	{
		if (SelectedTabIndex == 1)
		{
			if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
			{
				if (FieldConfigurationScreenSettingsGridContext.SelectedColumn == null)
				{
					return;
				}
				// VisibleItems may hold other item types; OfType keeps only the field
				// configuration rows.
				IEnumerable<FormPropertySettingRow> enumerable = FieldConfigurationScreenSettingsGridContext?.VisibleItems()?.OfType<FormPropertySettingRow>();
				if (enumerable.IsNullOrEmpty())
				{
					return;
				}
				switch (FieldConfigurationScreenSettingsGridContext.SelectedColumn.HeaderTokenName)
				{
				case "Field_AvailableCreateNewForm":
					enumerable.ForEach(delegate(FormPropertySettingRow s)
					{
						if (!s.IsSettingReadOnlyForNew)
						{
							s.Setting.IsVisibleNew = select;
						}
					});
					break;
				case "Field_AvailableEditForm":
					enumerable.ForEach(delegate(FormPropertySettingRow s)
					{
						if (!s.IsSettingReadOnlyForEdit)
						{
							s.Setting.IsVisibleEdit = select;
						}
					});
					break;
				// Selecting the mandatory column also makes each affected field visible on the new
				// and edit forms, unless the key setting disables it. For example, with
				// AvailabilityForNew Disabled and AvailabilityForEdit enabled, IsVisibleNew
				// becomes false and IsVisibleEdit becomes true. Deselecting clears only
				// IsUserMandatory and leaves visibility as it was.
				case "Field_Mandatory":
					enumerable.ForEach(delegate(FormPropertySettingRow s)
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
			else
			{
				// Reached for any sub-tab other than field configuration. Anything but the tab
				// settings sub-tab, or a grid with no selected column, stops here.
				if (SelectedSettingsTabIndex != TabIndexTabSettings || PackagingMaterialTabsGridContext.SelectedColumn == null)
				{
					return;
				}
				IEnumerable<TabSettingRow> enumerable2 = PackagingMaterialTabsGridContext?.VisibleItems()?.OfType<TabSettingRow>();
				// The only column handled in the tabs grid is Field_Available. Read-only tab rows
				// keep their visibility.
				if (!enumerable2.IsNullOrEmpty() && PackagingMaterialTabsGridContext.SelectedColumn.HeaderTokenName == "Field_Available")
				{
					enumerable2.Where((TabSettingRow s) => !s.IsReadOnly).ForEach(delegate(TabSettingRow s)
					{
						s.Setting.IsVisible = select;
					});
				}
			}
		}
		else if (SelectedTabIndex == 2)
		{
			ParameterSelectionValueViewModel.SetSelectColumns(select);
		}
	}

	/// <summary>
	/// Enabled only when the selected column is a checkbox column. SetSelectColumns acts only on
	/// the header tokens it lists, so other checkbox columns change nothing.
	/// </summary>
	public bool CanSetSelectColumn()
	{
		if (SelectedTabIndex == 1)
		{
			if (SelectedSettingsTabIndex == TabIndexFieldConfigurationSettings)
			{
				return FieldConfigurationScreenSettingsGridContext?.SelectedColumn != null && FieldConfigurationScreenSettingsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
			}
			if (SelectedSettingsTabIndex == TabIndexTabSettings)
			{
				return PackagingMaterialTabsGridContext?.SelectedColumn != null && PackagingMaterialTabsGridContext.SelectedColumn.FieldType == NorrorelGridFieldType.CheckBox;
			}
		}
		else if (SelectedTabIndex == 2)
		{
			// A parameter sub view model that has not been built yet reports false rather than
			// throwing.
			return ParameterSelectionValueViewModel?.CanSetSelectColumn() ?? false;
		}
		return false;
	}

	public ParameterSelectionValueViewModel<PackagingMaterialTemplateEditViewModel> ParameterSelectionValueViewModel
	{
		get
		{
			return parameterSelectionValueViewModel;
		}
		set
		{
			if (!object.Equals(parameterSelectionValueViewModel, value))
			{
				parameterSelectionValueViewModel = value;
				OnPropertyChanged("ParameterSelectionValueViewModel");
			}
		}
	}

	/// <summary>
	/// Passes this view model as the owner, together with a grid user-setting key and the packaging
	/// material template origin.
	/// </summary>
	private void CreateParameterSelectionGridContext()
	{
		ParameterSelectionValueViewModel = ParameterSelectionValueViewModel<PackagingMaterialTemplateEditViewModel>.Build(this, UserSettingKey.PackagingMaterialTemplate_Edit_ParameterSelectionGrid, ParameterSelectionValueViewModel<PackagingMaterialTemplateEditViewModel>.ViewModelOrigin.PackagingMaterialTemplate);
	}

	public PackagingPropertySelectionViewModel<PackagingMaterialTemplateEditViewModel> PackagingPropertySelectionViewModel
	{
		get
		{
			return packagingPropertySelectionViewModel;
		}
		set
		{
			if (!object.Equals(packagingPropertySelectionViewModel, value))
			{
				packagingPropertySelectionViewModel = value;
				OnPropertyChanged("PackagingPropertySelectionViewModel");
			}
		}
	}

	private void CreatePackagingPropertySelectionGridContext()
	{
		PackagingPropertySelectionViewModel = PackagingPropertySelectionViewModel<PackagingMaterialTemplateEditViewModel>.Build(this, UserSettingKey.RecipeTemplate_Edit_PackagingPropertySelectionGrid);
	}

	/// <summary>
	/// Only the general tab (0) reports fields, read from the bindings of the header form. Any
	/// other index gets a new empty list.
	/// </summary>
	public List<string> GetFieldsOnTab(int tabIndex)
	{
		if (tabIndex != 0)
		{
			return new List<string>();
		}
		return TabValidator.GetBoundFields(HeaderFormContext);
	}
}

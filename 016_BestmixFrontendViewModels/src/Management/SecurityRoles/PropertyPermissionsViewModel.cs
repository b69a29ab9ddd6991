/*
 * Edits how one security property of a domain type is permissioned within a security role, and
 * which permission mode applies to it. The constructor takes the available modes and picks the one
 * stored on the role; a lookup field to switch modes is built only when more than one mode exists.
 * The grid always shows the rows of the currently selected mode, and every bulk or cell change
 * ends by asking the parent view model to refresh its permission images. The role's ValueChanged
 * event refreshes the selected mode's rows, except while a mode switch is being saved.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class PropertyPermissionsViewModel : ViewModelBase, IHasImage
{
	private PermissionMode? _selectedMode;

	/// <summary>
	/// Grid layout settings are fetched once under a fixed key during field initialisation, before
	/// the constructor body runs.
	/// </summary>
	private readonly ControlUserSetting _gridContextUserSettings = ApplicationServices.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_DataPermissionsGrid);

	public SecurityRoleFacade SecurityRole { get; }

	public NorrorelDomainType DomainType { get; }

	public string StoredVersionName { get; }

	public string SecurityPropertyFieldName { get; }

	public override NorrorelTranslateToken DisplayToken { get; }

	public override NorrorelImage Image => NorrorelImage.None;

	public INorrorelFormContext FormContext { get; }

	public INorrorelGridContext<PermissionRow> GridContext { get; }

	public List<PermissionMode> Modes { get; }

	public PermissionMode? SelectedMode
	{
		get
		{
			return _selectedMode;
		}
		set
		{
			// Values are compared with object.Equals, so assigning the same mode or null twice
			// raises nothing; the dependent display properties are notified along with
			// SelectedMode.
			if (!object.Equals(_selectedMode, value))
			{
				_selectedMode = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModeInformationVisible)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDependsOnForeignObjectPermissions)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModeInfoToken)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedMode)));
			}
		}
	}

	public DomainTypePermissionsViewModel LogicalParent { get; }

	/// <summary>
	/// The modes list must not be empty, because First throws on it. With one mode, FormContext
	/// stays null and the role's stored mode is never read. With several, the stored mode must
	/// match an entry, or First throws. GridContext is built last, so ItemsSelected and
	/// DataPermissionColumnSelected report false until it exists.
	/// </summary>
	public PropertyPermissionsViewModel(SecurityRoleFacade securityRole, NorrorelDomainType domainType, string storedVersionName, string securityPropertyFieldName, NorrorelTranslateToken displayToken, List<PermissionMode> modes, DomainTypePermissionsViewModel logicalParent)
	{
		SecurityRole = securityRole;
		DomainType = domainType;
		StoredVersionName = storedVersionName;
		SecurityPropertyFieldName = securityPropertyFieldName;
		DisplayToken = displayToken;
		LogicalParent = logicalParent;
		securityRole.ValueChanged += SecurityRoleChanged;
		Modes = modes;
		SelectedMode = modes.First();
		if (Modes.Count > 1)
		{
			// The mode field is read-only when the parent lacks update access; this is decided
			// once here.
			bool isReadonly = !LogicalParent.HasAccessUpdate;
			SecurityPropertyMode securityPropertyMode = securityRole.Value.GetSecurityPropertyMode(domainType, StoredVersionName, SecurityPropertyFieldName).Item1;
			SelectedMode = modes.First((PermissionMode x) => x.Mode == securityPropertyMode);
			FormContext = CreateFormContext(isReadonly);
		}
		GridContext = CreateGridContext();
	}

	/// <summary>
	/// Returns true for the Inherited mode, and also for Default when the field is "ResponsibleId".
	/// For example, ResponsibleId with Default yields true, while any other field with Default
	/// yields false.
	/// </summary>
	public bool ModeInformationVisible
	{
		get
		{
			if (SecurityPropertyFieldName == "ResponsibleId" && SelectedMode.Mode == SecurityPropertyMode.Default)
			{
				return true;
			}
			SecurityPropertyMode mode = SelectedMode.Mode;
			if (mode == SecurityPropertyMode.Inherited)
			{
				return true;
			}
			return false;
		}
	}

	public bool IsDependsOnForeignObjectPermissions
	{
		get
		{
			SecurityPropertyMode mode = SelectedMode.Mode;
			if (mode == SecurityPropertyMode.Inherited)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Works together with ModeInformationVisible: Inherited shows the inheritance warning, and any
	/// other visible case shows the responsible info text.
	/// </summary>
	public NorrorelTranslateToken ModeInfoToken
	{
		get
		{
			if (SelectedMode.Mode != SecurityPropertyMode.Inherited)
			{
				return BestmixToken.Ui_label_PermissionsResponsibleInfo;
			}
			return BestmixToken.UILabel_SecurityRolls_InheritancePermissionWarning;
		}
	}

	/// <summary>
	/// No view of its own is supplied; null is returned whatever the context.
	/// </summary>
	public override object? GetView(object? context = null)
	{
		return null;
	}

	/// <summary>
	/// A change to the role reloads the rows of whichever mode is currently selected.
	/// </summary>
	private void SecurityRoleChanged(object? sender, EventArgs args)
	{
		SelectedMode?.RefreshPermissions();
	}

	/// <summary>
	/// Loads the Inherited-mode rows for the selected mode's domain type, version and property, and
	/// picks the first row flagged for each of read, update, create and delete. First throws if any
	/// of the four is missing. All four rows are unchecked via Read first, which is the same call
	/// DeselectDataPermissionRows uses to clear rows. Then exactly one permission is checked on
	/// each row: Read, Update, Create and Delete respectively.
	/// </summary>
	public void SetDefaultInheritance()
	{
		List<PermissionRow> permissions = SecurityRole.GetPermissions(SelectedMode.DomainType, SelectedMode.SecurityPropertyVersion, SelectedMode.SecurityProperty, SecurityPropertyMode.Inherited);
		PermissionRow permissionRow = permissions.First((PermissionRow x) => x.InnerPermission.IsInheritedSecurityPropertyWhenHavingRead);
		PermissionRow permissionRow2 = permissions.First((PermissionRow x) => x.InnerPermission.IsInheritedSecurityPropertyWhenHavingUpdate);
		PermissionRow permissionRow3 = permissions.First((PermissionRow x) => x.InnerPermission.IsInheritedSecurityPropertyWhenHavingCreate);
		PermissionRow permissionRow4 = permissions.First((PermissionRow x) => x.InnerPermission.IsInheritedSecurityPropertyWhenHavingDelete);
		permissionRow.UpdatePermission(EntityPermission.Read, isChecked: false);
		permissionRow2.UpdatePermission(EntityPermission.Read, isChecked: false);
		permissionRow3.UpdatePermission(EntityPermission.Read, isChecked: false);
		permissionRow4.UpdatePermission(EntityPermission.Read, isChecked: false);
		permissionRow.UpdatePermission(EntityPermission.Read, isChecked: true);
		permissionRow2.UpdatePermission(EntityPermission.Update, isChecked: true);
		permissionRow3.UpdatePermission(EntityPermission.Create, isChecked: true);
		permissionRow4.UpdatePermission(EntityPermission.Delete, isChecked: true);
		LogicalParent.UpdatePermissionImages(DomainType);
	}

	private INorrorelFormContext CreateFormContext(bool isReadonly)
	{
		// The combo box lists the modes by their translated display token and supplies no image.
		NorrorelGridContext<PermissionMode> arg = base.GridContextBuilder.CreateComboBoxContext(Modes, null, (PermissionMode x) => x.DisplayToken.TokenTranslatedValue, (PermissionMode x) => null);
		NorrorelFormContext<PropertyPermissionsViewModel> norrorelFormContext = new NorrorelFormContext<PropertyPermissionsViewModel>(null);
		// The binding is one-way, so a pick in the field does not write SelectedMode directly; it
		// goes through SecurityModeChanged. Clearing is hidden and null input is refused, so a
		// mode is always chosen.
		norrorelFormContext.AddFieldLookupedit(BestmixToken.UiLabel_Security_Mode, (PropertyPermissionsViewModel x) => x.SelectedMode, arg, DisplayWidth.HalfSize, SecurityModeChanged).WithIsOneWayBinding(isonewaybinding: true).WithIsReadOnly(isReadonly)
			.WithHideClear(hideClear: true)
			.WithAllowNullInput(allowNullInput: false)
			.TriggersOnPropertyChanged = true;
		// The form reads SelectedMode from this view model.
		norrorelFormContext.Entity = this;
		return norrorelFormContext;
	}

	private async Task SecurityModeChanged(PermissionMode newSelection)
	{
		// The field is locked while the new mode is stored, so a second pick cannot start another
		// switch mid-save.
		FormContext.GetField("SelectedMode")!.IsReadOnly = true;
		using (WaitCursor.CreateWaitCursor())
		{
			using (new BusyIndicator(this, GridContext))
			{
				// The handler is detached so that any ValueChanged raised while the mode is stored
				// does not refresh the old mode's rows. It is reattached afterwards.
				SecurityRole.ValueChanged -= SecurityRoleChanged;
				await SecurityRole.SetSecurityPropertyMode(DomainType, StoredVersionName, SecurityPropertyFieldName, newSelection);
				SecurityRole.ValueChanged += SecurityRoleChanged;
				// The refresh is done explicitly, because the handler was detached while the mode
				// was being stored.
				SelectedMode = newSelection;
				SelectedMode!.RefreshPermissions();
				LogicalParent.UpdatePermissionImages(DomainType);
			}
		}
		FormContext.GetField("SelectedMode")!.IsReadOnly = false;
	}

	/// <summary>
	/// Builds a grid with a label column plus Read and Update checkboxes, and adds Create and Full
	/// columns only when the domain type is not one with system-granted create and delete
	/// permissions. The editable flag comes from HasAccessUpdate at creation time. Each cell can
	/// additionally be locked per row by the row's read-only flags.
	/// </summary>
	private INorrorelGridContext<PermissionRow> CreateGridContext()
	{
		NorrorelGridContext<PermissionRow> norrorelGridContext = new NorrorelGridContext<PermissionRow>();
		norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Empty, (PermissionRow x) => x.DisplayValue).WithWidthInPixels(500);
		norrorelGridContext.AddFieldCheckBox(NorrorelTranslateToken.Security_Read, (PermissionRow x) => x.Read, LogicalParent.HasAccessUpdate, (RowCellValue x) => this.SetSecurityPropertyPermission()).WithHeaderImage(NorrorelImage.View).WithWidthInPixels(100)
			.WithDynamicIsReadonly((PermissionRow x) => x.ReadReadOnly);
		norrorelGridContext.AddFieldCheckBox(NorrorelTranslateToken.Security_Update, (PermissionRow x) => x.Update, LogicalParent.HasAccessUpdate, (RowCellValue x) => this.SetSecurityPropertyPermission()).WithHeaderImage(NorrorelImage.Save).WithWidthInPixels(100)
			.WithDynamicIsReadonly((PermissionRow x) => x.UpdateReadOnly);
		// True when the type is in the system-granted list or the parent's authorization mode is
		// ReadWriteDelete; a null authorization mode does not count.
		bool flag = SecurityHelper.DomainTypesWithSystemGrantedCreateDeletePermissions.Contains(DomainType.Name)
			|| LogicalParent.DomainTypeAuthorizationMode?.PermissionMode == SecurityDataPermissionMode.ReadWriteDelete;
		if (!flag)
		{
			norrorelGridContext.AddFieldCheckBox(NorrorelTranslateToken.Security_Create, (PermissionRow x) => x.Create, LogicalParent.HasAccessUpdate, (RowCellValue x) => this.SetSecurityPropertyPermission()).WithHeaderImage(NorrorelImage.PermissionCreate).WithWidthInPixels(100)
				.WithDynamicIsReadonly((PermissionRow x) => x.CreateReadOnly);
		}
		if (!flag)
		{
			// This header button opens an information dialog explaining the Full permission.
			NorrorelMenuItemCollection arg = new NorrorelMenuItemCollection
			{
				new NorrorelMenuButton(NorrorelTranslateToken.Empty, NorrorelImage.Information, FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.FullRights, BestmixToken.Tooltip_FieldInformation.WithParams(NorrorelTranslateToken.Security_FullPermission), NorrorelTranslateToken.Security_FullPermissionInfo, this), () => true)
			};
			// The Full column is bound to the row's Delete value.
			norrorelGridContext.AddFieldCheckBox(NorrorelTranslateToken.Security_Full, (PermissionRow x) => x.Delete, LogicalParent.HasAccessUpdate, (RowCellValue x) => this.SetSecurityPropertyPermission()).WithHeaderImage(NorrorelImage.FullRights).WithHeaderButtons(arg)
				.WithWidthInPixels(100)
				.WithDynamicIsReadonly((PermissionRow x) => x.DeleteReadOnly);
		}
		norrorelGridContext.UserSettings = _gridContextUserSettings;
		// Rows are read from the selected mode on each request, so a mode switch changes the
		// displayed rows without rebuilding the grid.
		norrorelGridContext.DynamicItems = () => SelectedMode!.Permissions;
		norrorelGridContext.IsHierarchical = true;
		norrorelGridContext.ShowAutoFilterRow = true;
		NorrorelMenuItemCollection arg2 = new NorrorelMenuItemCollection();
		// Row commands can run only when rows are selected, and column commands only when a column
		// is selected. The final delegate ties every button to update access.
		arg2.Add(new NorrorelMenuButton(BestmixToken.Button_SelectRow, BestmixImage.SelectRow, base.CommandBuilder.Create(SelectDataPermissionRows, () => ItemsSelected, Key.None, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => LogicalParent.HasAccessUpdate));
		arg2.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectRow, BestmixImage.DeselectRow, base.CommandBuilder.Create(DeselectDataPermissionRows, () => ItemsSelected, Key.None, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => LogicalParent.HasAccessUpdate));
		arg2.Add(new NorrorelMenuButton(BestmixToken.Button_SelectColumn, BestmixImage.SelectColumn, base.CommandBuilder.Create(delegate
		{
			SetSelectDataPermissionColumn(select: true);
		}, () => DataPermissionColumnSelected, Key.None, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => LogicalParent.HasAccessUpdate));
		arg2.Add(new NorrorelMenuButton(BestmixToken.Button_DeselectColumn, BestmixImage.DeselectColumn, base.CommandBuilder.Create(delegate
		{
			SetSelectDataPermissionColumn(select: false);
		}, () => DataPermissionColumnSelected, Key.None, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => LogicalParent.HasAccessUpdate));
		norrorelGridContext.ContextMenuItems = arg2;
		return norrorelGridContext;
	}

	public bool ItemsSelected
	{
		get
		{
			INorrorelGridContext<PermissionRow> gridContext = GridContext;
			if (gridContext == null)
			{
				return false;
			}
			return gridContext.SelectedItems.Any();
		}
	}

	public bool DataPermissionColumnSelected => GridContext?.SelectedColumn != null;

	public void SelectDataPermissionRows()
	{
		// Rows flagged NoDataPermission are skipped. Selecting a row sets Delete, which is what
		// the Full column shows.
		if (!GridContext?.SelectedItems.IsNullOrEmpty() ?? false)
		{
			foreach (PermissionRow item in GridContext.SelectedItems.Where((PermissionRow r) => !r.NoDataPermission))
			{
				item.UpdatePermission(EntityPermission.Delete, isChecked: true);
			}
			LogicalParent.UpdatePermissionImages(DomainType);
		}
	}

	public void DeselectDataPermissionRows()
	{
		if (!GridContext?.SelectedItems.IsNullOrEmpty() ?? false)
		{
			// Deselecting a row unchecks Read, the same call SetDefaultInheritance uses to clear
			// rows.
			foreach (PermissionRow item in GridContext.SelectedItems.Where((PermissionRow r) => !r.NoDataPermission))
			{
				item.UpdatePermission(EntityPermission.Read, isChecked: false);
			}
			LogicalParent.UpdatePermissionImages(DomainType);
		}
	}

	/// <summary>
	/// Only visible rows are affected, so the auto-filter row narrows the change. The selected
	/// column is matched by its header token name. For example, with Update selected and select
	/// false, UpdatePermission(Update, false) runs on each visible row that has data permission. A
	/// column with no matching case, such as the label column, changes nothing, but the images are
	/// still refreshed.
	/// </summary>
	public void SetSelectDataPermissionColumn(bool select)
	{
		if (!DataPermissionColumnSelected)
		{
			return;
		}
		IList list = GridContext?.VisibleItems();
		if (list == null || list.Count == 0)
		{
			return;
		}
		string headerTokenName = GridContext.SelectedColumn!.HeaderTokenName;
		switch (headerTokenName)
		{
		case "Security_Read":
		{
			for (int j = 0; j < list.Count; j++)
			{
				if (list[j] is PermissionRow { NoDataPermission: false } permissionRow3)
				{
					permissionRow3.UpdatePermission(EntityPermission.Read, select);
				}
			}
			break;
		}
		case "Security_Update":
		{
			for (int k = 0; k < list.Count; k++)
			{
				if (list[k] is PermissionRow { NoDataPermission: false } permissionRow2)
				{
					permissionRow2.UpdatePermission(EntityPermission.Update, select);
				}
			}
			break;
		}
		case "Security_Create":
		{
			for (int m = 0; m < list.Count; m++)
			{
				if (list[m] is PermissionRow { NoDataPermission: false } permissionRow)
				{
					permissionRow.UpdatePermission(EntityPermission.Create, select);
				}
			}
			break;
		}
		case "Security_Full":
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] is PermissionRow { NoDataPermission: false } permissionRow4)
				{
					permissionRow4.UpdatePermission(EntityPermission.Delete, select);
				}
			}
			break;
		}
		}
		LogicalParent.UpdatePermissionImages(DomainType);
	}

	/// <summary>
	/// Cell checkbox callbacks only refresh the parent's permission images, and return a completed
	/// task to satisfy the callback's Task signature.
	/// </summary>
	private Task SetSecurityPropertyPermission()
	{
		LogicalParent.UpdatePermissionImages(DomainType);
		return Task.CompletedTask;
	}
}

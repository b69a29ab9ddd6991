/*
 * Turns a PermissionSet into the rows of two grids: a hierarchical grid of function permissions
 * and a grid of security property permissions per role and domain type, with a nested grid for
 * each row's property entries. SetPermissionSet drives everything. It disposes the previous grid
 * contexts, builds new ones, and then computes the row lists. Each grid fetches its rows through a
 * DynamicItems delegate that reads the matching list property, so the lists are replaced as a
 * whole rather than edited. ShowRoleNames is read only while a context is being built, so a change
 * takes effect on the next SetPermissionSet call.
 */
namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Dtos;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;

/// <summary>
/// Represents a view model for a permission set.
/// </summary>
public class PermissionSetViewModel : ViewModelBase
{
	/// <summary>
	/// Initializes a new instance of the <see cref="PermissionSetViewModel"/> class with the specified parent view model base.
	/// </summary>
	/// <param name="parent">The parent ViewModelBase instance to associate with the new <see cref="PermissionSetViewModel"/>.</param>
	public PermissionSetViewModel(ViewModelBase parent)
	{
		SetParentConductor(parent);
	}

	/// <inheritdoc/>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// Runs only after the base initialization has been awaited, and the property setter raises
		// a change notification for the docking layout.
		this.DockUserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.PermissionSet_Dock);
	}

	#region Functional Permissions
	private IControlUserSetting dockUserSettings;

	/// <summary>
	/// Gets or sets the dock user settings for the permission set view.
	/// </summary>
	public IControlUserSetting DockUserSettings
	{
		get => this.dockUserSettings;
		set
		{
			this.dockUserSettings = value;
			this.OnPropertyChanged(nameof(this.DockUserSettings));
		}
	}

	private NorrorelGridContext<FunctionalRow> functionPermissionsContext;

	/// <summary>
	/// Gets or sets the functional permissions context.
	/// </summary>
	public NorrorelGridContext<FunctionalRow> FunctionPermissionsContext
	{
		get => this.functionPermissionsContext;
		set
		{
			this.functionPermissionsContext = value;
			this.OnPropertyChanged(nameof(this.FunctionPermissionsContext));
		}
	}

	private NorrorelGridContext<SecurityPropertyPermissionRow> securityPropertyPermissionsContext;

	/// <summary>
	/// Gets or sets the security property permissions context.
	/// </summary>
	public NorrorelGridContext<SecurityPropertyPermissionRow> SecurityPropertyPermissionsContext
	{
		get => this.securityPropertyPermissionsContext;
		set
		{
			this.securityPropertyPermissionsContext = value;
			this.OnPropertyChanged(nameof(this.SecurityPropertyPermissionsContext));
		}
	}

	private List<FunctionalRow> functionPermissions;

	/// <summary>
	/// Gets or sets the list of function permissions.
	/// </summary>
	public List<FunctionalRow> FunctionPermissions
	{
		get => this.functionPermissions;
		set
		{
			this.functionPermissions = value;
			this.OnPropertyChanged(nameof(this.FunctionPermissions));
		}
	}

	private List<SecurityPropertyPermissionRow> securityPropertyPermissions;

	/// <summary>
	/// Gets or sets the security property permissions.
	/// </summary>
	public List<SecurityPropertyPermissionRow> SecurityPropertyPermissions
	{
		get => this.securityPropertyPermissions;
		set
		{
			this.securityPropertyPermissions = value;
			this.OnPropertyChanged(nameof(this.SecurityPropertyPermissions));
		}
	}

	/// <summary>
	/// Defaults to true, so the role column is included unless this is switched off before
	/// SetPermissionSet builds the security property grid.
	/// </summary>
	private bool showRoleNames = true;

	/// <summary>
	/// Gets or sets a value indicating whether role names should be shown.
	/// </summary>
	public bool ShowRoleNames
	{
		get => this.showRoleNames;
		set
		{
			this.showRoleNames = value;
			this.OnPropertyChanged(nameof(this.ShowRoleNames));
		}
	}

	/// <summary>
	/// Sets the permission set and creates the function permission context.
	/// </summary>
	/// <param name="permissionSet">The permission set.</param>
	public void SetPermissionSet(PermissionSet permissionSet)
	{
		// The null-conditional calls cover the first call, when no contexts exist yet. The
		// contexts are built before the row lists are filled, which works because the grids read
		// the lists lazily through their DynamicItems delegates.
		this.FunctionPermissionsContext?.Dispose();
		this.SecurityPropertyPermissionsContext?.Dispose();
		this.CreateFunctionPermissionContext();
		this.CreateSecurityPropertyPermissionContext();
		this.CalculateFunctionalPermissions(permissionSet);
		this.CalculateSecurityPropertyPermissions(permissionSet);
	}

	private void CreateFunctionPermissionContext()
	{
		var context = new NorrorelGridContext<FunctionalRow>();
		context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.DisplayValue, x => x.Image).WidthInPixels = 200;
		context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description).WidthInStars = 1;
		context.UserSettings = (IControlUserSetting)this.UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.PermissionSet_FunctionPermissionsGrid);
		// A delegate is used instead of the list itself, so the grid sees the list that
		// CalculateFunctionalPermissions assigns later, not the one current at creation.
		context.DynamicItems = () => this.FunctionPermissions;
		// Hierarchical display relies on each FunctionalPermissionRow carrying the sequence index
		// of its category row as its parent.
		context.IsHierarchical = true;

		this.FunctionPermissionsContext = context;
	}

	private void CreateSecurityPropertyPermissionContext()
	{
		var context = new NorrorelGridContext<SecurityPropertyPermissionRow>();
		// The role column exists only if ShowRoleNames was true when this context was built.
		if (this.ShowRoleNames)
		{
			context.AddFieldLabel(NorrorelTranslateToken.Field_Role, x => x.RoleName).WithWidthInPixels(150);
		}

		context.AddFieldImageLabel(NorrorelTranslateToken.Field_ItemType, x => x.DomainTypeName, x => x.Image).WithWidthInPixels(150);
		// The max-permission cell is drawn by OnGridCellDecorating, which adds one icon per
		// permission flag.
		context.AddFieldImage(NorrorelTranslateToken.Field_MaxPermission, x => x.MaxPermissionImages)
			.WithWidthInPixels(80)
			.WithDecorator(this.OnGridCellDecorating);
		// The nested grid lists each row's SecurityProperties with fixed-width R, U, C and D icon
		// columns. Its filter row, footer and headers are hidden, so it appears as plain detail
		// lines.
		var subcontext = new NorrorelGridContext<Blobs.Common.SecurityPropertyPermission>();
		subcontext.AddFieldImageLabel(NorrorelTranslateToken.Field_Property, x => x.SecurityPropertyObjectFieldName, x => x.Image).WidthInPixels = 200;
		subcontext.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.DisplayValue).WidthInPixels = 200;
		subcontext.AddFieldImage(NorrorelTranslateToken.FromText("R"), x => x.CanReadImage, x => x.CanReadDesc).WithIsResizable(false).WithWidthInPixels(40);
		subcontext.AddFieldImage(NorrorelTranslateToken.FromText("U"), x => x.CanUpdateImage, x => x.CanUpdateDesc).WithIsResizable(false).WithWidthInPixels(40);
		subcontext.AddFieldImage(NorrorelTranslateToken.FromText("C"), x => x.CanCreateImage, x => x.CanCreateDesc).WithIsResizable(false).WithWidthInPixels(40);
		subcontext.AddFieldImage(NorrorelTranslateToken.FromText("D"), x => x.CanDeleteImage, x => x.CanDeleteDesc).WithIsResizable(false).WithWidthInPixels(40);
		subcontext.ShowAutoFilterRow = false;
		subcontext.ShowFooter = false;
		subcontext.ShowColumnHeaders = false;
		context.AddSubContext(subcontext, x => x.SecurityProperties);
		context.DynamicItems = () => this.SecurityPropertyPermissions;
		this.SecurityPropertyPermissionsContext = context;
	}

	/// <summary>
	/// Adds an icon for each of Read, Update, Create and Full found in the row's MaxPermission, in
	/// that order. If no icon was added, it shows a single Unchecked icon meaning none. That
	/// includes a current row that is not a SecurityPropertyPermissionRow, because the null row
	/// fails every check.
	/// </summary>
	private NorrorelGridCellDecoration OnGridCellDecorating(RowCellValue rowCellValue)
	{
		var decoration = new NorrorelGridCellDecoration();
		var row = rowCellValue.CurrentRow as SecurityPropertyPermissionRow;
		if (row?.MaxPermission.HasFlag(EntityPermission.Read) == true)
		{
			decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.View, NorrorelTranslateToken.Security_Read));
		}

		if (row?.MaxPermission.HasFlag(EntityPermission.Update) == true)
		{
			decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Save, NorrorelTranslateToken.Security_Update));
		}

		if (row?.MaxPermission.HasFlag(EntityPermission.Create) == true)
		{
			decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.PermissionCreate, NorrorelTranslateToken.Security_Create));
		}

		if (row?.MaxPermission.HasFlag(EntityPermission.Full) == true)
		{
			decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.FullRights, NorrorelTranslateToken.Security_Full));
		}

		if (decoration.Icons.IsNullOrEmpty())
		{
			decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Unchecked, NorrorelTranslateToken.Security_None));
		}

		return decoration;
	}

	/// <summary>
	/// Permission names that GetByName cannot resolve are dropped. The rest are grouped by domain
	/// type and ordered by DisplaySequence, with a null key counting as 0.0. One counter numbers
	/// every row: for example, the first category row gets 0, its two permissions get 1 and 2, and
	/// the next category gets 3. Each permission row stores its category's number as its parent.
	/// </summary>
	private void CalculateFunctionalPermissions(PermissionSet permissionset)
	{
		var permissions = new List<FunctionalRow>();
		var seq = 0;
		foreach (var group in permissionset.FunctionPermissions.Select(NorrorelFunctionPermission.GetByName)
					  .Where(x => x != null)
					  .GroupBy(x => x.DomainType)
					  .OrderBy(x => x.Key?.DisplaySequence ?? 0.0d))
		{
			var groupCategoryIndex = seq++;
			var domaintype = group.Key;
			// Permissions with no domain type go under a fixed system-functions category with a
			// fixed image, and their rows get a null domain type.
			if (domaintype == null)
			{
				permissions.Add(new FunctionalCategoryRow(groupCategoryIndex, null, NorrorelTranslateToken.Security_SystemFunctions, NorrorelImage.BestmixLogo));
				foreach (var permission in group)
				{
					permissions.Add(new FunctionalPermissionRow(seq++, groupCategoryIndex, new Blobs.Common.FunctionPermission { PermissionName = permission.Name }, NorrorelImage.BestmixLogo, null));
				}

				continue;
			}

			permissions.Add(new FunctionalCategoryRow(groupCategoryIndex, null, domaintype.TranslateToken.TokenTranslatedValue, domaintype.Image));
			// Grouping by PermissionCategory only keeps permissions of the same category next to
			// each other; no extra category row is added for a subgroup.
			foreach (var subGroup in group.GroupBy(x => x.PermissionCategory))
			{
				foreach (NorrorelFunctionPermission permission in subGroup)
				{
					// The row image falls back to the domain type's image when the permission has
					// no ApiFunction or that function has no image.
					permissions.Add(new FunctionalPermissionRow(seq++, groupCategoryIndex, new Blobs.Common.FunctionPermission { PermissionName = permission.Name }, permission.ApiFunction?.Image ?? domaintype.Image, domaintype));
				}
			}
		}

		this.FunctionPermissions = permissions;
	}

	/// <summary>
	/// Rows are emitted role by role, and within each role in the order returned by
	/// NorrorelDomainType.GetAll. Only domain types whose name appears in that role's map produce a
	/// row.
	/// </summary>
	private void CalculateSecurityPropertyPermissions(PermissionSet permissionset)
	{
		var permissions = new List<SecurityPropertyPermissionRow>();
		// The using block keeps the wait cursor for the whole computation and releases it even if
		// an exception is thrown.
		using (WaitCursor.CreateWaitCursor())
		{
			foreach (var roleset in permissionset.SecurityPropertyPermissions)
			{
				foreach (var domaintype in NorrorelDomainType.GetAll())
				{
					var entityName = domaintype.Name;
					if (roleset.Value.ContainsKey(entityName))
					{
						var perms = new List<Blobs.Common.SecurityPropertyPermission>();
						var entityPermissions = roleset.Value[entityName];
						foreach (var property in entityPermissions)
						{
							var propnames = entityPermissions[property.Key];
							foreach (var propname in propnames.Keys)
							{
								// Value-to-permission pairs whose permission casts to zero are
								// skipped, so only values that grant something become entries.
								perms.AddRange(propnames[propname].ValueToPermissionMap.Where(x => (uint)x.Value != 0).Select(x => new Blobs.Common.SecurityPropertyPermission { DomainTypeName = entityName, Mode = propnames[propname].Mode, SecurityPropertyFieldName = propname, SecurityPropertyValue = x.Key, Permission = x.Value }));
							}
						}

						var typeinfoSecurityProperties = NorrorelMetaModel.GetClassInfo(domaintype).GetSecurityProperties().ToList();
						var existing = perms.ToList().Where(x => x.DomainTypeName == entityName).ToList();
						// Placeholders are added only when the type already has at least one real
						// entry, so types without any grants stay absent.
						if (!existing.IsNullOrEmpty())
						{
							foreach (var secpropFieldInfo in typeinfoSecurityProperties)
							{
								// Every security property of the type that has no entry gets a
								// placeholder. It uses the property's default mode, int.MinValue
								// as its value text, EntityPermission.None and a Cancel image, so
								// the nested grid lists all of the type's security properties.
								if (!existing.Any(x => x.SecurityPropertyFieldName == secpropFieldInfo.FieldName))
								{
									perms.Add(new Blobs.Common.SecurityPropertyPermission { DomainTypeName = entityName, Mode = secpropFieldInfo.SecurityPropertyDefaultMode, SecurityPropertyFieldName = secpropFieldInfo.FieldName, SecurityPropertyValue = int.MinValue.ToString(), Permission = EntityPermission.None, OverrideImage = NorrorelImage.Cancel });
								}
							}
						}

						if (!perms.IsNullOrEmpty())
						{
							// The role name is looked up by the role key. CalculateMaxPermission
							// returns the row, which lets it be added in the same expression.
							permissions.Add(new SecurityPropertyPermissionRow { DomainType = domaintype, RoleName = permissionset.RoleNames[roleset.Key], SecurityProperties = perms }.CalculateMaxPermission());
						}
					}
				}
			}
		}

		// The list is assigned only after the wait cursor is released, and the setter's change
		// notification tells bound views to refresh.
		this.SecurityPropertyPermissions = permissions;
	}
	#endregion
}

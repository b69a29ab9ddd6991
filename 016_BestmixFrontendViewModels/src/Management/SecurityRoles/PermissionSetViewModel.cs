/*
 * Builds the read-only overview of a permission set as three grids: administrative function
 * permissions, other function permissions, and per-property data permissions. OnInitialized must
 * run first to create the grid contexts. Their DynamicItems delegates read the list properties
 * only when a grid asks, so lists assigned later by Initialize are picked up without rebuilding
 * the contexts. Initialize turns a PermissionSet into the three lists and hides a tab when the set
 * already grants full function or full data permission. Data rows are flattened from nested role,
 * entity, property type, version and value maps, and DataPermissionDecorator colours each
 * permission cell.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class PermissionSetViewModel : ViewModelBase
{
    #region Properties

    /// <summary>
    /// Stays null until Initialize runs, so a grid reading it through DynamicItems before then gets
    /// null.
    /// </summary>
    private List<NorrorelFunctionPermission> _administrativePermissions = null!;
    public List<NorrorelFunctionPermission> AdministrativePermissions
    {
        get => _administrativePermissions;
        private set
        {
            // List uses reference equality, so each newly built list raises the change, even when
            // its contents match the old one.
            if (Equals(_administrativePermissions, value))
            {
                return;
            }

            _administrativePermissions = value;
            OnPropertyChanged(nameof(AdministrativePermissions));
        }
    }

    private List<NorrorelFunctionPermission> _functionalPermissions = null!;
    public List<NorrorelFunctionPermission> FunctionalPermissions
    {
        get => _functionalPermissions;
        private set
        {
            if (Equals(_functionalPermissions, value))
            {
                return;
            }

            _functionalPermissions = value;
            OnPropertyChanged(nameof(FunctionalPermissions));
        }
    }

    private List<PropertyPermissionRow> _dataPermissions = null!;
    public List<PropertyPermissionRow> DataPermissions
    {
        get => _dataPermissions;
        private set
        {
            if (Equals(_dataPermissions, value))
            {
                return;
            }

            _dataPermissions = value;
            OnPropertyChanged(nameof(DataPermissions));
        }
    }


    private INorrorelGridContext? _administrativeContext;
    public INorrorelGridContext? AdministrativeContext
    {
        get => _administrativeContext;
        private set
        {
            if (Equals(_administrativeContext, value))
            {
                return;
            }

            _administrativeContext = value;
            OnPropertyChanged(nameof(AdministrativeContext));
        }
    }

    private INorrorelGridContext? _functionalContext;
    public INorrorelGridContext? FunctionalContext
    {
        get => _functionalContext;
        private set
        {
            if (Equals(_functionalContext, value))
            {
                return;
            }

            _functionalContext = value;
            OnPropertyChanged(nameof(FunctionalContext));
        }
    }

    private INorrorelGridContext? _dataContext;
    public INorrorelGridContext? DataContext
    {
        get => _dataContext;
        private set
        {
            if (Equals(_dataContext, value))
            {
                return;
            }

            _dataContext = value;
            OnPropertyChanged(nameof(DataContext));
        }
    }

    /// <summary>
    /// Both tabs start visible and only Initialize can hide them.
    /// </summary>
    private bool _tabFunctionalVisible = true;

    public bool TabFunctionalVisible
    {
        get => _tabFunctionalVisible;
        private set
        {
            if (_tabFunctionalVisible == value)
            {
                return;
            }

            _tabFunctionalVisible = value;
            OnPropertyChanged(nameof(TabFunctionalVisible));
        }
    }

    private bool _tabDataVisible = true;

    public bool TabDataVisible
    {
        get => _tabDataVisible;
        private set
        {
            if (_tabDataVisible == value)
            {
                return;
            }

            _tabDataVisible = value;
            OnPropertyChanged(nameof(TabDataVisible));
        }
    }

    #endregion Properties

    #region Methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The contexts are built once here, and the list properties they read can be replaced
        // later without touching them.
        AdministrativeContext = CreateAdministrativeContext();
        FunctionalContext = CreateFunctionalContext();
        DataContext = CreateDataContext();
    }

    public void Initialize(PermissionSet permissionSet)
    {
        // Each call rebuilds all three lists from the given set, so calling it again replaces the
        // previous contents.
        AdministrativePermissions = CreateAdministrativePermissions(permissionSet);
        FunctionalPermissions = CreateFunctionalPermissions(permissionSet);
        DataPermissions = CreateDataPermissions(permissionSet);

        // A set with full function permission needs no per-function list, so that tab is hidden.
        // Full data permission hides the data tab the same way.
        TabFunctionalVisible = !permissionSet.HasFullFunctionPermission;
        TabDataVisible = !permissionSet.HasFullDataPermission;
    }

    /// <summary>
    /// Names that NorrorelFunctionPermission.GetByName does not resolve come back null and are
    /// dropped here. Only Classic-mode administrative permissions are kept, so the null-forgiving
    /// ToList never yields a null entry.
    /// </summary>
    private List<NorrorelFunctionPermission> CreateAdministrativePermissions(PermissionSet permissionSet)
    {
        return permissionSet.FunctionPermissions
                .Select(NorrorelFunctionPermission.GetByName)
                .Where(x => x != null && x.PermissionCategory == FunctionPermissionCategory.Administrative && x.Mode == ApiFunctionPermissionMode.Classic)
                .ToList()!;
    }

    private INorrorelGridContext CreateAdministrativeContext()
    {
        NorrorelGridContext<NorrorelFunctionPermission> gridContext = new();
        gridContext.AddFieldLabel(BestmixToken.Field_Item, x => x.DisplayToken.TokenTranslatedValue).WithWidthInStars(1);
        // This is evaluated each time the grid asks for items, so it returns the current
        // AdministrativePermissions rather than the value at creation.
        gridContext.DynamicItems = () => AdministrativePermissions;
        // Each grid keeps its column layout under its own user setting key.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_Overview_AdministrativeGrid);
        return gridContext;
    }

    private List<NorrorelFunctionPermission> CreateFunctionalPermissions(PermissionSet permissionSet)
    {
        // Keeps resolved Classic-mode permissions outside the Administrative category. A
        // permission tied to a domain type is kept only if the current user may navigate to that
        // type; one without a domain type passes that check.
        return permissionSet.FunctionPermissions
                .Select(NorrorelFunctionPermission.GetByName)
                .Where(x => x != null && x.PermissionCategory != FunctionPermissionCategory.Administrative && x.Mode == ApiFunctionPermissionMode.Classic && (x.DomainType == null || Permissions.HasNavigateFeature(x.DomainType, false)))
                .ToList()!;
    }

    private INorrorelGridContext CreateFunctionalContext()
    {
        NorrorelGridContext<NorrorelFunctionPermission> gridContext = new();
        gridContext.AddFieldLabel(BestmixToken.Field_Item, x => x.DomainType.TranslateToken.TokenTranslatedValue);
        gridContext.AddFieldLabel(BestmixToken.UiLabel_Security_Function, x => x.DisplayValue);
        gridContext.DynamicItems = () => FunctionalPermissions;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_Overview_FunctionalGrid);
        return gridContext;
    }

    /// <summary>
    /// Walks the nested maps role, entity name, property type, version and permission value, and
    /// emits one row per permission value. Rows that grant nothing are dropped at the end.
    /// </summary>
    private List<PropertyPermissionRow> CreateDataPermissions(PermissionSet permissionSet)
    {
        List<PropertyPermissionRow> rows = new();
        foreach (var roleEntry in permissionSet.SecurityPropertyPermissions)
        {
            // Expects each role key of the property permissions to have an entry in RoleNames.
            string roleName = permissionSet.RoleNames[roleEntry.Key];

            foreach (var entityEntry in roleEntry.Value)
            {
                NorrorelDomainType? domainType = NorrorelDomainType.GetByName(entityEntry.Key);
                // Skips entity names that don't resolve to a domain type, and types the current
                // user cannot navigate to.
                if (domainType == null || !Permissions.HasNavigateFeature(domainType, false))
                {
                    continue;
                }

                // Types in the hidden category, or types not shown in security, never produce
                // rows.
                if (domainType.Category.Name == NorrorelDomainCategory.Hidden.Name || !domainType.ShowInSecurity)
                {
                    continue;
                }

                // Fetched once per entity and reused for every property type below it.
                IList<MetaModelFieldInfo> permissionFieldInfos = NorrorelMetaModel.GetClassInfo(domainType.Name).GetSecurityPermissionVersionProperties();

                foreach (var propertyTypes in entityEntry.Value)
                {
                    NorrorelTranslateToken? mainPropertiesToken = null;
                    // Only types implementing IHasPermissionVersion get a leading label. For other
                    // types the detail token is the field token alone.
                    if (domainType.DomainObjectType.Is<IHasPermissionVersion>())
                    {
                        if (permissionFieldInfos.Count == 1)
                        {
                            // With exactly one version property, propertyTypes.Key is looked up in
                            // that property's enum type, and its display token is used directly.
                            mainPropertiesToken = NorrorelEnum.GetByName(permissionFieldInfos.First().PermissionVersionPropertyType, propertyTypes.Key).DisplayToken;
                        }
                        else
                        {
                            // With several version properties, the same key is looked up in each
                            // enum type and the display texts are joined. Two fields showing A and
                            // B give "A - B".
                            List<string> tokenValues = new();
                            foreach (MetaModelFieldInfo fi in permissionFieldInfos)
                            {
                                NorrorelTranslateToken tokenValue = NorrorelEnum.GetByName(fi.PermissionVersionPropertyType, propertyTypes.Key).DisplayToken;
                                tokenValues.Add((string)tokenValue);
                            }
                            mainPropertiesToken = NorrorelTranslateToken.FromText(String.Join(" - ", tokenValues));
                        }
                    }

                    foreach (var permissionMaps in propertyTypes.Value)
                    {
                        string version = permissionMaps.Key;
                        // The mode applies to every value under this version.
                        var mode = permissionMaps.Value.Mode;
                        foreach (var permissionMap in permissionMaps.Value.ValueToPermissionMap)
                        {
                            string permissionValue = permissionMap.Key;

                            EntityPermission permission = permissionMap.Value;

                            // For Customer in Column mode, the value "-1" is skipped and gets no
                            // row.
                            if (domainType.Name == BestmixDomainType.Customer.Name && mode == SecurityPropertyMode.Column)
                            {
                                if (permissionValue == (-1).ToString())
                                {
                                    continue;
                                }
                            }

                            SecurityPropertyPermission securityPropertyPermission = new(domainType.Name, version, mode, permissionValue, permission, permissionMaps.Key);
                            // With a leading label L and a field token F, the detail reads "L -
                            // F". Without a label it is F alone, or null when the permission has
                            // no field info.
                            NorrorelTranslateToken? detailInfoToken = mainPropertiesToken is not null ? NorrorelTranslateToken.FromText((string)mainPropertiesToken + " - " + (string)securityPropertyPermission.SecurityPropertyFieldInfo?.FieldToken) : securityPropertyPermission.SecurityPropertyFieldInfo?.FieldToken;

                            PropertyPermissionRow row = new(roleName.AsToken(), detailInfoToken, securityPropertyPermission.DomainType.TranslateToken, securityPropertyPermission.DisplayValue, securityPropertyPermission.Permission);
                            rows.Add(row);
                        }
                    }
                }
            }
        }

        // Rows whose permission is not above None are removed, so only entries that grant
        // something are listed.
        rows = rows.Where(x => x.Permission > EntityPermission.None).ToList();

        return rows;
    }

    private INorrorelGridContext CreateDataContext()
    {
        var gridContext = new NorrorelGridContext<PropertyPermissionRow>();
        gridContext.AddFieldLabel(BestmixDomainType.SecurityRole.TranslateToken, x => x.SecurityRoleToken.TokenTranslatedValue).WithWidthInPixels(250);
        gridContext.AddFieldLabel(BestmixToken.Field_Item, x => x.EntityToken.TokenTranslatedValue).WithWidthInPixels(250);
        gridContext.AddFieldLabel(BestmixToken.UiLabel_SecurityProperty, x => x.SecurityPropertyToken.TokenTranslatedValue).WithWidthInPixels(250);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_DetailInfo, x => x.DetailInfo).WithWidthInPixels(250);
        // The cell text is always empty, so the permission state shows only through the
        // decorator's background.
        gridContext.AddFieldCalculated(NorrorelTranslateToken.Security_Read, x => x.Read, _ => string.Empty).WithDecorator(x => DataPermissionDecorator(x, nameof(PropertyPermissionRow.Read))).WithHeaderImage(NorrorelImage.View).WithWidthInPixels(100);
        gridContext.AddFieldCalculated(NorrorelTranslateToken.Security_Update, x => x.Update, _ => string.Empty).WithDecorator(x => DataPermissionDecorator(x, nameof(PropertyPermissionRow.Update))).WithHeaderImage(NorrorelImage.Save).WithWidthInPixels(100);
        gridContext.AddFieldCalculated(NorrorelTranslateToken.Security_Create, x => x.Create, _ => string.Empty).WithDecorator(x => DataPermissionDecorator(x, nameof(PropertyPermissionRow.Create))).WithHeaderImage(NorrorelImage.PermissionCreate).WithWidthInPixels(100);
        // The Full column shows the row's Delete flag.
        gridContext.AddFieldCalculated(NorrorelTranslateToken.Security_Full, x => x.Delete, _ => string.Empty).WithDecorator(x => DataPermissionDecorator(x, nameof(PropertyPermissionRow.Delete))).WithHeaderImage(NorrorelImage.FullRights).WithWidthInPixels(100);

        gridContext.DynamicItems = () => DataPermissions;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.SecurityRole_Edit_Overview_DataGrid_v2);
        return gridContext;
    }

    /// <summary>
    /// Reads the boolean for the named column from the cell's row. It returns a half-transparent
    /// green decoration when that permission is granted and a plain one otherwise; an unknown
    /// column name counts as not granted.
    /// </summary>
    private NorrorelGridCellDecoration DataPermissionDecorator(RowCellValue rowCellValue, string permission)
    {
        NorrorelGridCellDecoration decoration = new();
        // The cast holds because this grid's items come only from DataPermissions.
        PropertyPermissionRow row = (PropertyPermissionRow)rowCellValue.CurrentRow;

        bool granted = false;
        switch (permission)
        {
            case nameof(PropertyPermissionRow.Read):
                granted = row.Read;
                break;
            case nameof(PropertyPermissionRow.Update):
                granted = row.Update;
                break;
            case nameof(PropertyPermissionRow.Create):
                granted = row.Create;
                break;
            case nameof(PropertyPermissionRow.Delete):
                granted = row.Delete;
                break;

            default:
                break;
        }

        if (granted)
        {
            decoration.BackgroundColor = BestmixColor.Green;
            decoration.BackgroundOpacity = 0.5;
        }

        return decoration;
    }

    #endregion Methods
}

/*
 * Defines the function permissions as enum-like instances: a fixed set of system and function
 * permissions declared as static fields, plus permissions built at run time from the domain types.
 * CreateNavigatePermissions makes one navigation permission for a domain type, and
 * CreateApiFunctionPermission makes one for each matching domain type of an API function. Both
 * register the instance through AddEnum and also store it in a private static dictionary, so they
 * must run before the lookups that read those dictionaries. The getters then answer by name, by
 * category, by domain type and function pair, and through the parent and requires name links
 * between permissions.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelFunctionPermission : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence, IHasFunctionPermission
{
    #region statics for invariant functionPermission

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Full function permission")]
    public static NorrorelFunctionPermission FullFunctionPermission;

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Full data permission")]
    public static NorrorelFunctionPermission FullDataPermission;

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Log in as")]
    public static NorrorelFunctionPermission LoginAs;

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Management")]
    public static NorrorelFunctionPermission ApplicationManagement;

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Allow changing codes of items")]
    public static NorrorelFunctionPermission AllowChangingCodesOfItems;

    [FunctionPermission(FunctionPermissionCategory.System)]
    [DefaultTranslation("Administrative - Show prices")]
    public static NorrorelFunctionPermission ShowPrices;

    [FunctionPermission(FunctionPermissionCategory.Function)]
    [DefaultTranslation("Button - Show detailed error information")]
    public static NorrorelFunctionPermission Button_ShowDetailedErrorInfo;

    #endregion

    #region constructed properties

    [Browsable(false)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    [Browsable(false)]
    public double? DisplaySequence { get; set; }

    #endregion

    /// <summary>
    /// Set only in CreateApiFunctionPermission; navigation permissions leave it unset.
    /// </summary>
    public NorrorelApiFunction ApiFunction { get; private set; }

    public NorrorelDomainType DomainType { get; set; }
    /// <summary>
    /// Private setter, so only CreateApiFunctionPermission fills it, from its
    /// dependsOnEntityPermission argument.
    /// </summary>
    public EntityPermission DependsOnEntityPermission { get; private set; }
    public ApiFunctionPermissionMode Mode { get; set; }

    /// <summary>
    /// Links a permission to its parent by name; GetChildPermissions finds children by matching
    /// this against the parent's Name.
    /// </summary>
    public string ParentFunctionPermissionName { get; set; }

    /// <summary>
    /// Name of a permission this one requires; GetRequiredFunctionPermission resolves it forward,
    /// and GetDependentPermissions searches the other way.
    /// </summary>
    public string RequiresFunctionPermissionName { get; set; }

    public FunctionPermissionCategory PermissionCategory { get; set; }

    /// <summary>
    /// Features named by the field's RequiredFeature attributes; a permission set without one of
    /// them drops this permission (PermissionSet.RemoveAllPermissionsForGivenFeature).
    /// </summary>
    public List<string> FeatureNames { get; set; }

    /// <summary>
    /// Keyed by domain type and filled only by CreateNavigatePermissions, one entry per call.
    /// </summary>
    private static Dictionary<NorrorelDomainType, NorrorelFunctionPermission> _navigatePermissionLookup =
        new Dictionary<NorrorelDomainType, NorrorelFunctionPermission>();

    /// <summary>
    /// Tuple compares both of its components for equality, so the fresh Tuple built in
    /// GetFunctionPermission finds the entry stored here.
    /// </summary>
    private static Dictionary<Tuple<NorrorelDomainType, NorrorelApiFunction>, NorrorelFunctionPermission> _functionPermissionLookup =
        new Dictionary<Tuple<NorrorelDomainType, NorrorelApiFunction>, NorrorelFunctionPermission>();

    /// <summary>
    /// Names the permission after the domain type, e.g. 'Order' gives 'Order_Navigate', and copies
    /// the domain type's RequiresFunctionPermissionName.
    /// </summary>
    internal static void CreateNavigatePermissions(NorrorelDomainType domainType)
    {
        var permission = new NorrorelFunctionPermission
            {
                PermissionCategory = FunctionPermissionCategory.Navigation,
                DomainType = domainType,
                Mode = ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole,
                Name = domainType.Name + "_Navigate",
                TranslateToken = NorrorelTranslateToken.Navigation,
                RequiresFunctionPermissionName = domainType.RequiresFunctionPermissionName,
            };
        AddEnum(permission);
        // Dictionary.Add throws on a duplicate key, so a second call for the same domain type
        // fails here after AddEnum has already run.
        _navigatePermissionLookup.Add(domainType, permission);
    }

    /// <summary>
    /// Names each permission as domain type name, underscore, function name, e.g. 'Order' and
    /// 'Delete' give 'Order_Delete'.
    /// </summary>
    internal static void CreateApiFunctionPermission(NorrorelApiFunction function, EntityPermission dependsOnEntityPermission,
        ApiFunctionPermissionMode mode, List<string> onlyForDomainTypeNames, string requiresFunctionPermissionName = null)
    {
        var domainTypes = NorrorelDomainType.GetAll2();
        foreach (var domainType in domainTypes)
        {
            domainType.DomainObjectType.Is<IDomainObject>(true);
            
            // Skips domain types whose object type does not pass Is against the function's
            // ForDomainType.
            if (!domainType.DomainObjectType.Is(function.ForDomainType)) continue;

            // A null or empty name list applies no name filter, so every domain type that passed
            // the type check gets a permission.
            if (!onlyForDomainTypeNames.IsNullOrEmpty())
            {
                // only for these permissions
                if (!onlyForDomainTypeNames.Contains(domainType.Name)) continue;
            }

            var permission = new NorrorelFunctionPermission
                {
                    PermissionCategory = FunctionPermissionCategory.ApiFunction,
                    ApiFunction = function,
                    DomainType = domainType,
                    DependsOnEntityPermission = dependsOnEntityPermission,
                    Mode = mode,
                    Name = domainType.Name + "_" + function.Name,
                    TranslateToken = function.TranslateToken,
                };

            // Without an explicit name the property stays null, unlike navigation permissions,
            // which take the domain type's value.
            if (requiresFunctionPermissionName != null)
            {
                permission.RequiresFunctionPermissionName = requiresFunctionPermissionName;
            }

            AddEnum(permission);

            // A second call for the same function and domain type throws on this Add.
            _functionPermissionLookup.Add(new Tuple<NorrorelDomainType, NorrorelApiFunction>(permission.DomainType, permission.ApiFunction),
                permission);
        }
    }

    #region getters

    public static NorrorelFunctionPermission GetByName(string name)
    {
        return GetByName<NorrorelFunctionPermission>(name);
    }

    public static List<NorrorelFunctionPermission> GetAll()
    {
        return GetAll<NorrorelFunctionPermission>();
    }

    /// <summary>
    /// Throws ApplicationException rather than returning null when CreateApiFunctionPermission
    /// never registered the pair.
    /// </summary>
    public static NorrorelFunctionPermission GetFunctionPermission(NorrorelDomainType domainObjectType, NorrorelApiFunction function)
    {
        var key = new Tuple<NorrorelDomainType, NorrorelApiFunction>(domainObjectType, function);

        if (!_functionPermissionLookup.ContainsKey(key))
        {
            throw new ApplicationException(
                $"{nameof(NorrorelFunctionPermission)}.{nameof(GetFunctionPermission)} found no value for '{function.Name}' on '{domainObjectType.Name}' (hint: was it a PublicApiFunction ?)");
        }

        return _functionPermissionLookup[key];
    }

    public static NorrorelFunctionPermission GetNavigatePermission(NorrorelDomainType domainType)
    {
        if (_navigatePermissionLookup == null)
        {
            throw new ApplicationException(
                "Internals of FunctionPermission not yet initialized. Did you initialize the DomainTypes ?");
        }

        // A null domain type, or one whose ShowInNavigation is not true, gets null, so callers
        // must handle a missing navigation permission.
        if (domainType?.ShowInNavigation != true) return null;

        return _navigatePermissionLookup.GetValueForKey(domainType);
    }
    
    /// <summary>
    /// This and the helpers below scan the whole GetAll list on every call.
    /// </summary>
    public static List<NorrorelFunctionPermission> GetAllPermissionForCategory(FunctionPermissionCategory permissionCategory) => GetAll().Where(x => x.PermissionCategory == permissionCategory).ToList();

    /// <summary>
    /// Compares each ParentFunctionPermissionName with the given permission's Name.
    /// </summary>
    public static List<NorrorelFunctionPermission> GetChildPermissions(NorrorelFunctionPermission permission) => GetAll().Where(x => x.ParentFunctionPermissionName == permission.Name).ToList();

    public static List<NorrorelFunctionPermission> GetDependentPermissions(NorrorelFunctionPermission permission) => GetAll().Where(x => x.RequiresFunctionPermissionName == permission.Name).ToList();

    /// <summary>
    /// Returns null when no permission carries the required name.
    /// </summary>
    public static NorrorelFunctionPermission GetRequiredFunctionPermission(NorrorelFunctionPermission permission) => GetAll().FirstOrDefault(x => x.Name == permission.RequiresFunctionPermissionName);
    
    #endregion
}

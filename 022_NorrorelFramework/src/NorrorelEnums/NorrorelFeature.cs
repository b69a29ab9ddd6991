using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

/// <summary>
/// The display text comes from TranslateToken, with Name as the fallback.
/// </summary>
public class NorrorelFeature : NorrorelEnum, IHasTranslateToken
{
    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// The key under which function permissions name this feature in their RequiredFeature
    /// attribute (the feature's name); PermissionSet.RemoveAllPermissionsForGivenFeature takes it.
    /// </summary>
    public string SecurityLevel => Name;
}

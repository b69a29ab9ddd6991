/*
 * Holds a translate token paired with a data permission mode, fixed at construction; it extends
 * PropertyChangedBase, though neither property can change afterwards.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class AuthorizationMode : PropertyChangedBase
{
    public AuthorizationMode(NorrorelTranslateToken translateToken, SecurityDataPermissionMode permissionMode)
    {
        TranslateToken = translateToken;
        PermissionMode = permissionMode;
    }

    public NorrorelTranslateToken TranslateToken { get; }
    public SecurityDataPermissionMode PermissionMode { get; }
}

/*
 * Holds one display row of the data-permission grid: fixed role, property, entity and detail
 * labels, plus an EntityPermission flags value from which four boolean columns are derived. Read,
 * Update, Create and Delete have no setters and are computed from Permission. Changing Permission
 * therefore raises change notifications for all four as well as for itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class PropertyPermissionRow : PropertyChangedBase
{
    #region Constructors

    public PropertyPermissionRow(NorrorelTranslateToken securityRoleToken, NorrorelTranslateToken securityPropertyToken, NorrorelTranslateToken entityToken, string detailInfo, EntityPermission permission)
    {
        SecurityRoleToken = securityRoleToken;
        SecurityPropertyToken = securityPropertyToken;
        EntityToken = entityToken;
        DetailInfo = detailInfo;
        Permission = permission;
    }

    #endregion Constructors

    #region Properties

    public NorrorelTranslateToken SecurityRoleToken { get; }
    public NorrorelTranslateToken SecurityPropertyToken { get; }
    public NorrorelTranslateToken EntityToken { get; }
    public string DetailInfo { get; }

    private EntityPermission _permission;
    public EntityPermission Permission
    {
        get => _permission;
        set
        {
            if (_permission == value)
            {
                return;
            }

            // Setting Read | Update, for example, makes Read and Update true and Create and Delete
            // false, and all four bound columns refresh.
            _permission = value;
            NotifyOfPropertyChange(nameof(Read));
            NotifyOfPropertyChange(nameof(Update));
            NotifyOfPropertyChange(nameof(Create));
            NotifyOfPropertyChange(nameof(Delete));
            NotifyOfPropertyChange(nameof(Permission));
        }
    }

    public bool Read => Permission.HasFlag(EntityPermission.Read);
    public bool Update => Permission.HasFlag(EntityPermission.Update);
    public bool Create => Permission.HasFlag(EntityPermission.Create);
    /// <summary>
    /// True when the Delete bit is set, whether or not the other bits of Full are granted.
    /// </summary>
    public bool Delete => Permission.HasFlag(EntityPermission.Delete);

    #endregion Properties
}

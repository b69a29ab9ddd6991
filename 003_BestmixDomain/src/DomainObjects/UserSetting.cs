/*
 * Holds one user's stored settings as two collections, data settings and control settings, keyed
 * by the user's id. The domain key is built from UserId. The security key is the framework's
 * no-security constant, so access is not tied to a folder. Setters skip unchanged values and
 * otherwise notify listeners.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class UserSetting : DomainObject
{
    private int _userId;

    private UserSettingValueCollectionData _dataUserSettings;

    private UserSettingValueCollectionControls _controlUserSettings;

    public UserSetting()
    {
        // Both collections are created here, so a fresh setting does not start with null
        // collections.
        DataUserSettings = new UserSettingValueCollectionData();
        ControlUserSettings = new UserSettingValueCollectionControls();
    }

    #region Domain key methods

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(UserId);

    [JsonIgnore]
    public override string SecurityKey => Constants.SECURITYKEYNONE;

    #endregion

    #region Mapped properties

    [ProtectedField]
    [DomainKeyField(1)]
    [DatabaseField]
    [AlwaysAvailableField]
    public int UserId
    {
        get => _userId;
        set
        {
            if (_userId == value)
                return;
            _userId = value;
            // DomainKey and User are both derived from UserId, so both are announced along with
            // UserId whenever it changes.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("User");
            NotifyOfPropertyChange("UserId");
        }
    }

    #endregion

    #region Object reference properties

    /// <summary>
    /// Looked up on each read through GetListObject with the current UserId. It is excluded from
    /// JSON because it is derived.
    /// </summary>
    [JsonIgnore] public ListUser User => GetListObject<ListUser>(UserId);

    #endregion

    #region Collection properties

    [DatabaseField]
    [RefMapId(1)]
    public UserSettingValueCollectionData DataUserSettings
    {
        get => _dataUserSettings;
        set
        {
            if (Equals(_dataUserSettings, value))
                return;
            _dataUserSettings = value;
            NotifyOfPropertyChange("DataUserSettings");
        }
    }

    [DatabaseField]
    [RefMapId(2)]
    public UserSettingValueCollectionControls ControlUserSettings
    {
        get => _controlUserSettings;
        set
        {
            if (Equals(_controlUserSettings, value))
                return;
            _controlUserSettings = value;
            NotifyOfPropertyChange("ControlUserSettings");
        }
    }

    #endregion
}

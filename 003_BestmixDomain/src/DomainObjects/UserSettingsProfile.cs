/*
 * Stores a named, folder-bound set of data and control settings that can be marked public.
 * ToUserSetting turns it into a per-user UserSetting. Its domain key comes from Code and its
 * security key from FolderId. Setters ignore unchanged values and otherwise raise change
 * notifications.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class UserSettingsProfile : DomainObjectWithCodeDescFolder
{
    private UserSettingValueCollectionData _dataUserSettings;
    private UserSettingValueCollectionControls _controlUserSettings;
    private bool _public;

    public UserSettingsProfile()
    {
        // Starting with empty collections means ToUserSetting passes non-null collections unless a
        // setter has replaced them.
        DataUserSettings = new UserSettingValueCollectionData();
        ControlUserSettings = new UserSettingValueCollectionControls();
    }

    #region Domain key methods

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => OverwritableObject.CreateSecurityKey(FolderId);

    #endregion

    #region Mapped properties

    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [AlwaysAvailableField]
    [DatabaseField]
    [System.ComponentModel.Browsable(false)]
    [RequiredField]
    [FieldToken("Field_Folder")]
    public override int FolderId
    {
        get => base.FolderId;
        set
        {
            // Storage stays in the base class, but the override also announces SecurityKey. That
            // key is built from FolderId, so listeners would otherwise keep a stale value.
            if (FolderId == value)
                return;
            base.FolderId = value;
            NotifyOfPropertyChange("SecurityKey");
        }
    }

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

    #region Other properties

    [DatabaseField]
    [AlwaysAvailableField]
    [LookupEditField(11)]
    [OverviewField(11)]
    [FieldToken("Field_Public")]
    public bool Public
    {
        get => _public;
        set
        {
            if (_public == value)
                return;
            _public = value;
            NotifyOfPropertyChange("Public");
        }
    }

    #endregion

    /// <summary>
    /// Builds a UserSetting that carries this profile's two collections. UserId is not set here, so
    /// it stays 0, and so does the DomainKey built from it, until the caller assigns one.
    /// </summary>
    public UserSetting ToUserSetting() => new()
    {
        ControlUserSettings = ControlUserSettings,
        DataUserSettings = DataUserSettings
    };
}

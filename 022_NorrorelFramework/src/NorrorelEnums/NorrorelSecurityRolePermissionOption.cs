/*
 * Four levels of data permission for a security role, from no rights through minimal and read to
 * full rights. Each carries two default translation strings and an image name, both given by
 * attribute.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable InconsistentNaming

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelSecurityRolePermissionOption : NorrorelEnum, IHasTranslateToken
{
    #region statics

    #region NoRights

    /// <summary>
    /// The ImageName values Unchecked, None, View and FullRights match field names declared on
    /// NorrorelImage, so each option can be paired with one of those images by name.
    /// </summary>
    [DefaultTranslation("No data permission", "No data permission")]
    [ImageName("Unchecked")] //blocked
    public static NorrorelSecurityRolePermissionOption NoRights;

    #endregion

    #region MinimalRights

    [DefaultTranslation("Minimal data permission", "Minimal data permission")]
    [ImageName("None")] //none
    public static NorrorelSecurityRolePermissionOption MinimalRights;

    #endregion

    #region ReadRights

    [DefaultTranslation("Read data permission", "Read data permission")]
    [ImageName("View")] //eye
    public static NorrorelSecurityRolePermissionOption ReadRights;

    #endregion

    //---//
    #region FullRights

    [DefaultTranslation("Full data permission", "Full data permission")]
    [ImageName("FullRights")] //full
    public static NorrorelSecurityRolePermissionOption FullRights;

    #endregion

    #endregion

    #region constructed properties
    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    #region getters

    public static NorrorelSecurityRolePermissionOption GetByName(string name)
    {
        return GetByName<NorrorelSecurityRolePermissionOption>(name);
    }

    public static List<NorrorelSecurityRolePermissionOption> GetAll()
    {
        return GetAll<NorrorelSecurityRolePermissionOption>();
    }

    #endregion
}

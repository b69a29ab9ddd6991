/*
 * Defines three named enum values, each with a default caption and an image name. They are exposed
 * through typed wrappers over the NorrorelEnum lookups GetByName and GetAll. TranslateToken is a
 * settable property that satisfies IHasTranslateToken, and nothing in this class assigns it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.PermissionVersions;

public class DummyPermissionVersion : NorrorelEnum, IHasTranslateToken
{
    #region System values

    /// <summary>
    /// Dummy1 to Dummy3 differ only in caption and image.
    /// </summary>
    [DefaultTranslation("Dummy 1")]
    [ImageName("Ok")]
    public static DummyPermissionVersion Dummy1;

    [DefaultTranslation("Dummy 2")]
    [ImageName("Cancel")]
    public static DummyPermissionVersion Dummy2;

    [DefaultTranslation("Dummy 3")]
    [ImageName("Delete")]
    public static DummyPermissionVersion Dummy3;

    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static DummyPermissionVersion GetByName(string name)
    {
        return GetByName<DummyPermissionVersion>(name);
    }

    public static List<DummyPermissionVersion> GetAll()
    {
        return GetAll<DummyPermissionVersion>();
    }
}

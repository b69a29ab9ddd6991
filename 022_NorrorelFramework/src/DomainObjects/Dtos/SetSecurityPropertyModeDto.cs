/*
 * Carries a request to set the security property mode of one field on a named domain type and
 * stored version. Its default permission is EntityPermission.None when none is given.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjects.Dtos
{
  public class SetSecurityPropertyModeDto
  {
    public SetSecurityPropertyModeDto() { }

    public SetSecurityPropertyModeDto(string domainTypeName, string storedVersionName, string fieldName, SecurityPropertyMode mode, EntityPermission defaultPermission = EntityPermission.None)
    {
      DomainTypeName = domainTypeName;
      StoredVersionName = storedVersionName;
      FieldName = fieldName;
      Mode = mode;
      DefaultPermission = defaultPermission;
    }

    public string DomainTypeName { get; set; }
    public string StoredVersionName { get; set; }
    public string FieldName { get; set; }
    public SecurityPropertyMode Mode { get; set; }
    public EntityPermission DefaultPermission { get; set; }
  }
}

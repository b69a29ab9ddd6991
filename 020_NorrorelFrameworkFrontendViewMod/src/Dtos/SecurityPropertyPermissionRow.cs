/*
 * Holds one role's security-property permissions for a domain type and derives the permission the
 * role holds across all of its fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos;

public class SecurityPropertyPermissionRow
{
    public string RoleName { get; set; }
    public string DomainTypeName => DomainType?.Name;
    public NorrorelDomainType DomainType { get; set; }
    public NorrorelImage Image { get; set; }

    public List<SecurityPropertyPermission> SecurityProperties { get; set; }

    public EntityPermission MaxPermission { get; set; }
    public NorrorelImage MaxPermissionImages { get; set; } = NorrorelImage.None;

    /// <summary>
    /// SecurityProperties must be set before the call. A permission bit survives only if it is in
    /// Full and is granted by at least one row of every field-name group. With no properties the
    /// loop never runs and the result stays Full. Returns this so the call can be chained.
    /// </summary>
    public SecurityPropertyPermissionRow CalculateMaxPermission()
    {
        var maxPermission = EntityPermission.Full;

        foreach (var grouping in SecurityProperties.GroupBy(x => x.SecurityPropertyFieldName))
        {
            var durrPermission = EntityPermission.None;
            
            foreach (var securityProperties in grouping)
                durrPermission |= securityProperties.Permission;

            maxPermission &= durrPermission;
        }

        MaxPermission = maxPermission;
        MaxPermissionImages = NorrorelImage.None;
        
        return this;
    }
}

/*
 * Filters a permission collection into new lists by permission category, and optionally by domain
 * type, comparing values taken from each entry's Enum. The results are new lists, so changing them
 * does not change this collection. WithoutEmpty narrows the set to allowed entries only.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Blobs.Common;

public class FunctionPermissionCollection : BlobValueCollection<FunctionPermission>
{
    public FunctionPermissionCollection()
    {
    }

    public FunctionPermissionCollection(IEnumerable<FunctionPermission> values) : base(values)
    {
    }

    public IList<FunctionPermission> GetSystemPermissions()
    {
        return this
            .Where(x => x.Enum.PermissionCategory == FunctionPermissionCategory.System)
            .ToList();
    }
    
    public IList<FunctionPermission> GetPermissionsForCategory(NorrorelDomainType entitytype, FunctionPermissionCategory category)
    {
        return this
            .Where(x => x.Enum.DomainType == entitytype && x.Enum.PermissionCategory == category)
            .ToList();
    }

    /// <summary>
    /// Keeps only entries whose Allowed flag is true and wraps them in a new
    /// FunctionPermissionCollection, so callers keep the derived type.
    /// </summary>
    public override BlobValueCollection<FunctionPermission> WithoutEmpty()
    {
        return new FunctionPermissionCollection(this.Where(x => x.Allowed));
    }
}

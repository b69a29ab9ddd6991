/*
 * Wraps an import/export log entry and supplies an equality comparer for such wrappers. Two
 * wrappers are equal when their logs match on nine values: the domain, sub-domain and prefix keys
 * and type names, the token name, the override message and the override token's name.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.Domain.Dtos;

public class ImportExportLogInfo
{
    public ImportExportLogInfo(ImportExportLog log)
    {
        this.Log = log;
    }

    public ImportExportLog Log { get; set; } 
}

public class ImportExportLogInfoComparer : EqualityComparer<ImportExportLogInfo>
{
    public override bool Equals(ImportExportLogInfo x, ImportExportLogInfo y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        // Wrappers with a null Log are unequal unless both arguments are the same instance, which
        // the first check handles.
        if (x.Log == null || y.Log == null)
        {
            return false;
        }

        if (
            x.Log.DomainKey != y.Log.DomainKey ||
            x.Log.DomainTypeName != y.Log.DomainTypeName ||
            x.Log.SubDomainKey != y.Log.SubDomainKey ||
            x.Log.SubDomainTypeName != y.Log.SubDomainTypeName ||
            x.Log.PrefixDomainKey != y.Log.PrefixDomainKey ||
            x.Log.PrefixDomainTypeName != y.Log.PrefixDomainTypeName ||
            x.Log.TokenName != y.Log.TokenName ||
            x.Log.OverrideMessage != y.Log.OverrideMessage ||
            x.Log.OverrideToken?.Name != y.Log.OverrideToken?.Name
           )
        {
            return false;
        }
        return true;
    }

    public override int GetHashCode(ImportExportLogInfo obj)
    {
        // The seed is the wrapper's ToString in lower case. This class does not override ToString,
        // so the seed is the type name and is the same for every instance. Each non-null value
        // that Equals compares is then XORed in, except the override token, so equal wrappers get
        // equal hashes. obj and its Log must not be null.
        var hashCode = obj.ToString().ToLower().GetHashCode();
        if (obj.Log.TokenName != null)
        {
            hashCode ^= obj.Log.TokenName.GetHashCode(); // XOR for combining hash codes
        }
        if (obj.Log.SubDomainTypeName != null)
        {
            hashCode ^= obj.Log.SubDomainTypeName.GetHashCode();
        }
        if (obj.Log.DomainTypeName != null)
        {
            hashCode ^= obj.Log.DomainTypeName.GetHashCode();
        }
        if (obj.Log.DomainKey != null)
        {
            hashCode ^= obj.Log.DomainKey.GetHashCode();
        }
        if (obj.Log.SubDomainKey != null)
        {
            hashCode ^= obj.Log.SubDomainKey.GetHashCode();
        }
        if (obj.Log.PrefixDomainKey != null)
        {
            hashCode ^= obj.Log.PrefixDomainKey.GetHashCode();
        }
        if (obj.Log.PrefixDomainTypeName != null)
        {
            hashCode ^= obj.Log.PrefixDomainTypeName.GetHashCode();
        }
        if (obj.Log.OverrideMessage != null)
        {
            hashCode ^= obj.Log.OverrideMessage.GetHashCode();
        }
        return hashCode;
    }
}

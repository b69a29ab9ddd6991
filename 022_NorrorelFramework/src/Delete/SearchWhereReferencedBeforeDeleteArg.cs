/*
 * Function argument for searching where an entity is referenced before it is deleted, with a
 * per-entity limit on referential mappings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Delete;

public class SearchWhereReferencedBeforeDeleteArg : CustomFunctionArgument
{
    public SearchWhereReferencedBeforeDeleteArg()
    {
    }

    public SearchWhereReferencedBeforeDeleteArg(int? targetEntityId, int? referentialMappingsPerEntityLimit = null)
    {
        TargetEntityId = targetEntityId;

        // The limit defaults to 30. A requested value is kept only if it is at most 30 or the
        // application runs in internal scope, e.g. 50 becomes 30 outside internal scope, while 10
        // stays 10.
        var referentialMappingsPerEntityLimitValue = 30;
        if (referentialMappingsPerEntityLimit.HasValue)
            if (referentialMappingsPerEntityLimit.Value <= 30 ||
                NorrorelApplication.CurrentApplication.IsInternalScope)
                referentialMappingsPerEntityLimitValue = referentialMappingsPerEntityLimit.Value;
        ReferentialMappingsPerEntityLimit = referentialMappingsPerEntityLimitValue;
    }

    public int ReferentialMappingsPerEntityLimit { get; set; }
    public int? TargetEntityId { get; set; }
}

/*
 * Argument mapping entity ids to status strings for one entity type name. A single argument can
 * therefore carry statuses for many entities of the same type.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.HasOptimizationStatus;

public class SetOptimizationStatusArg : CustomFunctionArgument
{
    public SetOptimizationStatusArg(Dictionary<int, string> entitiesIdWithStatus, string entityTypeName)
    {
        EntitiesIdWithStatus = entitiesIdWithStatus;
        EntityTypeName = entityTypeName;
    }

    public Dictionary<int, string> EntitiesIdWithStatus { get; set; }

    public string EntityTypeName { get; set; }
}

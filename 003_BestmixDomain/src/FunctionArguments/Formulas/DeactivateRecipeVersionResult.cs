/*
 * Result of a recipe version deactivation, holding a list of entity lock groups.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class DeactivateRecipeVersionResult : CustomFunctionArgument
{
    public List<EntityLockGroup> LockGroups { get; set; }

    /// <summary>
    /// True when LockGroups is null or has no items, so a single lock group makes it false.
    /// </summary>
    public bool DisabledActiveVersion => LockGroups.IsNullOrEmpty();
}

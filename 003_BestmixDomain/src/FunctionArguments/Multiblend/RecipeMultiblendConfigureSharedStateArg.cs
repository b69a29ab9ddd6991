/*
 * Carries a lock mode and a flag for caching material data for included formulas, used when
 * configuring shared state. The constructor sets both once and exposes them read-only.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendConfigureSharedStateArg : CustomFunctionArgument
{
    public RecipeMultiblendConfigureSharedStateArg(
        MultiblendLockMode multiblendLockMode,
        bool cacheMaterialDataForIncludedFormulas)
    {
        MultiblendLockMode = multiblendLockMode;
        CacheMaterialDataForIncludedFormulas = cacheMaterialDataForIncludedFormulas;
    }

    public MultiblendLockMode MultiblendLockMode { get; }
    public bool CacheMaterialDataForIncludedFormulas { get; }
}

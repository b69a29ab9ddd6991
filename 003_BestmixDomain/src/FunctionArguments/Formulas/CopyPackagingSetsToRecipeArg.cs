/*
 * Names a source recipe and a target recipe by id for copying packaging sets. The ids are fixed at
 * construction, while the packaging set list stays null until it is assigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class CopyPackagingSetsToRecipeArg : CustomFunctionArgument
{
    public CopyPackagingSetsToRecipeArg(int sourceRecipeId, int targetRecipeId)
    {
        SourceRecipeId = sourceRecipeId;
        TargetRecipeId = targetRecipeId;
    }

    public int SourceRecipeId { get; private set; }

    public int TargetRecipeId { get; private set; }

    public List<PackagingSet> PackagingSets { get; set; }
}

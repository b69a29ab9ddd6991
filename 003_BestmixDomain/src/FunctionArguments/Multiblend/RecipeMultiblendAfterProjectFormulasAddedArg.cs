/*
 * Passes the ids that were added once project formulas were added to a multiblend. The list
 * reference is fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
  public class RecipeMultiblendAfterProjectFormulasAddedArg:CustomFunctionArgument
  {
    public RecipeMultiblendAfterProjectFormulasAddedArg(List<int> addedIds)
    {
      AddedIds = addedIds;
    }

    public List<int> AddedIds { get; }
  }
}

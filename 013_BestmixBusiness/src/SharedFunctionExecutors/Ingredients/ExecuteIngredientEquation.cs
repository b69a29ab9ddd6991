/*
 * Runs one or more equations on the current ingredient through ExecuteIngredientEquationHelper and
 * returns the last result as JSON. Ids come from the argument's single int and int list, and the
 * ingredient's own EquationId is used only when neither gives any. The loop stops at the first
 * failed equation and returns its failure reason.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Equations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Ingredients;

[ExecutesSharedFunction(nameof(ExecuteIngredientEquation))]
public class ExecuteIngredientEquation : BestmixSharedFunctionExecutor<Ingredient>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    // A null Bool counts as not a simulation.
    bool simulation = args.Bool == true;
    var equationIds = GetEquationIds(args);

    ExecuteIngredientEquationHelper equationHelper = new(BusinessServices);
    EquationResultWrapper? result = null;
    foreach (int equationId in equationIds)
    {
      result = await equationHelper.Execute(Entity, equationId, false, simulation);
      if (result.IsFailed)
      {
        return FunctionResponse.Fail(result.FailureReason);
      }
    }

    // Only the final result is returned; if no id was found, the loop never runs and the wrapped
    // result is null.
    return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(result));
  }

  /// <summary>
  /// Gets all equation ids from args or the <see cref="Ingredient.EquationId"/>
  /// </summary>
  private HashSet<int> GetEquationIds(FunctionArgument args)
  {
    // A set drops duplicates: Int 5 with IntList [5, 7] gives {5, 7}, so equation 5 runs once.
    HashSet<int> equationIds = new HashSet<int>();
    if (args.Int.HasValue)
    {
      equationIds.Add(args.Int.Value);
    }
    if (args.IntList is not null)
    {
      equationIds.AddRange(args.IntListNonNullable);
    }
    if (!equationIds.Any())
    {
      if (Entity is { } && Entity.EquationId is int equationId)
      {
        equationIds.Add(equationId);
      }
    }
    return equationIds;
  }
}

/*
 * Passes push/pull framework data, keyed by recipe id, to a save-and-execute-pull operation; the
 * constructor stores the given dictionary reference as is.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSaveAndExecutePullCommandsArg : CustomFunctionArgument
  {
    public FormulaSaveAndExecutePullCommandsArg(
      Dictionary<int, PushPullFramework> pushPullFrameworksByRecipeId)
    {
      PushPullFrameworksByRecipeId = pushPullFrameworksByRecipeId;
    }

    /// <summary>
    /// Keyed by recipe id; each recipe id maps to at most one framework.
    /// </summary>
    public Dictionary<int, PushPullFramework> PushPullFrameworksByRecipeId { get; set; }
  }
}

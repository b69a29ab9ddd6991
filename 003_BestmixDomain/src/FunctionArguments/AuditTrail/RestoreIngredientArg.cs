/*
 * Carries the ingredient id, the point in time to restore it to, and the reason recorded for the
 * change.
 */
using Norrorel.Framework.Core;
using System;

namespace Bestmix.Domain.FunctionArguments.AuditTrail
{
  public class RestoreIngredientArg : CustomFunctionArgument
  {
    public int IngredientId { get; set; }

    public DateTime RestoreDateTime { get; set; }

    public string ReasonForChange { get; set; }
  }
}

/*
 * Argument for pushing from one source ingredient to several target ingredients under push/pull
 * settings, with a reason for the change. It has no constructor, so every value comes from
 * setters.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.PushPull;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class IngredientPushFrameworkArg : CustomFunctionArgument
{
    public int SourceIngredientId { get; set; }

    public List<int> TargetIngredientIds { get; set; }

    public IngredientPushPullSettings Settings { get; set; }


    public string ReasonForChange { get; set; }

}

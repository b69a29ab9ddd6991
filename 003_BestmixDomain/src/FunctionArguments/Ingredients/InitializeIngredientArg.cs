/*
 * Immutable argument for initializing an ingredient, holding its id and an analysis value
 * collection. Both are set once in the constructor, and private setters keep them fixed from
 * outside.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class InitializeIngredientArg : CustomFunctionArgument
{
    public InitializeIngredientArg(int ingredientId, AnalysisValueCollection analysis)
    {
        IngredientId = ingredientId;
        Analysis = analysis;
    }

    public int IngredientId { get; private set; }

    public AnalysisValueCollection Analysis { get; private set; }
}

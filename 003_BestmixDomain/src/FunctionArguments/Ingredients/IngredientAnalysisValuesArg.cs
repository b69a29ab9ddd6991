/*
 * Carries one analysis value collection as a function argument. The collection is stored by
 * reference and can be replaced through the setter.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Ingredients;

public class IngredientAnalysisValuesArg : CustomFunctionArgument
{
    public IngredientAnalysisValuesArg(AnalysisValueCollection analysis)
    {
        Analysis = analysis;
    }

    public AnalysisValueCollection Analysis { get; set; }
}

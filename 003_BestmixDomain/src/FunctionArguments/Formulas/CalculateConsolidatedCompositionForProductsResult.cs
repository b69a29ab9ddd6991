/*
 * Holds a list of products together with an entity creation log as a function result. Both start
 * null until something assigns them.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class CalculateConsolidatedCompositionForProductsResult : CustomFunctionArgument
{
    public List<Product> Products { get; set; }

    public EntityCreationLog EntityCreationLog { get; set; }
}

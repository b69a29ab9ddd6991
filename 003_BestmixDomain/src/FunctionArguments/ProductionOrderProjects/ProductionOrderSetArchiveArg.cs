/*
 * Carries a set of production order numbers and whether to set or clear their archive flag.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderSetArchiveArg(bool setArchive, HashSet<int> productionOrderNumbers) : CustomFunctionArgument
{
    public bool SetArchive { get; } = setArchive;
    
    /// <summary>
    /// A null set throws ArgumentNullException at construction.
    /// </summary>
    public HashSet<int> ProductionOrderNumbers { get; } = productionOrderNumbers ?? throw new ArgumentNullException(nameof(productionOrderNumbers));
}

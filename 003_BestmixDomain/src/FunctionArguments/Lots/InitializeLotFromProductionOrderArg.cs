/*
 * Carries the product id, product master id, analysis values and multilingual descriptions used to
 * initialize a lot from a production order.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.FunctionArguments.Lots;

/// <summary>
/// Unlike the other argument types here, it does not derive from CustomFunctionArgument.
/// </summary>
public class InitializeLotFromProductionOrderArg
{
    public InitializeLotFromProductionOrderArg(int productId, int productMasterId, AnalysisValueCollection analysis,
            MultiLanguageText description, MultiLanguageText extendedDescription)
    {
        ProductId = productId;
        ProductMasterId = productMasterId;
        Analysis = analysis;
        Description = description;
        ExtendedDescription = extendedDescription;
    }
    
    /// <summary>
    /// Leaves both ids at 0 and all references null until they are set.
    /// </summary>
    public InitializeLotFromProductionOrderArg()
    {
    }

    public int ProductId { get; set; }
    public int ProductMasterId { get; set; }
    public AnalysisValueCollection Analysis { get; set; }
    public MultiLanguageText Description { get; set; }
    public MultiLanguageText ExtendedDescription { get; set; }
}

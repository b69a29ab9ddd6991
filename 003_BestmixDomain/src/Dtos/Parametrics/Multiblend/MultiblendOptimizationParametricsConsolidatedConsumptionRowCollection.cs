namespace Bestmix.Domain.Dtos.Parametrics.Multiblend
{
    using Norrorel.Framework.Core;

    /// <summary>
    /// Dto class for optimization_multi_blend_index_consolidated_consumptions_collection
    /// </summary>
    public class MultiblendOptimizationParametricsConsolidatedConsumptionRowCollection : NorrorelObservableCollection<MultiblendOptimizationParametricsConsolidatedConsumptionRow>
    {
    }
}

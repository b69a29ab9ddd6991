/*
 * Extends the formula change composition state with a flag for whether the entities function has
 * run and a map from each sub-entity id to its list of main entity ids.
 */
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

public interface ISharedSubEntitySharedState : IFormulaChangeCompositionSharedState
{
    bool HasExecutedEntitiesFunction { get; set; }
    Dictionary<int, List<int>> MainEntityIdsBySubEntityId { get; set; }
}

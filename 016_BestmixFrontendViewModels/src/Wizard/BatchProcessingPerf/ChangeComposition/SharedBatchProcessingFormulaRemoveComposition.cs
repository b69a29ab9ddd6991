using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;

/// <summary>
/// Gemeinsame State für alle Schritte des Formel-Komponentenentfernung.
/// </summary>
public class SharedBatchProcessingFormulaRemoveComposition : ISharedConfiguration, ISharedPendingChanges
{
    /// <summary>
    /// Unlike the change wizard, Configuration is not set here and stays null until it is assigned.
    /// </summary>
    public SharedBatchProcessingFormulaRemoveComposition()
    {
        HasPendingChanges = true;
        CompositionRows = [];
    }

    public Configuration Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public string? ConcentrateRationCompositionType { get; set; }

    public NorrorelObservableCollection<BatchProcessingRemoveCompositionMaterialRow> CompositionRows { get; set; }

    /// <summary>
    /// Not created by the constructor, so it is null until a step assigns it; the set holds each
    /// typed id and concentrate flag pair once per ration id.
    /// </summary>
    public Dictionary<int, HashSet<(NorrorelTypedId TypedMaterialId, bool IsConcentrate)>> MaterialTypeIdsByRationId { get; set; }
}

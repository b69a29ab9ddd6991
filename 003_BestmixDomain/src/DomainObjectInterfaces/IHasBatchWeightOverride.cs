namespace Bestmix.Domain.DomainObjectInterfaces;

/// <summary>
/// Special purpose, don't use in standard logic
/// Is implemented on FormulaTemplate and MixReport, because FormulaTemplate's batchweight isn't settable for Rations
/// </summary>
public interface IHasBatchWeightOverride
{
    /// <summary>
    /// Batch weight that overrides the template value when a ration cannot set it.
    /// </summary>
    double? BatchWeightOverride { get; set; }
}

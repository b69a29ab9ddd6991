/*
 * Contract for a batch-processing row with a string Id, a change flag and a snapshot setter.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

public interface IBatchProcessingRow
{
    string Id { get; }
    bool HasChanges { get; }
    void SetSnapshot(bool changed = false);
}

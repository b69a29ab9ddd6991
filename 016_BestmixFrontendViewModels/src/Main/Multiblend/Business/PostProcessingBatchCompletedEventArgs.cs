namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

/// <summary>
/// Represents the event arguments when a multiblend batch is completed.
/// </summary>
public class PostProcessingBatchCompletedEventArgs : EventArgs
{
  /// <summary>
  /// The batch index is paired with the job id so a completed batch can be matched to its job.
  /// </summary>
  public PostProcessingBatchCompletedEventArgs(int indexCompletedBatch, Guid jobId)
  {
    IndexCompletedBatch = indexCompletedBatch;
    JobId = jobId;
  }

  public int IndexCompletedBatch { get; }
  public Guid JobId { get; }
}

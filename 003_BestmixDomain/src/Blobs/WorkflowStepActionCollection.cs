/*
 * Typed blob collection of WorkflowStepAction values; the content constructor fills the collection
 * through AddRange.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
  public class WorkflowStepActionCollection : Norrorel.Framework.Blobs.BlobValueCollection<WorkflowStepAction>
  {
    public WorkflowStepActionCollection() { }

    public WorkflowStepActionCollection(IEnumerable<WorkflowStepAction> content)
    {
      AddRange(content);
    }
  }
}

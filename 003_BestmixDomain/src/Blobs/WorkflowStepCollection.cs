/*
 * Collection of workflow steps with lookups by status id. The next, previous and range lookups
 * first sort a copy of the steps by Sequence, so the order of insertion does not affect them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
  public class WorkflowStepCollection : Norrorel.Framework.Blobs.BlobValueCollection<WorkflowStepValue>
  {
    public WorkflowStepCollection() { }

    public WorkflowStepCollection(IEnumerable<WorkflowStepValue> content)
    {
      AddRange(content);
    }

    public WorkflowStepValue GetCurrentStatusStepValue(int currentStatusId)
    {
      // Follows insertion order, not Sequence. If several steps share a status the first one added
      // is returned, and null is returned when none match.
      return this.FirstOrDefault(x => x.StatusId == currentStatusId);
    }

    public WorkflowStepValue GetNextStatusStepValue(int currentStatusId)
    {
      var orderedSteps = this.OrderBy(s => s.Sequence).ToList();
      var currentIndex = orderedSteps.FindIndex(s => s.StatusId == currentStatusId);
      
      // Returns null when the status is not found or belongs to the last step. For example, with
      // three steps and the current step at index 2, 3 >= 3 gives null.
      if (currentIndex < 0 || currentIndex + 1 >= orderedSteps.Count)
        return null;
        
      return orderedSteps[currentIndex + 1];
    }

    public WorkflowStepValue GetPreviousStatusStepValue(int currentStatusId)
    {
      var orderedSteps = this.OrderBy(s => s.Sequence).ToList();
      var currentIndex = orderedSteps.FindIndex(s => s.StatusId == currentStatusId);

      // Covers both cases: the status is not found (-1) or it is the first step (0).
      if (currentIndex <= 0)
        return null;

      return orderedSteps[currentIndex - 1];
    }

    public List<WorkflowStepValue> GetStepValuesBetween(int statusFrom, int statusTo)
    {
      var orderedSteps = this.OrderBy(s => s.Sequence).ToList();
      var fromIndex = orderedSteps.FindIndex(s => s.StatusId == statusFrom);
      var toIndex = orderedSteps.FindIndex(s => s.StatusId == statusTo);

      // The range includes both ends: from at index 1 and to at index 3 give GetRange(1, 3).
      // Missing ids, or from coming after to, give an empty list.
      if (fromIndex < 0 || toIndex < 0 || fromIndex > toIndex)
        return new List<WorkflowStepValue>();

      return orderedSteps.GetRange(fromIndex, toIndex - fromIndex + 1);
    }
  }
}

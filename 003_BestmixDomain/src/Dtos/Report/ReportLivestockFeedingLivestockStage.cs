/*
 * A selected livestock stage in a feeding report that stores only the stage id. The LivestockStage
 * object is looked up from that id on each read, excluded from JSON, and notified whenever the id
 * changes.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportLivestockFeedingLivestockStage : OverwritableObjectWithListObjects
   {
      private int _livestockStageId;

      [JsonIgnore]
      public ListLivestockStage LivestockStage
      {
         get => GetListObject<ListLivestockStage>(LivestockStageId);
      }
      public int LivestockStageId
      {
         get => _livestockStageId;
         set
         {
            if (_livestockStageId != value)
            {
               _livestockStageId = value;
               NotifyOfPropertyChange(nameof(LivestockStage));
               NotifyOfPropertyChange(nameof(LivestockStageId));
            }
         }
      }
   }
}

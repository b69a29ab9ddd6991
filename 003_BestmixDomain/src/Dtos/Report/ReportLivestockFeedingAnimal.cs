/*
 * One animal in a livestock feeding report, identified by a code and tied to a livestock stage.
 * The stage object is resolved from LivestockStageId on every read and kept out of JSON, so
 * changing the id also raises a notification for LivestockStage.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportLivestockFeedingAnimal : OverwritableObjectWithListObjects
   {
      private int _livestockStageId;
      private string _code;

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
      public string Code
      {
         get => _code;
         set
         {
            // Compared by text, so an equal code stays silent.
            if (_code != value)
            {
               _code = value;
               NotifyOfPropertyChange(nameof(Code));
            }
         }
      }
   }
}

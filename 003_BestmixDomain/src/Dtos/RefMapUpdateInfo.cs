/*
 * Tracks one domain type's refmap update run: its settings, the ID range to cover, progress
 * counters, timing and the row colors that show its state. InitProcessing starts a run by
 * resetting progress and stamping StartTime. CopyProgress then takes progress from another
 * instance and measures elapsed time against this instance's StartTime, so it belongs after
 * InitProcessing. FinishProcessing stamps EndTime and the final duration. The PropertyChanged
 * attribute weaves change notification into every property.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos
{
   using System;
   using Norrorel.Framework.NorrorelEnums;
   using Norrorel.Framework.DomainObjectInterfaces;
   using Newtonsoft.Json;
   using PropertyChanged;

   [AddINotifyPropertyChangedInterface]
   public class RefMapUpdateInfo : IHasCustomRowColor
   {
      #region publics
      public bool IsChecked { get; set; }

      public string DomainTypeName { get; set; }

      [JsonIgnore]
      public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

      public bool IsProcessing { get; set; }

      public bool IsProcessed { get; set; }

      public DateTime StartTime { get; set; }

      public DateTime EndTime { get; set; }

      public double Duration { get; set; }

      public int TotalNumberOfEntities { get; set; }

      public int ProcessedNumberOfEntities { get; set; }

      public int? TotalNumberOfRefmaps { get; set; }

      public int BeginId { get; set; }

      public int CurrentId { get; set; }

      public int EndId { get; set; }


      [JsonIgnore]
      public int AmountIdsToProcess { get => EndId - BeginId + 1; }

      public int MinId { get; set; }

      public int MaxId { get; set; }



      public int BatchSize { get; set; } = 25;

      public int NumberOfThreads { get; set; } = 8;

      public int BulkInsertMaxBatchSize { get; set; } = 25000;



      [JsonIgnore]
      public NorrorelColor RowColor { get; set; }

      [JsonIgnore]
      public NorrorelColor AlternateRowColor { get; set; }
      #endregion

      #region constructors
      public RefMapUpdateInfo()
      {
      }
      #endregion

      #region public methods

      public override string ToString()
      {
         return DomainTypeName;
      }

      public void CopyProgress(RefMapUpdateInfo info)
      {
         IsProcessed = info.IsProcessed;
         IsProcessing = info.IsProcessing;
         ProcessedNumberOfEntities = info.ProcessedNumberOfEntities;
         TotalNumberOfRefmaps = info.TotalNumberOfRefmaps;
         CurrentId = info.CurrentId;
         // Elapsed seconds come from this instance's own StartTime, not the copied instance's, so
         // the value grows with each call.
         Duration = (DateTime.Now - StartTime).TotalSeconds;
      }

      public void InitProcessing()
      {
         IsProcessed = false;
         IsProcessing = true;
         StartTime = DateTime.Now;
         Duration = 0d;
         ProcessedNumberOfEntities = 0;
         // Progress restarts at the start of the range, not where an earlier run stopped.
         CurrentId = BeginId;
         // Orange marks a running row; FinishProcessing switches to green.
         RowColor = NorrorelEnums.BestmixColor.Orange.WithOpacity(0.3);
         AlternateRowColor = NorrorelEnums.BestmixColor.Orange.WithOpacity(0.4);
      }

      public void FinishProcessing()
      {
         IsProcessed = true;
         IsProcessing = false;
         EndTime = DateTime.Now;
         Duration = (EndTime - StartTime).TotalSeconds;
         RowColor = NorrorelEnums.BestmixColor.Green.WithOpacity(0.3);
         AlternateRowColor = NorrorelEnums.BestmixColor.Green.WithOpacity(0.4);
      }
      #endregion public methods
   }
}

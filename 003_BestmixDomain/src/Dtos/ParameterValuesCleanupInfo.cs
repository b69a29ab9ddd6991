/*
 * Tracks one cleanup run over the parameter values of a domain type and property across an id
 * range, for display in a grid. InitProcessing resets the counters, starts the clock at BeginId
 * and colours the row orange. While a run goes on, CopyProgress pulls the counters and current id
 * from another instance, and FinishProcessing stamps the end time and colours the row green. The
 * JSON-ignored members are derived or display-only, so only names, counters, ids and times are
 * serialized.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System;
using System.ComponentModel;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos
{
    public class ParameterValuesCleanupInfo : IHasCustomRowColor, INotifyPropertyChanged
    {
        public ParameterValuesCleanupInfo() { }

        public ParameterValuesCleanupInfo(string domainTypeName, string propName)
        {
            DomainTypeName = domainTypeName;
            PropName = propName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string DomainTypeName { get; set; }
        public string PropName { get; set; }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

        public int TotalNumberOfEntities { get; set; }
        public int ProcessedNumberOfEntities { get; set; }
        public int CleanedNumberOfEntities { get; set; }

        [JsonIgnore]
        public NorrorelColor RowColor { get; set; }
        [JsonIgnore]
        public NorrorelColor AlternateRowColor { get; set; }

        public bool IsProcessing { get; set; }
        public bool IsProcessed { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double Duration { get; set; }

        public int BeginId { get; set; }
        public int CurrentId { get; set; }

        public int EndId { get; set; }

        /// <summary>
        /// The range is inclusive: BeginId 10 and EndId 19 give 10 ids.
        /// </summary>
        [JsonIgnore]
        public int AmountIdsToProcess => EndId - BeginId + 1;

        public int MinId { get; set; }
        public int MaxId { get; set; }

        public void CopyProgress(ParameterValuesCleanupInfo info)
        {
            IsProcessed = info.IsProcessed;
            IsProcessing = info.IsProcessing;
            ProcessedNumberOfEntities = info.ProcessedNumberOfEntities;
            CleanedNumberOfEntities = info.CleanedNumberOfEntities;
            CurrentId = info.CurrentId;
            // Duration uses this instance's StartTime, not the source's, so InitProcessing must
            // run first for the value to mean anything.
            Duration = (DateTime.Now - StartTime).TotalSeconds;
        }

        public void InitProcessing()
        {
            IsProcessed = false;
            IsProcessing = true;
            StartTime = DateTime.Now;
            Duration = 0;
            ProcessedNumberOfEntities = 0;
            CleanedNumberOfEntities = 0;
            // Processing restarts from the start of the range.
            CurrentId = BeginId;

            RowColor = BestmixColor.Orange.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Orange.WithOpacity(0.4);
        }

        public void FinishProcessing()
        {
            IsProcessed = true;
            IsProcessing = false;
            EndTime = DateTime.Now;
            // Duration is in seconds, measured with local DateTime.Now at start and end.
            Duration = (EndTime - StartTime).TotalSeconds;
            RowColor = BestmixColor.Green.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Green.WithOpacity(0.4);
        }
    }
}

/*
 * Tracks a recalculation run for one domain type over a range of entity Ids and exposes its
 * progress for display. The constructor that takes a list sets the default range from the smallest
 * and largest Id in the list. The FE-suffixed setters narrow that range and recount the entities
 * inside it. A run calls InitProcessing, then CopyProgress with each progress snapshot, then
 * FinishProcessing, which set the flags, the timing and the row colours. Derived and display-only
 * members are marked JsonIgnore, so only the stored values are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos
{
[AddINotifyPropertyChangedInterface]
    public class RecalculateConsolidatedCompositionUpdateInfo : IHasCustomRowColor
    {
        /// <summary>
        /// The entities whose Ids define the range; only the list constructor sets it, and the FE
        /// setters count within it.
        /// </summary>
        private List<IListObject> _listEntity;
        /// <summary>
        /// Defaults are 50 for BatchSize and 1 for NumberOfThreads.
        /// </summary>
        private int _batchSize = 50;
        private int _numberOfThreads = 1;
        /// <summary>
        /// Leaves the entity list unset, so the range and totals come only from assigned
        /// properties.
        /// </summary>
        public RecalculateConsolidatedCompositionUpdateInfo(){
        }

        public RecalculateConsolidatedCompositionUpdateInfo(NorrorelDomainType norrorelDomainType, List<IListObject> listEntity)
        {
            _listEntity = listEntity;
            DomainTypeName = norrorelDomainType.Name;
            TotalNumberOfItems = listEntity.Count;
            // An empty list gives 0 for both ends instead of letting Min throw. For Ids 5, 9 and
            // 12 the range becomes 5..12 with TotalNumberOfItems 3.
            var minId = listEntity.Any() ? listEntity.Min(x => x.Id) : 0;
            BeginId = minId;
            MinId = minId;
            var maxId = listEntity.Any() ? listEntity.Max(x => x.Id) : 0;
            // Set through EndIdFE, which recounts only when maxId differs from the initial 0; the
            // recount over the full range still equals the list count.
            EndIdFE = maxId;
            MaxId = maxId;
        }

        public bool IsChecked { get; set; }

        public string DomainTypeName { get; set; }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

        public bool IsProcessing { get; set; }

        public bool IsProcessed { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public double Duration { get; set; }

        [JsonIgnore]
        public double DurationMin => Duration / 60;

        [JsonIgnore]
        public double? EstimatedDurationMin => ProcessedNumberOfItems > 0 ? DurationMin / ProcessedNumberOfItems * TotalNumberOfItems : (double?) null;

        [JsonIgnore]
        public double? EstimagedDurationLeft => EstimatedDurationMin - DurationMin;

        public int TotalNumberOfItems { get; set; }

        public int ProcessedNumberOfEntities { get; set; }

        public int? ProcessedNumberOfItems { get; set; }

        private void CalculateTotalNumberOfItems()
        {
            // Counts the entities whose Id lies in the inclusive range BeginId..EndId.
            TotalNumberOfItems = _listEntity.Count(x => x.Id >= BeginId && x.Id <= EndId);
        }

        public int BeginId { get; set; }

        [JsonIgnore]
        public int BeginIdFE
        {
            get { return BeginId; }
            set
            {
                // Recounts only on a real change; writing BeginId directly skips the recount.
                if (BeginIdFE == value) return;
                BeginId = value;
                CalculateTotalNumberOfItems();
            }
        }

        public int CurrentId { get; set; }

        public int EndId { get; set; }

        [JsonIgnore]
        public int EndIdFE
        {
            get { return EndId; }
            set
            {
                // As with BeginIdFE, only EndId is serialized, and the recount runs only when the
                // value changes.
                if (EndIdFE == value) return;
                EndId = value;
                CalculateTotalNumberOfItems();
            }
        }

        [JsonIgnore]
        public int AmountIdsToProcess => EndId - BeginId + 1;

        public int MinId { get; set; }

        public int MaxId { get; set; }

        public int BatchSize
        {
            get { return _batchSize; }
            set { _batchSize = value; }
        }

        public int NumberOfThreads
        {
            get { return _numberOfThreads; }
            set { _numberOfThreads = value; }
        }

        [JsonIgnore]
        public NorrorelColor RowColor { get; set; }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor { get; set; }

        public void CopyProgress(RecalculateConsolidatedCompositionUpdateInfo info)
        {
            IsProcessed = info.IsProcessed;
            IsProcessing = info.IsProcessing;
            ProcessedNumberOfEntities = info.ProcessedNumberOfEntities;
            ProcessedNumberOfItems = info.ProcessedNumberOfItems;
            CurrentId = info.CurrentId;
            // Duration is measured from this instance's own StartTime rather than copied, so
            // InitProcessing must run first for it to mean anything.
            Duration = (DateTime.Now - StartTime).TotalSeconds;
        }

        public void InitProcessing()
        {
            IsProcessed = false;
            IsProcessing = true;
            StartTime = DateTime.Now;
            Duration = 0;
            ProcessedNumberOfEntities = 0;
            // Progress restarts at the start of the range.
            CurrentId = BeginId;

            // Orange rows mark a run in progress; FinishProcessing switches them to green.
            RowColor = BestmixColor.Orange.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Orange.WithOpacity(0.4);
        }

        public void FinishProcessing()
        {
            IsProcessed = true;
            IsProcessing = false;
            EndTime = DateTime.Now;
            // Final duration in seconds, the unit that DurationMin divides by 60.
            Duration = (EndTime - StartTime).TotalSeconds;

            RowColor = BestmixColor.Green.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Green.WithOpacity(0.4);
        }


    }
}

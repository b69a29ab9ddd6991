/*
 * Holds the state and outcome of verifying one read table against its regular table: an Id range
 * worked through in batches, progress counters, per-Id row count mismatches and a row color for
 * display. InitProcessing resets the counters, records the start time and colors the row orange.
 * CopyProgress merges a progress snapshot from another instance into this one and measures the
 * elapsed time from this instance's StartTime, so InitProcessing must run first. FinishProcessing
 * records the end time and colors the row red if any Id failed, or green otherwise. Members marked
 * JsonIgnore are derived or display-only and are left out of JSON.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain
{
    public class ReadTableVerificationInfo : INotifyPropertyChanged, IHasCustomRowColor
    {
        #region Ctors
        /// <summary>
        /// Parameterless ctor for JSON deserialization and manual object construction
        /// </summary>
        public ReadTableVerificationInfo() { }

        /// <summary>
        /// Actual ctor that is typically called by the application
        /// </summary>
        /// <param name="info"></param>
        public ReadTableVerificationInfo(MetaModelReadTableVerificationInfo info)
        {
            // DomainTypeName and ReasonNotSupported read through ReadTableInfo, so it must be set,
            // here or through the property, before those are used.
            ReadTableInfo = info;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
            }
        }

        private MetaModelReadTableVerificationInfo _readTableInfo;
        public MetaModelReadTableVerificationInfo ReadTableInfo
        {
            get => _readTableInfo;
            set
            {
                if (Equals(_readTableInfo, value))
                    return;
                _readTableInfo = value;
            }
        }

        [JsonIgnore]
        public string DomainTypeName => ReadTableInfo.DomainTypeName;

        /// <summary>
        /// Starts empty rather than null so that CopyProgress can append to it directly.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> _unmatchedRowCountsJsonFields = new System.Collections.Generic.Dictionary<int, int>();
        public System.Collections.Generic.Dictionary<int, int> UnmatchedRowCountsJsonFields   // The map is Id/rowcount
        {
            get => _unmatchedRowCountsJsonFields;
            set
            {
                if (Equals(_unmatchedRowCountsJsonFields, value))
                    return;
                _unmatchedRowCountsJsonFields = value;
            }
        }

        private System.Collections.Generic.Dictionary<int, int> _unmatchedRowCountsReadTable = new System.Collections.Generic.Dictionary<int, int>();
        public System.Collections.Generic.Dictionary<int, int> UnmatchedRowCountsReadTable     // The map is Id/rowcount
        {
            get => _unmatchedRowCountsReadTable;
            set
            {
                if (Equals(_unmatchedRowCountsReadTable, value))
                    return;
                _unmatchedRowCountsReadTable = value;
            }
        }

        private bool _isProcessing;
        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                if (_isProcessing == value)
                    return;
                _isProcessing = value;
            }
        }

        private bool _isProcessed;
        public bool IsProcessed
        {
            get => _isProcessed;
            set
            {
                if (_isProcessed == value)
                    return;
                _isProcessed = value;
            }
        }

        private DateTime _startTime;
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                if (DateTime.Equals(_startTime, value))
                    return;
                _startTime = value;
            }
        }

        private DateTime _endTime;
        public DateTime EndTime
        {
            get => _endTime;
            set
            {
                if (DateTime.Equals(_endTime, value))
                    return;
                _endTime = value;
            }
        }

        private double _duration;
        public double Duration
        {
            get => _duration;
            set
            {
                if (_duration == value)
                    return;
                _duration = value;
            }
        }

        private int _totalNumberOfEntities;
        public int TotalNumberOfEntities
        {
            get => _totalNumberOfEntities;
            set
            {
                if (_totalNumberOfEntities == value)
                    return;
                _totalNumberOfEntities = value;
            }
        }

        private int _processedNumberOfEntities;
        public int ProcessedNumberOfEntities
        {
            get => _processedNumberOfEntities;
            set
            {
                if (_processedNumberOfEntities == value)
                    return;
                _processedNumberOfEntities = value;
            }
        }

        private int _beginId;
        public int BeginId
        {
            get => _beginId;
            set
            {
                if (_beginId == value)
                    return;
                _beginId = value;
            }
        }

        private int _currentId;
        public int CurrentId
        {
            get => _currentId;
            set
            {
                if (_currentId == value)
                    return;
                _currentId = value;
            }
        }

        private int _endId;
        public int EndId
        {
            get => _endId;
            set
            {
                if (_endId == value)
                    return;
                _endId = value;
            }
        }

        /// <summary>
        /// Defaults to 250 unless it is set or deserialized with another value.
        /// </summary>
        private int _batchSize = 250;
        public int BatchSize
        {
            get => _batchSize;
            set
            {
                if (_batchSize == value)
                    return;
                _batchSize = value;
            }
        }

        /// <summary>
        /// Counts Ids inclusively at both ends, e.g. BeginId 1 and EndId 500 give 500, and BeginId
        /// 10 with EndId 9 gives 0.
        /// </summary>
        [JsonIgnore]
        public int AmountIdsToProcess => EndId - BeginId + 1;

        private int _minId;
        public int MinId
        {
            get => _minId;
            set
            {
                if (_minId == value)
                    return;
                _minId = value;
            }
        }

        private int _maxId;
        public int MaxId
        {
            get => _maxId;
            set
            {
                if (_maxId == value)
                    return;
                _maxId = value;
            }
        }

        private int _numberOfFailed;
        public int NumberOfFailed
        {
            get => _numberOfFailed;
            set
            {
                if (_numberOfFailed == value)
                    return;
                _numberOfFailed = value;
            }
        }
        /// <summary>
        /// Joins the text of every mismatch; each one ends in a newline, so the tooltip shows one
        /// line per Id, and it is empty when there are none.
        /// </summary>
        [JsonIgnore]
        public string MismatchToolTip => string.Concat(Mismatches);

        [JsonIgnore]
        public string ReasonNotSupported => $"'{ReadTableInfo.ReadTableEntityName}' cannot be verified because '{ReadTableInfo.ReasonNotSupported}'\n";
        /// <summary>
        /// One Id whose row count in the regular table differs from its count in the read table.
        /// </summary>
        public struct ReadTableCountMismatch
        {
            public int Id;
            public int BlobCount;
            public int ReadTableCount;

            public ReadTableCountMismatch(int id, int blobCount, int readTableCount)
            {
                Id = id;
                BlobCount = blobCount;
                ReadTableCount = readTableCount;
            }

            public override string ToString()
            {
                // The Id is left-aligned in 5 characters and both counts are right-aligned in 4.
                // For example, Id 42 with counts 3 and 5 gives "Id 42    :    3 in regular table,
                // 5 in read table", and wider values are not cut off.
                return $"Id {Id,-5} : {BlobCount,4} in regular table, {ReadTableCount,4} in read table \n";
            }
        }

        /// <summary>
        /// Starts empty so that InitProcessing can clear it and CopyProgress can append to it
        /// without null checks.
        /// </summary>
        private NorrorelObservableCollection<ReadTableCountMismatch> _mismatches = new NorrorelObservableCollection<ReadTableCountMismatch>();

        public NorrorelObservableCollection<ReadTableCountMismatch> Mismatches
        {
            get => _mismatches;
            set
            {
                if (Equals(_mismatches, value))
                    return;
                _mismatches = value;
            }
        }

        private NorrorelColor _rowColor;
        /// <summary>
        /// The colors are not serialized, so a deserialized instance has default colors until
        /// InitProcessing, CopyProgress or FinishProcessing sets them.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value))
                    return;
                _rowColor = value;
            }
        }

        private NorrorelColor _alternateRowColor;
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value))
                    return;
                _alternateRowColor = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Scalar progress values are overwritten with the source's values, while mismatches and
        /// the two row-count maps are appended to, so repeated calls accumulate entries rather than
        /// replace them. StartTime, BeginId, EndId, TotalNumberOfEntities and BatchSize are not
        /// copied.
        /// </summary>
        public void CopyProgress(ReadTableVerificationInfo info)
        {
            IsProcessed = info.IsProcessed;
            IsProcessing = info.IsProcessing;
            NumberOfFailed = info.NumberOfFailed;
            Mismatches.AddRange(info.Mismatches);
            ProcessedNumberOfEntities = info.ProcessedNumberOfEntities;
            UnmatchedRowCountsJsonFields.AddRange(info.UnmatchedRowCountsJsonFields);
            UnmatchedRowCountsReadTable.AddRange(info.UnmatchedRowCountsReadTable);
            CurrentId = info.CurrentId;
            // Uses this instance's StartTime, not the source's. If StartTime was never set, it is
            // DateTime.MinValue and the result is very large.
            Duration = (DateTime.Now - StartTime).TotalSeconds;
            // Only switches the row to red; with no failures the color stays as it was, for
            // example orange from InitProcessing.
            if (NumberOfFailed > 0)
            {
                RowColor = NorrorelColor.Red.WithOpacity(0.3);
                AlternateRowColor = NorrorelColor.Red.WithOpacity(0.4);
            }
        }

        /// <summary>
        /// Resets the per-run state before a new pass, but leaves the two row-count maps and the Id
        /// range untouched.
        /// </summary>
        public void InitProcessing()
        {
            IsProcessed = false;
            IsProcessing = true;
            StartTime = DateTime.Now;
            Duration = 0;
            ProcessedNumberOfEntities = 0;
            // Progress restarts at the start of the configured range.
            CurrentId = BeginId;
            NumberOfFailed = 0;
            Mismatches.Clear();
            // Orange marks a run in progress; the alternate row uses a slightly stronger opacity,
            // 0.4 against 0.3, so striped rows remain distinguishable.
            RowColor = BestmixColor.Orange.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Orange.WithOpacity(0.4);
        }

        public void FinishProcessing()
        {
            IsProcessed = true;
            IsProcessing = false;
            EndTime = DateTime.Now;
            // Elapsed time in seconds, e.g. a start at 10:00:00 and an end at 10:01:30 give 90.
            Duration = (EndTime - StartTime).TotalSeconds;
            // Any failure at all, even one out of thousands of entities, colors the whole row red.
            if (NumberOfFailed > 0)
            {
                RowColor = NorrorelColor.Red.WithOpacity(0.3);
                AlternateRowColor = NorrorelColor.Red.WithOpacity(0.4);
            }
            else
            {
                RowColor = BestmixColor.Green.WithOpacity(0.3);
                AlternateRowColor = BestmixColor.Green.WithOpacity(0.4);
            }
        }
        #endregion
    }
}

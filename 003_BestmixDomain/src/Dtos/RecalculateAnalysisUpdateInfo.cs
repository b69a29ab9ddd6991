/*
 * Holds the selection, id range and progress of one analysis recalculation run over the list
 * entities of a single domain type. The list-taking constructor spans the id range over all
 * entities, and the FE id setters narrow that range and recount the items inside it. A run calls
 * InitProcessing, then CopyProgress with snapshots, then FinishProcessing, turning the row colours
 * orange and then green. JsonIgnore members are derived or display-only and are left out of
 * serialised state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Bestmix.Domain.Dtos;

/// <summary>
/// PropertyChanged.Fody weaves change notifications into the property setters below.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class RecalculateAnalysisUpdateInfo : IHasCustomRowColor
{
    /// <summary>
    /// Only the list-taking constructor sets this, and CalculateTotalNumberOfItems counts from it.
    /// </summary>
    private List<IListObject> _listEntity;
    private int _batchSize = 50;
    private bool _isChecked;
    private string _domainTypeName;
    private bool _isProcessing;
    private bool _isProcessed;
    private DateTime _startTime;
    private DateTime _endTime;
    private double _duration;
    private int _totalNumberOfItems;
    private int _processedNumberOfEntities;
    /// <summary>
    /// Stays null until a progress snapshot supplies a count, which keeps the time estimates null.
    /// </summary>
    private int? _processedNumberOfItems = null;
    private int _beginId;
    private int _currentId;
    private int _endId;
    private int _minId;
    private int _maxId;
    private int _numberOfThreads = 1;
    private NorrorelColor _rowColor;
    private NorrorelColor _alternateRowColor;
    private bool _skipNotifications;

    public RecalculateAnalysisUpdateInfo()
    {
    }

    public RecalculateAnalysisUpdateInfo(NorrorelDomainType norrorelDomainType, List<IListObject> listEntity)
    {
        _listEntity = listEntity;
        DomainTypeName = norrorelDomainType.Name;
        TotalNumberOfItems = listEntity.Count;
        // Min and Max throw InvalidOperationException on an empty list.
        MinId = BeginId = listEntity.Min(x => x.Id);
        // Setting EndIdFE recounts the items between the new BeginId and EndId. Because these are
        // the list minimum and maximum, the count equals listEntity.Count. If the maximum id is 0,
        // the setter returns early.
        MaxId = EndIdFE = listEntity.Max(x => x.Id);
    }

    public bool IsChecked
    {
        get => _isChecked;
        set { if (_isChecked == value) { return; } _isChecked = value; }
    }
    public string DomainTypeName
    {
        get => _domainTypeName;
        // Names that differ only in case count as equal, so the old spelling is kept.
        set { if (string.Equals(_domainTypeName, value, StringComparison.OrdinalIgnoreCase)) { return; } _domainTypeName = value; }
    }
    [JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public bool IsProcessing
    {
        get => _isProcessing;
        set { if (_isProcessing == value) { return; } _isProcessing = value; }
    }
    public bool IsProcessed
    {
        get => _isProcessed;
        set { if (_isProcessed == value) { return; } _isProcessed = value; }
    }
    public DateTime StartTime
    {
        get => _startTime;
        set { if (DateTime.Equals(_startTime, value)) { return; } _startTime = value; }
    }
    public DateTime EndTime
    {
        get => _endTime;
        set { if (DateTime.Equals(_endTime, value)) { return; } _endTime = value; }
    }
    public double Duration
    {
        get => _duration;
        set { if (_duration == value) { return; } _duration = value; }
    }
    [JsonIgnore]
    public double DurationMin => Duration / 60;

    [JsonIgnore]
    public double? EstimatedDurationMin =>
        (ProcessedNumberOfItems ?? 0) <= 0 ? null : DurationMin / ProcessedNumberOfItems * TotalNumberOfItems;
    [JsonIgnore]
    public double? EstimagedDurationLeft => EstimatedDurationMin - DurationMin;

    public int TotalNumberOfItems
    {
        get => _totalNumberOfItems;
        set { if (_totalNumberOfItems == value) { return; } _totalNumberOfItems = value; }
    }
    public int ProcessedNumberOfEntities
    {
        get => _processedNumberOfEntities;
        set { if (_processedNumberOfEntities == value) { return; } _processedNumberOfEntities = value; }
    }
    public int? ProcessedNumberOfItems
    {
        get => _processedNumberOfItems;
        set { if (Equals(_processedNumberOfItems, value)) { return; } _processedNumberOfItems = value; }
    }

    private void CalculateTotalNumberOfItems()
    {
        // The range is inclusive at both ends and counts only ids present in the list.
        TotalNumberOfItems = _listEntity.Count(x => x.Id >= BeginId && x.Id <= EndId);
    }

    public int BeginId
    {
        get => _beginId;
        set { if (_beginId == value) { return; } _beginId = value; }
    }
    [JsonIgnore]
    public int BeginIdFE
    {
        get => BeginId;
        // Unlike BeginId, setting this also recounts TotalNumberOfItems.
        set { if (BeginIdFE == value) { return; } BeginId = value; CalculateTotalNumberOfItems(); }
    }

    public int CurrentId
    {
        get => _currentId;
        set { if (_currentId == value) { return; } _currentId = value; }
    }
    public int EndId
    {
        get => _endId;
        set { if (_endId == value) { return; } _endId = value; }
    }
    [JsonIgnore]
    public int EndIdFE
    {
        get => EndId;
        set { if (EndIdFE == value) { return; } EndId = value; CalculateTotalNumberOfItems(); }
    }
    [JsonIgnore]
    public int AmountIdsToProcess => EndId - BeginId + 1;
    public int MinId
    {
        get => _minId;
        set { if (_minId == value) { return; } _minId = value; }
    }
    public int MaxId
    {
        get => _maxId;
        set { if (_maxId == value) { return; } _maxId = value; }
    }

    public int BatchSize
    {
        get => _batchSize;
        set { if (_batchSize == value) { return; } _batchSize = value; }
    }
    public int NumberOfThreads
    {
        get => _numberOfThreads;
        set { if (_numberOfThreads == value) { return; } _numberOfThreads = value; }
    }
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
        set { if (Equals(_rowColor, value)) { return; } _rowColor = value; }
    }
    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set { if (Equals(_alternateRowColor, value)) { return; } _alternateRowColor = value; }
    }
    public bool SkipNotifications
    {
        get => _skipNotifications;
        set { if (_skipNotifications == value) { return; } _skipNotifications = value; }
    }
    
    public void CopyProgress(RecalculateAnalysisUpdateInfo info)
    {
        IsProcessed = info.IsProcessed;
        IsProcessing = info.IsProcessing;
        ProcessedNumberOfEntities = info.ProcessedNumberOfEntities;
        ProcessedNumberOfItems = info.ProcessedNumberOfItems;
        CurrentId = info.CurrentId;
        // Measured from this instance's StartTime, not the source's, so InitProcessing must have
        // run first. StartTime and TotalNumberOfItems are not copied.
        Duration = (DateTime.Now - StartTime).TotalSeconds;
    }
    public void InitProcessing()
    {
        IsProcessed = false;
        IsProcessing = true;
        StartTime = DateTime.Now;
        Duration = 0;
        ProcessedNumberOfEntities = 0;
        CurrentId = BeginId;
        RowColor = BestmixColor.Orange.WithOpacity(0.3);
        AlternateRowColor = BestmixColor.Orange.WithOpacity(0.4);
    }
    public void FinishProcessing()
    {
        IsProcessed = true;
        IsProcessing = false;
        EndTime = DateTime.Now;
        // The final duration is in seconds, measured from the start set by InitProcessing.
        Duration = (EndTime - StartTime).TotalSeconds;
        RowColor = BestmixColor.Green.WithOpacity(0.3);
        AlternateRowColor = BestmixColor.Green.WithOpacity(0.4);
    }
}

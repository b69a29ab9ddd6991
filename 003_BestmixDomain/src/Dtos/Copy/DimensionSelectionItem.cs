/*
 * Represents one node of the fixed dimension tree offered for copying, with change notification on
 * each property and short JSON keys. CreateHierarchy builds the canonical eight-node tree, linked
 * by ParentId. AddMissingSelectionItems rewrites a stored list into that tree and carries over
 * only the selection flags it finds by name. DomainKey, DisplayToken and RelatedDomainType are all
 * derived from DimensionSelectionItemName, so its setter announces each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy;

public class DimensionSelectionItem : BlobValue, IHierarchical, IHasDisplayToken, IHasImage
{
    [JsonIgnore] public override string DomainKey => DimensionSelectionItemName;

    private int _id;
    private bool? _isSelected;
    private string _dimensionSelectionItemName;
    private int? _parentId;
    private int _siblingPosition;
    private double? _displaySequence;

    [JsonConstructor]
    public DimensionSelectionItem()
    {
    }

    /// <summary>
    /// Leaves IsSelected null, and CreateHierarchy uses this constructor, so its items start with
    /// no selection state.
    /// </summary>
    public DimensionSelectionItem(int id, string dimensionSelectionItemName, int? parentId = null)
    {
        Id = id;
        ParentId = parentId;
        DimensionSelectionItemName = dimensionSelectionItemName;
    }

    /// <summary>
    /// Leaves ParentId null, so an item built here sits at root level.
    /// </summary>
    public DimensionSelectionItem(int id, string dimensionSelectionItemName, bool isSelected = false)
    {
        Id = id;
        DimensionSelectionItemName = dimensionSelectionItemName;
        IsSelected = isSelected;
    }

    [DatabaseField]
    [JsonProperty("Id")]
    public int Id
    {
        get => _id;
        set
        {
            if (_id == value) return;
            _id = value;
            // HierarchicalId just mirrors Id, so it is announced whenever Id changes.
            NotifyOfPropertyChange(nameof(HierarchicalId));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    [JsonIgnore] public int HierarchicalId => Id;

    [JsonIgnore] public NorrorelTranslateToken DisplayToken => BestmixCopyDimensionSelectionItem.GetByName(DimensionSelectionItemName).DisplayToken;

    [DatabaseField]
    [JsonProperty("S")]
    public bool? IsSelected
    {
        get => _isSelected;
        set
        {
            if (Nullable.Equals(_isSelected, value)) return;
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsSelected));
        }
    }

    
    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("DSIN")]
    public string DimensionSelectionItemName
    {
        get => _dimensionSelectionItemName;
        set
        {
            if (string.Equals(_dimensionSelectionItemName, value, StringComparison.Ordinal)) return;
            _dimensionSelectionItemName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange(nameof(RelatedDomainType));
            NotifyOfPropertyChange(nameof(DimensionSelectionItemName));
        }
    }

    [JsonIgnore]
    public BestmixFormulaSelectionItem RelatedDomainType => BestmixFormulaSelectionItem.GetByName(DimensionSelectionItemName);

    [DatabaseField]
    [JsonProperty("ParentId")]
    public int? ParentId
    {
        get => _parentId;
        set
        {
            if (Nullable.Equals(_parentId, value)) return;
            _parentId = value;
            NotifyOfPropertyChange(nameof(ParentId));
        }
    }

    public int SiblingPosition
    {
        get => _siblingPosition;
        set
        {
            if (_siblingPosition == value) return;
            _siblingPosition = value;
            NotifyOfPropertyChange(nameof(SiblingPosition));
        }
    }

    /// <summary>
    /// Always null, so no image is shown for these items.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image => null;

    [JsonIgnore]
    public double? DisplaySequence
    {
        get => _displaySequence;
        set
        {
            if (Nullable.Equals(_displaySequence, value)) return;
            _displaySequence = value;
            NotifyOfPropertyChange(nameof(DisplaySequence));
        }
    }
    
    public static List<DimensionSelectionItem> CreateHierarchy()
    {
        // The explicit null converts to int? but not to bool, which selects the parentId
        // constructor. Ids are fixed: root 1; Parameters 2, Composition 3 and Analysis 4 under it;
        // 5 and 6 under Composition; 7 and 8 under Analysis.
        var rootLevelItem =
            new DimensionSelectionItem(1, BestmixCopyDimensionSelectionItem.AllItems.Name, null);
        
        var parametersLevelItem = new DimensionSelectionItem(2, BestmixCopyDimensionSelectionItem.Parameters.Name, rootLevelItem.Id);
        
        // Composition
        var compositionLevelItem = new DimensionSelectionItem(3, BestmixCopyDimensionSelectionItem.Composition.Name, rootLevelItem.Id);
        var compositionConstraintsLevelItem = new DimensionSelectionItem(5, BestmixCopyDimensionSelectionItem.CompositionConstraints.Name, compositionLevelItem.Id);
        var compositionValuesLevelItem = new DimensionSelectionItem(6, BestmixCopyDimensionSelectionItem.CompositionValues.Name, compositionLevelItem.Id);

        // Analysis
        var analysisLevelItem = new DimensionSelectionItem(4, BestmixCopyDimensionSelectionItem.Analysis.Name, rootLevelItem.Id);
        var analysisConstraintsLevelItem = new DimensionSelectionItem(7, BestmixCopyDimensionSelectionItem.AnalysisConstraints.Name, analysisLevelItem.Id);
        var analysisValuesLevelItem = new DimensionSelectionItem(8, BestmixCopyDimensionSelectionItem.AnalysisValues.Name, analysisLevelItem.Id);

        // Items are returned grouped by branch rather than by Id, so the order here is 1, 2, 3, 5,
        // 6, 4, 7, 8.
        return
        [
            rootLevelItem,
            parametersLevelItem,
            compositionLevelItem,
            compositionConstraintsLevelItem,
            compositionValuesLevelItem,
            analysisLevelItem,
            analysisConstraintsLevelItem,
            analysisValuesLevelItem
        ];
    }

    /// <summary>
    /// Replaces the contents of the caller's list in place, so anything holding that list sees the
    /// canonical tree afterwards. Example: a stored list holding CompositionValues with S true and
    /// one entry with an unknown name yields all eight items, with CompositionValues true and the
    /// other seven false. The unknown entry is dropped, and stored ids, parent ids, positions and
    /// sequences are replaced by those of the new items.
    /// </summary>
    public static void AddMissingSelectionItems(List<DimensionSelectionItem> dimensionSelectionItems)
    {
        var hierarchicalSelectionItems = CreateHierarchy();

        foreach (var selectionItem in hierarchicalSelectionItems)
        {
            // Matches by ordinal name equality and takes the first match when a name appears more
            // than once.
            var temporarySelectionItem = dimensionSelectionItems.FirstOrDefault(x => x.DimensionSelectionItemName == selectionItem.DimensionSelectionItemName);
            if(temporarySelectionItem != null)
            {
                // A stored null is copied as null; only names absent from the list are forced to
                // false.
                selectionItem.IsSelected = temporarySelectionItem.IsSelected;
            }
            else
            {
                selectionItem.IsSelected = false;
            }
        }
        
        // Clearing only after the loop keeps the lookups above working on the original items.
        dimensionSelectionItems.Clear();
        dimensionSelectionItems.AddRange(hierarchicalSelectionItems);
    }
}

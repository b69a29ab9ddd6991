/*
 * Holds one selectable customer-related domain type in a tree of relations, with short JSON keys,
 * and spreads selection through its in-memory links. Selecting a node selects every descendant,
 * and deselecting a node deselects every ancestor, because each setter call runs the same setter
 * on the linked nodes. The early return on an unchanged value stops each chain once it reaches
 * nodes that are already in that state.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy;

public class CustomerRelationValue : OverwritableObject
{
    /// <summary>
    /// With the default isSelected of true, the setter runs and raises a change notice, since the
    /// field starts false. ChildRelations is still empty at that point, so nothing cascades.
    /// </summary>
    public CustomerRelationValue(string relatedDomainTypeName, int stepValue, bool isSelected = true)
    {
        RelatedDomainTypeName = relatedDomainTypeName;
        StepValue = stepValue;
        IsSelected = isSelected;
    }

    /// <summary>
    /// Not serialized, like ParentRelations, so the links must be filled after construction or
    /// deserialization for the selection cascade to reach any other node.
    /// </summary>
    [JsonIgnore] public List<CustomerRelationValue> ChildRelations { get; } = [];

    [JsonProperty("S")]
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsSelected));

            // Selecting a child does not select its parents, and deselecting a parent leaves its
            // children as they are.
            if (_isSelected)
                // On select, set children "S" to true
                ChildRelations.ForEach(x => x.IsSelected = true);
            else
                // On deselect, set parents "S" to false
                ParentRelations.ForEach(x => x.IsSelected = false);
        }
    }

    [JsonIgnore] public List<CustomerRelationValue> ParentRelations { get; } = [];

    [JsonProperty("RDTN")]
    public string RelatedDomainTypeName
    {
        get => _relatedDomainTypeName;
        set
        {
            if (string.Equals(_relatedDomainTypeName, value, StringComparison.Ordinal)) return;
            _relatedDomainTypeName = value;
            NotifyOfPropertyChange(nameof(RelatedDomainType));
            NotifyOfPropertyChange(nameof(RelatedDomainTypeName));
        }
    }

    [JsonIgnore]
    public BestmixCustomerRelatedDomainType RelatedDomainType =>
        BestmixCustomerRelatedDomainType.GetByName(RelatedDomainTypeName);

    [JsonIgnore]
    public int StepValue
    {
        get => _stepValue;
        set
        {
            if (_stepValue == value) return;
            _stepValue = value;
            NotifyOfPropertyChange(nameof(StepValue));
        }
    }

    [JsonIgnore]
    public NorrorelImage ProgressImage
    {
        get => _progressImage;
        set
        {
            if (Equals(_progressImage, value)) return;
            _progressImage = value;
            NotifyOfPropertyChange(nameof(ProgressImage));
        }
    }

    private bool _isSelected;
    private string _relatedDomainTypeName;
    private int _stepValue;
    private NorrorelImage _progressImage = NorrorelImage.None;
}

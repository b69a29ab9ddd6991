/*
 * Represents one node of a formula selection tree for copying, stored as a blob value with short
 * JSON keys and change notification on each setter. No fixed tree is built here; Id and ParentId
 * supply the hierarchy. The display token, related domain type and automation id are all looked up
 * from FormulaSelectionItemName on each read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy;

public class FormulaSelectionItem : BlobValue, IHierarchical, IHasDisplayToken, IHasImage,
    IHasAutomationId
{
    /// <summary>
    /// The name doubles as the domain key, so two items with the same name share a key.
    /// </summary>
    [JsonIgnore] public override string DomainKey => FormulaSelectionItemName;

    private int _id;
    private bool? _isSelected;
    private string _formulaSelectionItemName;
    private int? _parentId;
    private int _siblingPosition;
    private double? _displaySequence;

    [JsonConstructor]
    public FormulaSelectionItem()
    {
    }

    /// <summary>
    /// Leaves IsSelected null; the other constructor leaves ParentId null, which places its item at
    /// root level.
    /// </summary>
    public FormulaSelectionItem(int id, string formulaSelectionItemName, int? parentId = null)
    {
        Id = id;
        ParentId = parentId;
        FormulaSelectionItemName = formulaSelectionItemName;
    }

    public FormulaSelectionItem(int id, string formulaSelectionItemName, bool isSelected = false)
    {
        Id = id;
        FormulaSelectionItemName = formulaSelectionItemName;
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
            NotifyOfPropertyChange(nameof(HierarchicalId));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    /// <summary>
    /// Mirrors Id, which is why the Id setter also announces HierarchicalId.
    /// </summary>
    [JsonIgnore] public int HierarchicalId => Id;

    [JsonIgnore] public NorrorelTranslateToken DisplayToken => BestmixFormulaSelectionItem.GetByName(FormulaSelectionItemName).DisplayToken;

    [DatabaseField]
    [JsonProperty("S")]
    public bool? IsSelected
    {
        get => _isSelected;
        set
        {
            // Nullable.Equals treats two nulls as equal, so setting null on an unset item raises
            // no notice.
            if (Nullable.Equals(_isSelected, value)) return;
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsSelected));
        }
    }

    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("FSIN")]
    public string FormulaSelectionItemName
    {
        get => _formulaSelectionItemName;
        set
        {
            if (string.Equals(_formulaSelectionItemName, value, StringComparison.Ordinal)) return;
            _formulaSelectionItemName = value;
            // Every property derived from the name is announced before the name itself, so
            // bindings on DomainKey, DisplayToken, AutomationId and RelatedDomainType refresh when
            // it changes.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange(nameof(AutomationId));
            NotifyOfPropertyChange(nameof(RelatedDomainType));
            NotifyOfPropertyChange(nameof(FormulaSelectionItemName));
        }
    }

    [JsonIgnore]
    public BestmixFormulaSelectionItem RelatedDomainType => BestmixFormulaSelectionItem.GetByName(FormulaSelectionItemName);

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
    /// Always null, so these rows carry no image.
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

    /// <summary>
    /// Built from the Recipe domain type name and the translated display text, so the id follows
    /// the current translation rather than the stored name.
    /// </summary>
    [JsonIgnore]
    public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Recipe.Name,
        DisplayToken.TokenTranslatedValue);
}

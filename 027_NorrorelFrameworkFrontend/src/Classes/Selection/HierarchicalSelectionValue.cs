/*
 * Wraps a hierarchical domain entity as a selectable node for a hierarchical selection control.
 * The constructor copies the entity's id, parent id and sibling position into the wrapper's own
 * properties, so later changes to these on the wrapper are not written back to the entity.
 * DisplayToken, Image and AutomationId are instead read from the entity on each access. Selected
 * starts as false and may be set to null for the indeterminate state. Each setter ignores an
 * unchanged value and otherwise raises a change notification through the base class.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using PropertyChanged;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.Classes.Selection;

public sealed class HierarchicalSelectionValue<THierarchical> : OverwritableObject, IHierarchical, IHasDisplayToken, IHasImage, IHasAutomationId
  where THierarchical : class, IDisplayHierarchical
{
  #region ctor

  /// <summary>
  /// The entity must not be null; a null argument fails when Entity.Id is read.
  /// </summary>
  public HierarchicalSelectionValue(THierarchical hierarchicalEntity)
  {
    Entity = hierarchicalEntity;
    EntityId = Entity.Id;
    ParentId = Entity.ParentId;
    SiblingPosition = Entity.SiblingPosition;
    Selected = false;
  }
  #endregion
  #region statics

  #endregion
  #region private members
  private int _entityId;
  private int? _parentId;
  private int _siblingPosition;
  private bool? _selected;
  #endregion
  #region protected properties

  #endregion
  #region public properties members and events
  public THierarchical Entity { get; }

  public int EntityId
  {
    get => _entityId;
    set
    {
      if (_entityId == value)
      {
        return;
      }

      _entityId = value;
      // HierarchicalId is derived from EntityId, so bindings to either name are refreshed when the
      // id changes.
      NotifyOfPropertyChange(nameof(HierarchicalId));
      NotifyOfPropertyChange(nameof(EntityId));
    }
  }

  public int HierarchicalId => EntityId;

  public int? ParentId
  {
    get => _parentId;
    set
    {
      if (_parentId == value)
      {
        return;
      }

      _parentId = value;
      NotifyOfPropertyChange(nameof(ParentId));
    }
  }

  public int SiblingPosition
  {
    get => _siblingPosition;
    set
    {
      if (_siblingPosition == value)
      {
        return;
      }

      _siblingPosition = value;
      NotifyOfPropertyChange(nameof(SiblingPosition));
    }
  }

  public NorrorelTranslateToken DisplayToken => Entity.DisplayToken;

  public NorrorelImage Image => Entity.Image;

  /// <summary>
  /// Possible values true, false and null. The ThreeState property of the hierarchical selection control must be enabled to use three state selection.
  /// </summary>
  public bool? Selected
  {
    get => _selected;
    set
    {
      if (_selected == value)
      {
        return;
      }

      _selected = value;
      NotifyOfPropertyChange(nameof(Selected));
    }
  }
  #endregion
  #region overrides

  public override string ToString()
  {
    // The token is returned as a string through its conversion to string; base.ToString() is used
    // only when the token is null.
    return DisplayToken ?? base.ToString();
  }
  /// <summary>
  /// Empty when the entity does not implement IHasAutomationId or reports null; excluded from JSON
  /// serialization.
  /// </summary>
  [JsonIgnore] public string AutomationId => (Entity as IHasAutomationId)?.AutomationId ?? string.Empty;
  #endregion
  #region impl

  #endregion
}

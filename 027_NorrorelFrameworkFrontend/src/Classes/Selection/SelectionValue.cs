/*
 * Wraps a displayable domain object as a row in a flat selection list, adding selection, blocking,
 * read-only and row color state with change notification. The constructor derives the initial
 * security block and Id from the wrapped value when it implements the matching interfaces;
 * otherwise they stay false and 0. DisplayValue and AutomationId are read from the value on each
 * access, while Id is a copy taken once. Each setter returns early on an unchanged value and
 * otherwise raises a notification for its property.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using PropertyChanged;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.Classes.Selection;

public class SelectionValue<T> : OverwritableObject, IHasDisplayValue, ICanBeBlockedBySecurity, IHasId, IHasAutomationId, IHasCustomRowColor
  where T : class, IHasDisplayValue
{
  #region ctor

  /// <summary>
  /// Null is rejected here because DisplayValue and ToString read Value without a null check.
  /// </summary>
  public SelectionValue(T value)
  {
    if (value == null)
    {
      throw new ArgumentNullException(nameof(value));
    }

    Value = value;

    // ISecurityItem is checked first: if the value implements both interfaces, its read permission
    // decides, e.g. HasReadPermission false gives BlockedBySecurity true, and its own
    // BlockedBySecurity is not consulted.
    if (value is ISecurityItem securityItem)
    {
      BlockedBySecurity = !securityItem.HasReadPermission;
    }
    else if (value is ICanBeBlockedBySecurity blockedBySecurity)
    {
      BlockedBySecurity = blockedBySecurity.BlockedBySecurity;
    }

    if (value is IHasId hasId)
    {
      Id = hasId.Id;
    }
  }
  #endregion
  #region statics

  #endregion
  #region private members
  private int _id;
  private bool _isSelected;
  /// <summary>
  /// Starts at false rather than null, so a three-state control shows unchecked until set; it is
  /// kept apart from _isSelected, and neither setter updates the other.
  /// </summary>
  private bool? _isSelectedThreeState = false;
  private bool _isSelectionBlocked;
  private bool _blockedBySecurity;
  private bool _isReadOnly;
  private NorrorelColor _rowColor;
  private NorrorelColor _alternateRowColor;
  #endregion
  #region protected properties

  #endregion
  #region public properties members and events
  public int Id
  {
    get => _id;
    set
    {
      if (_id == value)
      {
        return;
      }

      _id = value;
      NotifyOfPropertyChange(nameof(Id));
    }
  }

  public T Value { get; }

  public bool IsSelected
  {
    get => _isSelected;
    set
    {
      if (_isSelected == value)
      {
        return;
      }

      _isSelected = value;
      NotifyOfPropertyChange(nameof(IsSelected));
    }
  }

  public bool IsSelectionBlocked
  {
    get => _isSelectionBlocked;
    set
    {
      if (_isSelectionBlocked == value)
      {
        return;
      }

      _isSelectionBlocked = value;
      // IsSelectionNotBlocked is derived from this value, so it is notified here as well and
      // bindings to either name refresh.
      NotifyOfPropertyChange(nameof(this.IsSelectionNotBlocked));
      NotifyOfPropertyChange(nameof(this.IsSelectionBlocked));
    }
  }

  public bool IsSelectionNotBlocked => !IsSelectionBlocked;

  /// <summary>
  /// Possible values true, false and null. The ThreeState property of the hierarchical selection control must be enabled to use three state selection.
  /// </summary>
  public bool? IsSelectedThreeState
  {
    get => _isSelectedThreeState;
    set
    {
      if (_isSelectedThreeState == value)
      {
        return;
      }

      _isSelectedThreeState = value;
      NotifyOfPropertyChange(nameof(IsSelectedThreeState));
    }
  }

  public string DisplayValue => Value.DisplayValue;
  #endregion
  #region overrides

  public override string ToString()
  {
    return DisplayValue ?? base.ToString();
  }
  #endregion
  #region impl
  public bool BlockedBySecurity
  {
    get => _blockedBySecurity;
    set
    {
      if (_blockedBySecurity == value)
      {
        return;
      }

      _blockedBySecurity = value;
      this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
    }
  }

  public bool IsReadOnly
  {
    get => _isReadOnly;
    set
    {
      if (_isReadOnly == value) return;
      _isReadOnly = value;
      this.NotifyOfPropertyChange(nameof(this.IsReadOnly));
    }
  }

  public NorrorelColor RowColor
  {
    get => _rowColor;
    set
    {
      // The static Equals is used because NorrorelColor is a reference type that may be null on
      // either side.
      if (Equals(_rowColor, value))
        return;
      _rowColor = value;
      NotifyOfPropertyChange(nameof(this.RowColor));
    }
  }

  public NorrorelColor AlternateRowColor
  {
    get => _alternateRowColor;
    set
    {
      if (Equals(_alternateRowColor, value))
        return;
      _alternateRowColor = value;
      NotifyOfPropertyChange(nameof(this.AlternateRowColor));
    }
  }
  /// <summary>
  /// Empty when the value does not implement IHasAutomationId or reports null; excluded from JSON
  /// serialization.
  /// </summary>
  [JsonIgnore] public string AutomationId => (Value as IHasAutomationId)?.AutomationId ?? string.Empty;
  #endregion
}

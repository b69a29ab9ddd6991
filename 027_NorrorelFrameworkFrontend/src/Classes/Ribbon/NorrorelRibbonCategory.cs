/*
 * Models a ribbon category as a colored menu item, named by a translate token, whose children are
 * ribbon pages. The base constructor always gets null as its second argument, and Add appends
 * pages and returns the category so calls can be chained.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Ribbon;

public class NorrorelRibbonCategory : NorrorelMenuItem
{
  #region ctor
  public NorrorelRibbonCategory(NorrorelTranslateToken token, NorrorelColor color = null) : base(token, null)
  {
    // A null color becomes NorrorelColor.None so Color is never null after construction.
    this.Color = color ?? NorrorelColor.None;
  }
  #endregion
  #region statics
  #endregion
  #region private members
  #endregion
  #region protected properties
  #endregion
  #region public properties
  public NorrorelColor Color { get; set; }

  #endregion
  #region public methods
  /// <summary>
  /// Only NorrorelRibbonPage instances are accepted here, unlike the Add methods of the group and
  /// app menu, which take any menu item.
  /// </summary>
  public NorrorelRibbonCategory Add(params NorrorelRibbonPage[] items)
  {
    this.Items.AddRange(items);
    return this;
  }
  #endregion
  #region protected methods
  #endregion
  #region private methods
  #endregion
  #region event handlers
  #endregion
  #region pattern implementations
  #endregion
}

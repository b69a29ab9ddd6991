/*
 * Models a ribbon group as a menu item, named by a translate token, whose children are menu items
 * or menu buttons appended through chaining Add overloads. AllowCollapse defaults to true and can
 * be changed after construction.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Ribbon;

public class NorrorelRibbonGroup : NorrorelMenuItem
{
  #region ctor
  public NorrorelRibbonGroup(NorrorelTranslateToken token, bool allowCollapse = true) : base(token, null)
  {
    AllowCollapse = allowCollapse;
  }
  #endregion
  #region statics
  #endregion
  #region private members
  #endregion
  #region protected properties
  #endregion
  #region public properties
  public bool AllowCollapse { get; set; }

  #endregion
  #region public methods
  public NorrorelRibbonGroup Add(params NorrorelMenuItem[] items)
  {
    this.Items.AddRange(items);
    return this;
  }

  /// <summary>
  /// Lets a generated sequence of buttons be added without converting it to an array first.
  /// </summary>
  public NorrorelRibbonGroup Add(IEnumerable<NorrorelMenuButton> items)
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

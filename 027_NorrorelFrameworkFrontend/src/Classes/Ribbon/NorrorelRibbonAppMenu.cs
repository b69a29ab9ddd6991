/*
 * Describes a ribbon application menu as a menu item that holds child menu items plus an optional
 * right-pane view model. SetRightPaneViewModel and Add both return the same instance, so a menu
 * can be built in one chained expression.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Classes.Menu;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Ribbon;

public class NorrorelRibbonAppMenu : NorrorelMenuItem
{
  #region ctor
  /// <summary>
  /// The default null leaves the right pane unset until SetRightPaneViewModel is called.
  /// </summary>
  public NorrorelRibbonAppMenu(INorrorelViewModel rightPaneViewModel = null)
  {
    this.RightPaneViewModel = rightPaneViewModel;
  }
  #endregion
  #region statics
  #endregion
  #region private members
  #endregion
  #region protected properties
  #endregion
  #region public properties

  /// <summary>
  /// Typed as object, so SetRightPaneViewModel accepts view models that do not implement
  /// INorrorelViewModel.
  /// </summary>
  public object RightPaneViewModel { get; set; }
  #endregion
  #region public methods

  public NorrorelRibbonAppMenu SetRightPaneViewModel(object rightPaneVieWModel)
  {
    RightPaneViewModel = rightPaneVieWModel;
    return this;
  }

  /// <summary>
  /// Items are appended after any already present, in the order given.
  /// </summary>
  public NorrorelRibbonAppMenu Add(params NorrorelMenuItem[] items)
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

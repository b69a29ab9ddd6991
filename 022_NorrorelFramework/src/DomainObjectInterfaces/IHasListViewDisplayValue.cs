/*
 * Exposes a list view display string, which is hidden from property grids.
 */
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasListViewDisplayValue
  {
    [Browsable(false)]
    string ListViewDisplayValue { get; }
  }
}

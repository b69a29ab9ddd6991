/*
 * Exposes a display string, which is hidden from property grids.
 */
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasDisplayValue
  {
    [Browsable(false)]
    string DisplayValue { get; }
  }
}

/*
 * Supplies a filter display string, which Browsable(false) hides from property grids.
 */
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface ICustomFilterDisplayValue
  {
    [Browsable(false)]
    string FilterDisplayValue { get; }
  }
}

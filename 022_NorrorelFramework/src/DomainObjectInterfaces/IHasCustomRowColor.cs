/*
 * Holds a settable row color and a settable alternate row color for an object.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasCustomRowColor
  {
    NorrorelColor RowColor { get; set; }
    NorrorelColor AlternateRowColor { get; set; }
  }
}

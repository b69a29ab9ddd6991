/*
 * Exposes a translate token used for display, which is hidden from property grids.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasDisplayToken
  {
    [Browsable(false)]
    NorrorelTranslateToken DisplayToken { get; }
  }
}

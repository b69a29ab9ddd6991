/*
 * Exposes an image together with a tooltip translate token; the token is hidden from property
 * grids.
 */
using Norrorel.Framework.NorrorelEnums;
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasImageWithToolTip
{
  NorrorelImage Image { get; }
  [Browsable(false)]
  NorrorelTranslateToken ImageTooltip { get; }
}

/*
 * Exposes a display translate token that includes the entity state; the token is hidden from
 * property grids.
 */
using Norrorel.Framework.NorrorelEnums;
using System.ComponentModel;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasDisplayTokenWithEntityState
{
  [Browsable(false)]
  NorrorelTranslateToken DisplayTokenWithEntityState { get; }
}

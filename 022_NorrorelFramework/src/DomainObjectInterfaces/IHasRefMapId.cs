/*
 * Exposes a short ref map id and a flag telling whether to ignore the ref map.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasRefMapId
  {
    short RefMapId { get; }
    bool RefMapIgnore { get; }
  }
}

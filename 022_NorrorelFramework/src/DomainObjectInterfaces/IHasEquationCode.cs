/*
 * Exposes a read-only equation code string.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasEquationCode
  {
    string EquationCode { get; }
  }
}

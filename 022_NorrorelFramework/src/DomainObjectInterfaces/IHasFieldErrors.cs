/*
 * Exposes the object's field errors as a NorrorelFieldErrors.
 */
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasFieldErrors
  {
    NorrorelFieldErrors FieldErrors { get; }
  }
}

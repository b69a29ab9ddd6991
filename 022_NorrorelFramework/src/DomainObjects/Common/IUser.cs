/*
 * Describes a user by id, code, organisation and name, plus a flag telling whether the user is
 * active.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects.Common;

public interface IUser : IHasId
{
  string Code { get; set; }
  string Organisation { get; set; }
  string Name { get; set; }
  bool Active { get; set; }
}

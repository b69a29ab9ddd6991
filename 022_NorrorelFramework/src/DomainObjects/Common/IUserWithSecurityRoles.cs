/*
 * Extends a user with the ids of its security roles, methods to add or remove one role by id, and
 * a check whether logon is allowed.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects.Common
{
  public interface IUserWithSecurityRoles : IUser, IHasId
  {
    List<int> BelongsToSecurityRoleIds { get; }
    void AddSecurityRole(int securityRoleId);
    void RemoveSecurityRole(int securityRoleId);
    Boolean LogonAllowed();
  }
}

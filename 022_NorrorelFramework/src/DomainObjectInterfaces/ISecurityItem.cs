/*
 * Extends the security block flag with a settable EntityPermission and read-only checks for read,
 * update and delete permission.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface ISecurityItem : ICanBeBlockedBySecurity
  {
    EntityPermission Permission { get; set; }
    bool HasReadPermission { get; }
    bool HasUpdatePermission { get; }
    bool HasDeletePermission { get; }
  }
}

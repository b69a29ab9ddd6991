/*
 * Extends the audit fields with read-only local-time dates and user names meant for display.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasAuditUIFields : IHasAuditFields
  {
    DateTime CreatedOnLocalTime { get; }
    DateTime ModifiedOnLocalTime { get; }
    String CreatedByUserName { get; }
    String ModifiedByUserName { get; }
  }
}

/*
 * Holds settable creation and modification timestamps together with the user string for each.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasAuditFields
  {
    DateTime CreatedOn { get; set; }
    string CreatedBy { get; set; }
    DateTime ModifiedOn { get; set; }
    string ModifiedBy { get; set; }
  }
}

/*
 * Holds a nullable, settable date and time of the row's last modification.
 */
using System;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface IHasRowModifiedOn
{
  DateTime? RowModifiedOn { get; set; }
}

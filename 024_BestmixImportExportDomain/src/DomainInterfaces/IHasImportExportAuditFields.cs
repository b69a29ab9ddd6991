/*
 * Audit properties: creator, creation time, modifier and modification time. The times are
 * nullable, so they may be absent.
 */
using System;

namespace Bestmix.ImportExport.Domain.DomainInterfaces;

public interface IHasImportExportAuditFields
{
    DateTime? CreatedOn { get; set; }

    string CreatedBy { get; set; }

    DateTime? ModifiedOn { get; set; }

    string ModifiedBy { get; set; }
}

/*
 * Import and export options, decided per list-object type: whether to skip setting codes, which
 * cross-reference table applies, and whether a type may be exported without permission checks or
 * logging.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainInterfaces;

public interface IImportExportOptions
{
    int? SiteId { get; }

    bool ShouldSkipSetCode(Type listObjectType);
    (string TableName, int? TableId) GetCorrespondingCrossReferenceData(Type listObjectType);
    //Export
    HashSet<string> AllowExportWithoutPermissionAndLogTypes { get; set; }
    bool AllowExportWithoutPermissionAndLogging(string listObjectTypeName);
    bool OnlyImportExportWithReferences { get; }
}

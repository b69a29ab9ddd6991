using Bestmix.Domain.DataMigration.BX3;

namespace Bestmix.DataMigration;

/// <summary>
/// Row shape for a migrated master record.
/// </summary>
public interface IDataMigrationMapping : IDataMigrationMappingMaster
{
    /// <summary>
    /// Unique index in source data base
    /// </summary>
    long Id { get; set; }

    /// <summary>
    /// Code of the record in the source database.
    /// </summary>
    string Code { get; set; }

    string CreatedBy { get; set; }

    DateTime CreatedOn { get; set; }
}

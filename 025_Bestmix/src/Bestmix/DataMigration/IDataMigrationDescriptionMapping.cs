using Bestmix.Domain.DataMigration.BX3;

namespace Bestmix.DataMigration;

/// <summary>
/// Row shape for a localized description; migrators group these by IdOfParent.
/// </summary>
public interface IDataMigrationDescriptionMapping : IDataMigrationMappingMaster
{
    /// <summary>
    /// Parent Object id bound to description
    /// </summary>
    long IdOfParent { get; set; }

    /// <summary>
    /// Language code
    /// </summary>
    string Languagecode { get; set; }

    /// <summary>
    /// Short description text for the language.
    /// </summary>
    string DescriptionShort { get; set; }

    /// <summary>
    /// Long description text for the language.
    /// </summary>
    string DescriptionLong { get; set; }
}

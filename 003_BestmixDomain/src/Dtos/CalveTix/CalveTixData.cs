/*
 * Holds connection settings as plain mutable properties, with no validation or change
 * notification.
 */
namespace Bestmix.Domain.Dtos.CalveTix;

public sealed class CalveTixData
{
    public string? ConnectorUrl { get; set; }

    public string? ApiKey { get; set; }

    public bool IsLegacyApi { get; set; }

    public bool IsConnectorUrlValid { get; set; }
}

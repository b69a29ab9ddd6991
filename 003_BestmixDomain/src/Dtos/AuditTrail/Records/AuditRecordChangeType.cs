/*
 * Four change kinds without explicit numbers, so CreatedAsNew is 0 and is the default value.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records
{
public enum AuditRecordChangeType
{
	CreatedAsNew,
    CreatedAsCopy,
    ModifiedByCopy,
	Modified
}
}

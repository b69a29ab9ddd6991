/*
 * Contract for change sets that report whether they are empty through IsEmpty.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Records
{
public interface IAuditChanges
{
	bool IsEmpty();
}
}

/*
 * Lets an audit trail view show details for one history entry.
 */
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IAuditTrailViewModel
{
    void SetDetailScreen(AuditTrailHistoryEntry historyEntry);
}

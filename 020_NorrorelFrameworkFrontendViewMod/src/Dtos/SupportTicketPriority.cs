/*
 * Pairs a translate token with a ticket priority; Description shows the token's translated text,
 * while Priority carries the underlying value.
 */
using Norrorel.Framework.NorrorelEnums;
using Jaldatia.CustomerService.Freshdesk;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos;

public class SupportTicketPriority(NorrorelTranslateToken translateToken, TicketPriority priority)
{
    public NorrorelTranslateToken TranslateToken { get; } = translateToken;
    public TicketPriority Priority { get; set; } = priority;

    public string Description => TranslateToken.TokenTranslatedValue;
}

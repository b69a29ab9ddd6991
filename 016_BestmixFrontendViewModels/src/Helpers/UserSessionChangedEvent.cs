/*
 * Empty event type with no data.
 */
namespace Bestmix.Frontend.ViewModels.Helpers;

public class UserSessionChangedEvent
{
}

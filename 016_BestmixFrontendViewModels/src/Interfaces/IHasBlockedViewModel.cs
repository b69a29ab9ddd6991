/*
 * Carries a settable blocked view model and a read-only blocking state flag.
 */
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasBlockedViewModel
{
    BlockedViewModel BlockedViewModel { get; set; }

    bool IsBlockingState { get; }
}

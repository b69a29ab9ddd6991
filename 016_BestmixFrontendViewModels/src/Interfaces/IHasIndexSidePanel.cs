/*
 * Exposes a navigation bar index side panel and a settable flag that hides it.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Enums;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasIndexSidePanel
{
    Common.NavBarIndexViewModel IndexSidepanel { get; }
    bool HideIndexSidePanel { get; set; }
}

/*
 * Keeps focus state for formula screens: the last focused grid and the last focused screen and tab
 * sections, all settable.
 */
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Interfaces.Formulas;

public interface ISharedFormula
{
    INorrorelGridContext LastGridThatHadFocus { get; set; }

    EFocusedScreenSection LastFocusedScreenSection { get; set; }

    EFocusedTabSection LastFocusedTabSection { get; set; }
}

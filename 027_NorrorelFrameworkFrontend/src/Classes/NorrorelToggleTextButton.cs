/*
 * Holds one text toggle button's translation token, command, selected state and optional
 * enablement callback, with no logic of its own.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.Classes;

public class NorrorelToggleTextButton
{
    public NorrorelToggleTextButton(NorrorelTranslateToken translateToken, ICommand command, Func<bool>? canClickDynamic = null, bool isSelected = false)
    {
        TranslateToken = translateToken;
        Command = command;
        IsSelected = isSelected;
        CanClickDynamic = canClickDynamic;
    }

    public NorrorelTranslateToken TranslateToken { get; set; }
    public ICommand Command { get; set; }
    public bool IsSelected { get; set; }

    /// <summary>
    /// Null unless a callback is passed, because the constructor parameter defaults to null;
    /// nothing here invokes it.
    /// </summary>
    public Func<bool>? CanClickDynamic { get; set; }
}

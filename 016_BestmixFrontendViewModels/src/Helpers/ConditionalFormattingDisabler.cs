using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Turns a grid's conditional formatting off while many rows change at once, and back to what it
/// was when disposed. A missing grid context is ignored.
/// </summary>
public sealed class ConditionalFormattingDisabler : IDisposable
{
    private readonly INorrorelGridContext? _gridContext;
    private readonly bool _wasDisabled;

    public ConditionalFormattingDisabler(INorrorelGridContext? gridContext)
    {
        _gridContext = gridContext;
        if (_gridContext == null)
        {
            return;
        }

        _wasDisabled = _gridContext.DisableConditionalFormatting;
        _gridContext.DisableConditionalFormatting = true;
    }

    public void Dispose()
    {
        if (_gridContext != null)
        {
            _gridContext.DisableConditionalFormatting = _wasDisabled;
        }
    }
}

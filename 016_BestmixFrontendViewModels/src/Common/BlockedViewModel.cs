/*
 * Holds a translated message for a blocked view, fixed at construction.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Common;

public class BlockedViewModel : ViewModelBase
{
    public BlockedViewModel(NorrorelTranslateToken message)
    {
        Message = message;
    }

    public NorrorelTranslateToken Message { get; }
}

/*
 * A Caliburn.Micro screen that is handed an IFlyoutProvider to obtain flyouts.
 */
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public interface IFlyoutAware : IScreen
{
    void SetFlyoutProvider(IFlyoutProvider flyoutProvider);
}

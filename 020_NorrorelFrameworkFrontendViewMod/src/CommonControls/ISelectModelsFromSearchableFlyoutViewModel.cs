/*
 * Describes a Caliburn.Micro screen set up through three write-only filters, an extra command and
 * list-view delegates, which reports chosen entities through the EntitiesSelected event.
 */
using System;
using System.Windows.Input;
using Norrorel.Framework.DynamicQueries;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

public interface ISelectModelsFromSearchableFlyoutViewModel : IScreen
{
    INorrorelFilter Filter { set; }
    INorrorelFilter FlyoutFilter { set; }
    INorrorelFilter SelectFromListFilter { set; }
    ICommand ExtraCommand { get; set; }
    Func<object, object> ListViewInvalidator { set; }
    Action RefreshListViewInvalidatorCache { set; }
    bool ActOnAsyncNotification { get; set; }
    event EventHandler<EntitiesSelectedEventArgs> EntitiesSelected;
}

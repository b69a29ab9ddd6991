/*
 * Exposes a settable current view name beside a dictionary of views keyed by object.
 */
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface ICanHaveMultipleViews
{
    string CurrentView { get; set; }

    IDictionary<object, object> Views { get; }
}

/*
 * Declares one selected item with a settable selection callback, and a covariant sequence of
 * several selected items.
 */
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasSelectedItem
{
    object SelectedItem { get; }

    Action<object> OnItemSelected { get; set; }
}

public interface IHasSelectedItems<out T>
{
    IEnumerable<T> SelectedItems { get; }
}

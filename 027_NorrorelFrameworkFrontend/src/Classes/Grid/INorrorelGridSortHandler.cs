/*
 * Custom comparison of two rows for one column and ListSortDirection, returning a
 * NorrorelGridSortResult.
 */
using System.ComponentModel;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridSortHandler
{
    NorrorelGridSortResult HandleSort(object row1, object row2, ListSortDirection sortDirection, string columnName);
}

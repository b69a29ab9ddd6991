/*
 * Carries a sort comparison result and whether it was handled.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridSortResult
    {
        public int SortResult { get; set; }

        public bool Handled { get; set; }
    }
}

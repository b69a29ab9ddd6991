/*
 * Grid cell on the dashboard, given by row and column and compared by value, so == and hashing
 * treat two positions with equal coordinates as the same.
 */
using System.Numerics;

namespace Norrorel.Framework.Frontend.Classes.Dashboard;

public struct NorrorelDashboardPosition
{
    public int Row { get; set; }
    
    public int Column { get; set; }
    
    /// <summary>
    /// Column comes first: new NorrorelDashboardPosition(2, 5) gives Column 2 and Row 5.
    /// </summary>
    public NorrorelDashboardPosition(int column, int row)
    {
        Row = row;
        Column = column;
    }

    public override bool Equals(object? obj) =>
        obj is NorrorelDashboardPosition other && Row == other.Row && Column == other.Column;

    public override int GetHashCode() => HashCode.Combine(Row, Column);

    public static bool operator ==(NorrorelDashboardPosition left, NorrorelDashboardPosition right) => left.Equals(right);

    public static bool operator !=(NorrorelDashboardPosition left, NorrorelDashboardPosition right) => !left.Equals(right);
}

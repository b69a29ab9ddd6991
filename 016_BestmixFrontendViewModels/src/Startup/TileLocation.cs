/*
 * Represents a tile's grid placement as an immutable column, row and the two spans, compared by
 * value on all four fields. The extension methods build a new location with some fields replaced
 * and the rest copied. Moving a tile therefore means assigning a new value to
 * NorrorelTile.Location, whose setter uses == to skip equal values.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Startup
{
	public struct TileLocation : IEquatable<TileLocation>
	{
		/// <summary>
		/// Column and row -1 with both spans 1; every NorrorelTile constructor starts a tile here.
		/// </summary>
		public static readonly TileLocation Default = new TileLocation(-1, 1, -1, 1);

		public TileLocation(int column, int columnSpan, int row, int rowSpan)
		{
			Column = column;
			ColumnSpan = columnSpan;
			Row = row;
			RowSpan = rowSpan;
		}

		public int Column { get; }
		public int ColumnSpan { get; }
		public int Row { get; }
		public int RowSpan { get; }

		public bool Equals(TileLocation other)
			=> Column == other.Column && Row == other.Row && ColumnSpan == other.ColumnSpan && RowSpan == other.RowSpan;

		public override bool Equals(object obj)
			=> obj is TileLocation tileLocation && Equals(tileLocation);

		/// <summary>
		/// A weighted sum of the four fields, so equal locations always hash equally. For Default
		/// this is -1 + 13*(-1) + 97*1 + 197*1 = 280.
		/// </summary>
		public override int GetHashCode()
			=> Column + 13*Row + 97*ColumnSpan + 197*RowSpan;

		public static bool operator ==(TileLocation t1, TileLocation t2) => t1.Equals(t2);

		public static bool operator !=(TileLocation t1, TileLocation t2) => !t1.Equals(t2);
	}

	public static class TileLocationExtensions
	{
		public static TileLocation WithColumn(this TileLocation tileLocation, int newColumn)
			=> new TileLocation(newColumn, tileLocation.ColumnSpan, tileLocation.Row, tileLocation.RowSpan);

		public static TileLocation WithRow(this TileLocation tileLocation, int newRow)
			=> new TileLocation(tileLocation.Column, tileLocation.ColumnSpan, newRow, tileLocation.RowSpan);

		public static TileLocation WithPosition(this TileLocation tileLocation, int newColumn, int newRow)
			=> new TileLocation(newColumn, tileLocation.ColumnSpan, newRow, tileLocation.RowSpan);

		/// <summary>
		/// Tuple overload of WithPosition; the spans are kept from the source location.
		/// </summary>
		public static TileLocation WithPosition(this TileLocation tileLocation, (int newColumn, int newRow) newPosition)
			=> new TileLocation(newPosition.newColumn, tileLocation.ColumnSpan, newPosition.newRow, tileLocation.RowSpan);

		public static TileLocation WithSpan(this TileLocation tileLocation, int newColumnSpan, int newRowSpan)
			=> new TileLocation(tileLocation.Column, newColumnSpan, tileLocation.Row, newRowSpan);
	}
}

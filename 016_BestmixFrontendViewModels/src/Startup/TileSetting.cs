/*
 * Stores one tile's placement as separate type, code, column, row and span properties with change
 * notification. Each setter skips equal values. The type and code setters also announce
 * NorrorelTileDomainKey, which is derived from both.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Startup
{
	public class TileSetting : OverwritableObject
	{
		private NorrorelTileType _norrorelTileType = default;
		private string _norrorelTileCode = default;
		/// <summary>
		/// A new setting has all four grid values at 0, unlike TileLocation.Default.
		/// </summary>
		private int _column = default;
		private int _row = default;
		private int _columnSpan = default;
		private int _rowSpan = default;

		public NorrorelTileType NorrorelTileType
		{
			get
			{
				return _norrorelTileType;
			}

			set
			{
				if (_norrorelTileType == value)
				{
					return;
				}

				_norrorelTileType = value;
				NotifyOfPropertyChange("NorrorelTileDomainKey");
				NotifyOfPropertyChange("NorrorelTileType");
			}
		}

		public string NorrorelTileCode
		{
			get
			{
				return _norrorelTileCode;
			}

			set
			{
				if (string.Equals(_norrorelTileCode, value, StringComparison.Ordinal))
				{
					return;
				}

				_norrorelTileCode = value;
				NotifyOfPropertyChange("NorrorelTileDomainKey");
				NotifyOfPropertyChange("NorrorelTileCode");
			}
		}

		public int Column
		{
			get
			{
				return _column;
			}

			set
			{
				if (_column == value)
				{
					return;
				}

				_column = value;
				NotifyOfPropertyChange("Column");
			}
		}

		public int Row
		{
			get
			{
				return _row;
			}

			set
			{
				if (_row == value)
				{
					return;
				}

				_row = value;
				NotifyOfPropertyChange("Row");
			}
		}

		public int ColumnSpan
		{
			get
			{
				return _columnSpan;
			}

			set
			{
				if (_columnSpan == value)
				{
					return;
				}

				_columnSpan = value;
				NotifyOfPropertyChange("ColumnSpan");
			}
		}

		public int RowSpan
		{
			get
			{
				return _rowSpan;
			}

			set
			{
				if (_rowSpan == value)
				{
					return;
				}

				_rowSpan = value;
				NotifyOfPropertyChange("RowSpan");
			}
		}

		/// <summary>
		/// Must match NorrorelTile.DomainKey, since both go through the same key builder; a setting is
		/// matched to its tile by this key.
		/// </summary>
		public string NorrorelTileDomainKey => NorrorelTile.CreateDomainKey(NorrorelTileType, NorrorelTileCode);

		/// <summary>
		/// Write-only shortcut: assigning a name makes this an OverviewShortCut tile whose code is
		/// that name. Type is set before code, and each setter that actually changes raises its own
		/// NorrorelTileDomainKey notification. Up to two key changes can therefore be announced.
		/// </summary>
		public string DomainTypeName
		{
			set
			{
				NorrorelTileType = NorrorelTileType.OverviewShortCut;
				NorrorelTileCode = value;
			}
		}
	}
}

using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Startup
{
	/// <summary>
	/// Saved grid placement of one tile, identified by tile type and code. Setters skip unchanged
	/// values, so notifications fire only on a real change.
	/// </summary>
	public class TileSetting : OverwritableObject
	{
		private NorrorelTileType rqr = default;
		private string rqs = default;
		private int rqt = default;
		private int rqu = default;
		private int rqv = default;
		private int rqw = default;

		public NorrorelTileType NorrorelTileType
		{
			get
			{
				return rqr;
			}

			set
			{
				if (rqr == value)
				{
					return;
				}

				rqr = value;
				// The domain key is computed from type and code, so bindings to it must hear about
				// every change of either.
				NotifyOfPropertyChange("NorrorelTileDomainKey");
				NotifyOfPropertyChange("NorrorelTileType");
			}
		}

		public string NorrorelTileCode
		{
			get
			{
				return rqs;
			}

			set
			{
				// Ordinal comparison: codes differing only in case or culture count as different
				// tiles.
				if (string.Equals(rqs, value, StringComparison.Ordinal))
				{
					return;
				}

				rqs = value;
				NotifyOfPropertyChange("NorrorelTileDomainKey");
				NotifyOfPropertyChange("NorrorelTileCode");
			}
		}

		public int Column
		{
			get
			{
				return rqt;
			}

			set
			{
				if (rqt == value)
				{
					return;
				}

				rqt = value;
				NotifyOfPropertyChange("Column");
			}
		}

		public int Row
		{
			get
			{
				return rqu;
			}

			set
			{
				if (rqu == value)
				{
					return;
				}

				rqu = value;
				NotifyOfPropertyChange("Row");
			}
		}

		public int ColumnSpan
		{
			get
			{
				return rqv;
			}

			set
			{
				if (rqv == value)
				{
					return;
				}

				rqv = value;
				NotifyOfPropertyChange("ColumnSpan");
			}
		}

		public int RowSpan
		{
			get
			{
				return rqw;
			}

			set
			{
				if (rqw == value)
				{
					return;
				}

				rqw = value;
				NotifyOfPropertyChange("RowSpan");
			}
		}

		/// <summary>
		/// Must match NorrorelTile.DomainKey, since both go through the same key builder; a setting is
		/// matched to its tile by this key.
		/// </summary>
		public string NorrorelTileDomainKey => NorrorelTile.CreateDomainKey(NorrorelTileType, NorrorelTileCode);

		/// <summary>
		/// Write-only: assigning a name turns this into an overview shortcut whose code is that
		/// name.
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

using System;
using System.ComponentModel;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Startup
{
	/// <summary>
	/// One start-screen tile; a new tile is placed at TileLocation.Default until a location is
	/// assigned.
	/// </summary>
	public class NorrorelTile : PropertyChangedBase, ICloneable
	{
		private NorrorelTileType rqx = default;
		private string rqy = default;
		private NorrorelColor rqz = default;
		private NorrorelImage rra = default;
		private NorrorelTranslateToken rrb = default;
		private Action rrc = default;
		private bool rrd = default;
		private TileLocation rre = default;
		private bool rrf = default;

		public NorrorelTile(NorrorelTileType type, string code, NorrorelColor color, NorrorelImage image, NorrorelTranslateToken token, Action clickAction = null)
		{
			Type = type;
			Code = code;
			Color = color;
			Image = image;
			Token = token;
			ClickAction = clickAction;

			// Assigned last so a tile starts unplaced even though the constructor takes no
			// location.
			Location = TileLocation.Default;
		}

		public string DomainKey => CreateDomainKey(Type, Code);

		/// <summary>
		/// Delegates to the same builder TileSetting uses, so a tile and its saved setting produce
		/// equal keys for equal type and code.
		/// </summary>
		public static string CreateDomainKey(NorrorelTileType type, string code)
			=> OverwritableObject.CreateDomainKey(type, code);

		public NorrorelTileType Type
		{
			get
			{
				return rqx;
			}

			set
			{
				if (rqx == value)
				{
					return;
				}

				rqx = value;
				// DomainKey and IsTaskDefinition both derive from Type and have no setter of their
				// own, so they are raised here.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainKey)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTaskDefinition)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
			}
		}

		public string Code
		{
			get
			{
				return rqy;
			}

			set
			{
				// Ordinal, matching TileSetting.NorrorelTileCode, so both sides agree on when a code
				// changed.
				if (string.Equals(rqy, value, StringComparison.Ordinal))
				{
					return;
				}

				rqy = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainKey)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Code)));
			}
		}

		public NorrorelColor Color
		{
			get
			{
				return rqz;
			}

			set
			{
				if (Equals(rqz, value))
				{
					return;
				}

				rqz = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Color)));
			}
		}

		public NorrorelImage Image
		{
			get
			{
				return rra;
			}

			set
			{
				if (Equals(rra, value))
				{
					return;
				}

				rra = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
			}
		}

		public NorrorelTranslateToken Token
		{
			get
			{
				return rrb;
			}

			set
			{
				if (Equals(rrb, value))
				{
					return;
				}

				rrb = value;
				// TokenTranslatedValue reads through Token, so swapping the token must refresh the
				// caption binding.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TokenTranslatedValue)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Token)));
			}
		}

		public Action ClickAction
		{
			get
			{
				return rrc;
			}

			set
			{
				if (Equals(rrc, value))
				{
					return;
				}

				rrc = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ClickAction)));
			}
		}

		public bool IsSelected
		{
			get
			{
				return rrd;
			}

			set
			{
				if (rrd == value)
				{
					return;
				}

				rrd = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
			}
		}

		public TileLocation Location
		{
			get
			{
				return rre;
			}

			set
			{
				// TileLocation compares by value, so assigning an equal location raises nothing.
				if (rre == value)
				{
					return;
				}

				rre = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Location)));
			}
		}

		/// <summary>
		/// Throws when Token is null.
		/// </summary>
		public string TokenTranslatedValue => Token.TokenTranslatedValue;

		public bool IsTaskDefinition => Type == NorrorelTileType.TaskDefinition;

		public bool InEditMode
		{
			get
			{
				return rrf;
			}

			set
			{
				if (rrf == value)
				{
					return;
				}

				rrf = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(InEditMode)));
			}
		}

		/// <summary>
		/// IsSelected and InEditMode are not copied; the clone starts unselected and out of edit
		/// mode. Other members are shared references, not copies.
		/// </summary>
		public NorrorelTile Clone()
		{
			var clone = new NorrorelTile(Type, Code, Color, Image, Token, ClickAction)
				{
					Location = Location,
				};

			return clone;
		}

		object ICloneable.Clone() => Clone();
	}
}

/*
 * Holds the bindable state of one startup tile: type, code, colour, image, translation token,
 * click action, grid location, and the selected and edit-mode flags. Each setter returns early
 * when the new value equals the stored one. Otherwise it raises PropertyChanged for its own name
 * and for any computed property that reads it. DomainKey goes through the same static helper as
 * TileSetting, so equal type and code give equal keys on both sides.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Startup
{
	public class NorrorelTile : PropertyChangedBase, ICloneable
	{
		private NorrorelTileType _type = default;
		private string _code = default;
		private NorrorelColor _color = default;
		private NorrorelImage _image = default;
		private NorrorelTranslateToken _token = default;
		private Action _clickAction = default;
		private bool _isSelected = default;
		private TileLocation _location = default;
		private bool _inEditMode = default;

		public NorrorelTile(NorrorelTileType type, string code, NorrorelColor color, NorrorelImage image, NorrorelTranslateToken token, Action clickAction = null)
		{
			Type = type;
			Code = code;
			Color = color;
			Image = image;
			Token = token;
			ClickAction = clickAction;

			// Every new tile starts at TileLocation.Default (column and row -1, spans 1). Clone
			// overrides this through its object initializer, which runs after the constructor.
			Location = TileLocation.Default;
		}

		public string DomainKey => CreateDomainKey(Type, Code);

		public static string CreateDomainKey(NorrorelTileType type, string code)
			=> OverwritableObject.CreateDomainKey(type, code);

		public NorrorelTileType Type
		{
			get
			{
				return _type;
			}

			set
			{
				if (_type == value)
				{
					return;
				}

				_type = value;
				// DomainKey and IsTaskDefinition are computed from Type, so listeners also get
				// change events for them. Nothing is raised when the value is unchanged.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainKey)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTaskDefinition)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
			}
		}

		public string Code
		{
			get
			{
				return _code;
			}

			set
			{
				// Ordinal, matching TileSetting.NorrorelTileCode, so both sides agree on when a code
				// changed.
				if (string.Equals(_code, value, StringComparison.Ordinal))
				{
					return;
				}

				_code = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(DomainKey)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Code)));
			}
		}

		public NorrorelColor Color
		{
			get
			{
				return _color;
			}

			set
			{
				if (Equals(_color, value))
				{
					return;
				}

				_color = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Color)));
			}
		}

		public NorrorelImage Image
		{
			get
			{
				return _image;
			}

			set
			{
				if (Equals(_image, value))
				{
					return;
				}

				_image = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Image)));
			}
		}

		public NorrorelTranslateToken Token
		{
			get
			{
				return _token;
			}

			set
			{
				if (Equals(_token, value))
				{
					return;
				}

				_token = value;
				// TokenTranslatedValue reads through Token and has no setter, so its change is
				// announced here.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(TokenTranslatedValue)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Token)));
			}
		}

		public Action ClickAction
		{
			get
			{
				return _clickAction;
			}

			set
			{
				// Object.Equals on delegates compares target and method, so assigning a new
				// delegate for the same method on the same instance raises no event.
				if (Equals(_clickAction, value))
				{
					return;
				}

				_clickAction = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ClickAction)));
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}

			set
			{
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
			}
		}

		public TileLocation Location
		{
			get
			{
				return _location;
			}

			set
			{
				if (_location == value)
				{
					return;
				}

				_location = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Location)));
			}
		}

		/// <summary>
		/// Dereferences Token, so a tile built with a null token throws when this is read.
		/// </summary>
		public string TokenTranslatedValue => Token.TokenTranslatedValue;

		public bool IsTaskDefinition => Type == NorrorelTileType.TaskDefinition;

		public bool InEditMode
		{
			get
			{
				return _inEditMode;
			}

			set
			{
				if (_inEditMode == value)
				{
					return;
				}

				_inEditMode = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(InEditMode)));
			}
		}

		/// <summary>
		/// Passes the same Type, Code, Color, Image, Token and ClickAction values to the
		/// constructor and copies Location. IsSelected and InEditMode are not carried over, so the
		/// clone starts unselected and out of edit mode.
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

/*
 * Abstract base for ribbon and context menu entries. It holds a tree of child items, a caption
 * token, an image, visibility and access expressions, a priority and a context menu type. Each
 * mutable property compares with the old value and raises PropertyChanged only on change. The two
 * main constructors differ in where caption and image come from. The token form wraps Token and
 * Image in lambdas for DynamicToken and DynamicImage. The expression form takes caller lambdas and
 * sets HasDynamicImage. Dispose clears the visibility and access expressions and disposes the
 * child collection.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;

namespace Norrorel.Framework.Frontend.Classes.Menu;

/// <summary>
///     base class for all buttons in a ribbon
/// </summary>
public abstract class NorrorelMenuItem : IHasImageWithToolTip, IDisposable, INotifyPropertyChanged
{
	private NorrorelMenuItemCollection _items;
	private Expression<Func<NorrorelTranslateToken>> _dynamicToken;
	private int _priority;
	private bool _isVisible;
	private bool _hasDynamicImage;
	private Expression<Func<bool>> _dynamicIsVisible;
	private Expression<Func<bool>> _hasAccess;
	/// <summary>
	/// Starts at None, but the token constructor overwrites it with its image argument, which may
	/// be null.
	/// </summary>
	private NorrorelImage _image = NorrorelImage.None;
	private Expression<Func<NorrorelImage>> _dynamicImage;
	private ContextMenuItemType _contextMenuItemType;

	/// <summary>
	/// Every item starts with an empty child collection and ContextMenuItemType.All, since both
	/// other constructors chain here first.
	/// </summary>
	protected NorrorelMenuItem()
	{
		Items = new NorrorelMenuItemCollection();
		ContextMenuItemType = ContextMenuItemType.All;
	}

	/// <summary>
	///     Used to create ribbon menu elements with a token and image
	/// </summary>
	/// <param name="token"></param>
	/// <param name="image"></param>
	protected NorrorelMenuItem(NorrorelTranslateToken token, NorrorelImage image = null) : this()
	{
		// Checked before the name is derived, because TokenName is read from the token on the next
		// step.
		if (token == null)
			throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Token cannot be null when trying to instantiate {nameof(NorrorelMenuItem)} of type {GetType().Name}");

		Name = token.TokenName.ConvertToSafeName();
		Image = image;
		// Token is get-only and left null for Empty, so Tooltip and OrderByToken see null for such
		// items.
		if (token != NorrorelTranslateToken.Empty)
			Token = token;

		// These lambdas read the properties at invocation time, so a later Image assignment is
		// reflected when DynamicImage is compiled and invoked.
		DynamicToken = () => Token;
		DynamicImage = () => Image;
	}

	/// <summary>
	///     Used to create ribbon menu elements with a dynmaic token and image
	/// </summary>
	/// <param name="dynamicToken"></param>
	/// <param name="dynamicImage"></param>
	protected NorrorelMenuItem(Expression<Func<NorrorelTranslateToken>> dynamicToken, Expression<Func<NorrorelImage>> dynamicImage, string name) : this()
	{
		Name = name;
		DynamicToken = dynamicToken;
		DynamicImage = dynamicImage;
		// Only this constructor sets the flag, and its private setter keeps it that way. Token
		// stays null here.
		HasDynamicImage = true;
	}

	public NorrorelMenuItemCollection Items
	{
		get => _items;
		set
		{
			// Equality on the collection is by reference, so reassigning the same instance raises
			// nothing.
			if (Equals(_items, value)) return;
			_items = value;
			OnPropertyChanged(nameof(Items));
		}
	}

	public string Name { get; set; }

	public NorrorelTranslateToken Token { get; }

	public Expression<Func<NorrorelTranslateToken>> DynamicToken
	{
		get => _dynamicToken;
		set
		{
			if (Equals(_dynamicToken, value)) return;
			_dynamicToken = value;
			OnPropertyChanged(nameof(DynamicToken));
		}
	}

	public int Priority
	{
		get => _priority;
		set
		{
			if (_priority == value) return;
			_priority = value;
			OnPropertyChanged(nameof(Priority));
		}
	}

	/// <summary>
	/// Null whenever Token is null, for example with an Empty token or the expression constructor.
	/// </summary>
	public string Tooltip => Token?.TokenTranslatedTooltip;

	public bool IsVisible
	{
		get => _isVisible;
		set
		{
			if (_isVisible == value) return;

			_isVisible = value;
			OnPropertyChanged(nameof(IsVisible));
		}
	}

	public bool HasDynamicImage
	{
		get => _hasDynamicImage;
		// Private, so callers cannot claim a dynamic image without supplying the expressions.
		private set
		{
			if (_hasDynamicImage == value) return;
			_hasDynamicImage = value;
			OnPropertyChanged(nameof(HasDynamicImage));
		}
	}

	/// <summary>
	/// Indicates how to check if a button is visible.
	/// Default is null.
	/// </summary>
	public Expression<Func<bool>> DynamicIsVisible
	{
		get => _dynamicIsVisible;
		set
		{
			if (Equals(_dynamicIsVisible, value)) return;
			_dynamicIsVisible = value;
			OnPropertyChanged(nameof(DynamicIsVisible));
		}
	}

	/// <summary>
	/// use to set if user has access
	/// if user has no access button is disabled
	/// </summary>
	public Expression<Func<bool>> HasAccess
	{
		get => _hasAccess;
		set
		{
			if (Equals(_hasAccess, value)) return;
			_hasAccess = value;
			OnPropertyChanged(nameof(HasAccess));
		}
	}

	public NorrorelImage Image
	{
		get => _image;
		set
		{
			if (Equals(_image, value)) return;
			_image = value;
			OnPropertyChanged(nameof(Image));
		}
	}

	public Expression<Func<NorrorelImage>> DynamicImage
	{
		get => _dynamicImage;
		set
		{
			if (Equals(_dynamicImage, value)) return;
			_dynamicImage = value;
			OnPropertyChanged(nameof(DynamicImage));
		}
	}

	/// <summary>
	/// Always NullToken, whatever the item's own token or image is.
	/// </summary>
	public NorrorelTranslateToken ImageTooltip => NorrorelTranslateToken.NullToken;

	public ContextMenuItemType ContextMenuItemType
	{
		get => _contextMenuItemType;
		set
		{
			if (_contextMenuItemType == value) return;
			_contextMenuItemType = value;
			OnPropertyChanged(nameof(ContextMenuItemType));
		}
	}

	/// <summary>
	/// Returns this so calls can be chained while building a menu tree.
	/// </summary>
	public NorrorelMenuItem Add(params NorrorelMenuItem[] items)
	{
		Items.AddRange(items);
		return this;
	}

	public NorrorelMenuItem Add(NorrorelMenuItemCollection items)
	{
		Items.AddRange(items);
		return this;
	}

	/// <summary>
	/// Virtual so subclasses can release their own resources; an override should call this base.
	/// </summary>
	public virtual void Dispose()
	{
		// Setting these to null raises PropertyChanged, so subscribers still attached at dispose
		// time are notified.
		DynamicIsVisible = null;
		HasAccess = null;
		// Null-conditional because Items has a public setter and may have been set to null.
		Items?.Dispose();
	}

	#region INotifyPropertyChanged

	/// <summary>
	/// Applies NonSerialized to the compiler-generated backing field, so handlers are left out when
	/// the item is serialized.
	/// </summary>
	[field: NonSerialized]
	public event PropertyChangedEventHandler PropertyChanged;

	protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

	protected void OnPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

	#endregion
}

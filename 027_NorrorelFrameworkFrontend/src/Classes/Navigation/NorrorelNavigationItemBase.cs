namespace Norrorel.Framework.Frontend.Classes.Navigation;

using System;
using System.ComponentModel;
using Norrorel.Framework.Extensions;
using NorrorelEnums;
using Exceptions;
using PropertyChanged;

/// <summary>
/// Class NorrorelNavigationItemBase.
/// Implements the <see cref="INotifyPropertyChanged" />
/// Implements the <see cref="IDisposable" />
/// </summary>
/// <seealso cref="INotifyPropertyChanged" />
/// <seealso cref="IDisposable" />
[AddINotifyPropertyChangedInterface]
public abstract class NorrorelNavigationItemBase : IDisposable, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; set; }

    /// <summary>
    /// Gets the token.
    /// </summary>
    /// <value>The token.</value>
    public NorrorelTranslateToken Token { get; }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    /// <value>The image.</value>
    public NorrorelImage Image { get; set; }

    /// <summary>
    /// Gets or sets the on selected.
    /// </summary>
    /// <value>The on selected.</value>
    public Func<NorrorelNavigationItemBase, Task>? OnSelected { get; set; }

    /// <summary>
    /// Gets or sets the tag.
    /// </summary>
    /// <value>The tag.</value>
    public object? Tag { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItemBase"/> class.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="image">The image.</param>
    /// <param name="onSelected">The on selected.</param>
    /// <param name="tag">The tag.</param>
    /// <exception cref="NorrorelException">
    /// throws Norrorel Exception when it has been incorrectly instanciated
    /// </exception>
    protected NorrorelNavigationItemBase(NorrorelTranslateToken token, NorrorelImage image, Func<NorrorelNavigationItemBase, Task>? onSelected = null, object? tag = null)
    {
        // A token is required because both the lookup key and Name are derived from it.
        if (token == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Token cannot be null when trying to instanciate NorrorelMenuItem of type {this.GetType().Name}");
        }

        this.Token = token;
        // Name comes from the token name and is what the collection's string indexer matches on.
        this.Name = token.TokenName.ConvertToSafeName();
        this.OnSelected = onSelected;
        this.Tag = tag;
        this.Image = image;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public virtual void Dispose()
    {
        // Releasing the callback and tag drops references held by closures so disposed items do
        // not keep their targets alive.
        this.OnSelected = null;
        this.Tag = null;
    }
}

using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <inheritdoc />
public class NorrorelDropDownButton : DropDownButton, Framework.DomainObjectInterfaces.IHasTranslateToken
{
    /// <summary>
    ///     Identifies for the <see cref="TranslateToken" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty TranslateTokenProperty =
        DependencyProperty.Register(nameof(TranslateToken), typeof(NorrorelTranslateToken), typeof(NorrorelDropDownButton),
            new PropertyMetadata(NorrorelTranslateToken.MissingToken));

    /// <summary>
    ///     Identifies for the <see cref="DropDownItems" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty DropDownItemsProperty =
        DependencyProperty.Register(nameof(DropDownItems), typeof(NorrorelMenuItemCollection),
            typeof(NorrorelDropDownButton), new PropertyMetadata(null, OnDropDownItemsChanged));

    /// <summary>
    ///     Identifies for the <see cref="ImageSize" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ImageSizeProperty =
        DependencyProperty.Register(nameof(ImageSize), typeof(NorrorelImageSize), typeof(NorrorelDropDownButton),
            new PropertyMetadata(NorrorelImageSize.Size16));

    /// <summary>
    ///     Identifies for the <see cref="Image" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register(nameof(Image), typeof(NorrorelImage), typeof(NorrorelDropDownButton),
            new PropertyMetadata(NorrorelImage.NotSet, ImageChanged));

    /// <inheritdoc />
    public NorrorelDropDownButton()
    {
        // Lets the popup take the width of its widest menu item instead of the button's width.
        PopupAutoWidth = true;
        HorizontalAlignment = HorizontalAlignment.Left;
        // The popup is always a PopupMenu; OnDropDownItemsChanged casts PopupContent back to
        // PopupMenu, so replacing it with another type makes that cast throw.
        PopupContent = new PopupMenu();
        // Uses the ImageSize default (Size16) because no property has been set yet; a later Image
        // change redraws the glyph with the size current at that moment.
        Glyph = NorrorelImage.Dots.ToImageSource(ImageSize);
        GlyphAlignment = System.Windows.Controls.Dock.Left;
        Padding = new Thickness(10, 4, 10, 4);
        // The negative left padding pulls the arrow area back over the right padding, and the
        // empty DrawingImage below hides the arrow, so only the glyph shows.
        ArrowPadding = new Thickness(-10, 0, 0, 0);
        ArrowGlyph = new System.Windows.Media.DrawingImage();
    }

    /// <inheritdoc />
    protected override void OnInitialized(EventArgs e)
    {
        // Bound before base initialization so the tooltip follows the translated text of whatever
        // token is set, including later changes.
        this.BindTo(ToolTipProperty, () => TranslateToken.TokenTranslatedValue);
        base.OnInitialized(e);
    }

    /// <summary>
    ///     Gets or sets the token to be translated via the ITranslateService.
    ///     Translate method
    /// </summary>
    public NorrorelTranslateToken TranslateToken
    {
        get => (NorrorelTranslateToken)GetValue(TranslateTokenProperty);
        set => SetValue(TranslateTokenProperty, value);
    }

    /// <summary>
    ///     Gets or sets the drop down items.
    /// </summary>
    public NorrorelMenuItemCollection DropDownItems
    {
        get => (NorrorelMenuItemCollection)GetValue(DropDownItemsProperty);
        set => SetValue(DropDownItemsProperty, value);
    }

    /// <summary>
    ///     Called from <see cref="DropDownItemsProperty" />
    /// </summary>
    private static void OnDropDownItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null collection leaves the previous menu items in place; only a new non-null
        // collection rebuilds the menu.
        if (e.NewValue is not NorrorelMenuItemCollection collection)
        {
            return;
        }

        var dropDownButton = (NorrorelDropDownButton)d;
        var popupMenu = (PopupMenu)dropDownButton.PopupContent;
        // The menu is rebuilt from scratch each time, so assigning the same items twice never
        // duplicates them.
        popupMenu.Items.Clear();
        // Makes the button own a bar name scope so the items built below resolve names within this
        // button rather than an outer bar manager.
        dropDownButton.SetValue(BarNameScope.IsScopeOwnerProperty, true);
        var menuControlBuilder = new NorrorelMenuControlBuilder();
        menuControlBuilder.AddChildren(popupMenu.Items, collection, null, null, ToolBarStyle.Default);
    }

    /// <summary>
    ///     Gets or sets the size of the image.
    /// </summary>
    public NorrorelImageSize ImageSize
    {
        get => (NorrorelImageSize)GetValue(ImageSizeProperty);
        set => SetValue(ImageSizeProperty, value);
    }

    /// <summary>
    ///     Called from <see cref="ImageProperty" />
    /// </summary>
    private static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var norrorelDropDownButton = (NorrorelDropDownButton)d;
        var newValue = (NorrorelImage)e.NewValue;
        // The glyph is redrawn only when Image changes; changing ImageSize alone does not resize
        // an existing glyph.
        norrorelDropDownButton.Glyph = newValue.ToImageSource(norrorelDropDownButton.ImageSize);
    }

    /// <summary>
    ///     Gets or sets the image.
    /// </summary>
    public NorrorelImage Image
    {
        get => (NorrorelImage)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }
}

/*
 * Turns trees of menu item objects into two kinds of UI. CreateContextMenu builds a WPF
 * ContextMenu of MenuItem and Separator controls, and each button's keyboard shortcut becomes an
 * InputBinding on an owning control. AddChildren fills a caller-supplied list with DevExpress bar
 * items, choosing a builder by item type; split and dropdown buttons call AddChildren again to
 * fill their popup menus. Button lists produce no item directly but an observer, which is kept in
 * ButtonListObservers until Dispose releases it. The group header template is cached in a static
 * field shared by every builder instance.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.WpfControls.Controls.BarItems;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors.Settings;
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Menu;

/// <summary>
/// Builds WPF context menus and DevExpress bar items from NorrorelMenuItem trees; owns the button
/// list observers it creates and releases them in Dispose.
/// </summary>
public class NorrorelMenuControlBuilder : IDisposable
{
    /// <summary>
    /// Created on the first call to CreateGroupHeaderTemplate, then reused by all grouped-action
    /// popups of all builder instances.
    /// </summary>
    private static DataTemplate? _groupHeaderTemplate;

    /// <summary>
    /// A null list yields null rather than an empty menu. Without an explicit control, the new
    /// ContextMenu itself becomes the owner of the shortcut InputBindings created for its buttons.
    /// </summary>
    public ContextMenu? CreateContextMenu(IList<NorrorelMenuItem>? children, Control? wpfcontrol = null)
    {
        if (children == null)
        {
            return null;
        }

        var cm = new ContextMenu();
        foreach (var subitem in children)
        {
            cm.Items.Add(CreateMenuItem(subitem, wpfcontrol ?? cm));
        }

        return cm;
    }

    /// <summary>
    /// Separators return at once and carry no header, icon or command. Header and tooltip are bound
    /// through BindTo lambda expressions on the item's token rather than copied as strings.
    /// </summary>
    private Control CreateMenuItem(NorrorelMenuItem item, Control wpfcontrol)
    {
        if (item is NorrorelMenuSeparator s)
        {
            return new Separator();
        }

        var menuItem = new MenuItem();
        menuItem.BindTo(HeaderedItemsControl.HeaderProperty, () => item.Token.TokenTranslatedValue);
        menuItem.BindTo(FrameworkElement.ToolTipProperty, () => item.Token.TokenTranslatedTooltip);
        // Only items implementing IHasImageWithToolTip get an icon, always at the 16-pixel size.
        if (item is IHasImageWithToolTip one)
        {
            menuItem.Icon = one.Image.ToImageControl(NorrorelImageSize.Image16);
        }

        if (item is NorrorelMenuButton btn)
        {
            // The gesture comes from the command itself; the shown text is formatted for the
            // current UI culture. A button whose command has no gesture gets null text and no
            // InputBinding.
            KeyGesture? keyGesture = btn.Command.ToKeyGesture();
            menuItem.InputGestureText = keyGesture?.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            menuItem.Command = btn.Command;
            menuItem.CommandParameter = btn.CommandParameter;
            if (keyGesture != null)
            {
                // The binding sits on the owning control, so the shortcut runs the command without
                // opening the menu; it is created without a parameter, so the shortcut passes null
                // where a click passes btn.CommandParameter.
                wpfcontrol.InputBindings.Add(new InputBinding(menuItem.Command, keyGesture));
            }
        }

        // Submenu items are added as child items of the menu item, and they register shortcuts on
        // the same owning control.
        if (item.Items != null)
        {
            foreach (var subitem in item.Items)
            {
                menuItem.Items.Add(CreateMenuItem(subitem, wpfcontrol));
            }
        }
        return menuItem;
    }

    /// <summary>
    /// Entry point for bar and ribbon lists. paramBinding and style are passed unchanged to every
    /// direct child, and parentName is used only in the error text for unsupported item types.
    /// </summary>
    public void AddChildren(
        IList parentlist,
        IList<NorrorelMenuItem>? children,
        string? parentName = null,
        Expression<Func<object?>>? paramBinding = null,
        ToolBarStyle style = ToolBarStyle.Default
    )
    {
        if (children == null)
        {
            return;
        }

        // Names are made unique before any item is created, because items take their Name from
        // here and the link branches look up bar items by that name.
        children.EnsureUniqueNames();
        // Passed on as keepWhitespace: if no sibling has an image, for example three text-only
        // buttons, containsImage is false and each button hides the glyph column in its popup
        // menu.
        bool containsImage = children.Any(e => e.Image != null);
        foreach (var child in children)
        {
            CreateItem(parentlist, child, parentName, paramBinding, style, containsImage);
        }
    }

    /// <summary>
    /// Public and settable; Dispose disposes whatever observers the list holds at that moment and
    /// then empties it.
    /// </summary>
    public List<NorrorelMenuButtonListObserver> ButtonListObservers { get; set; } = new();

    /// <summary>
    /// The type checks run top to bottom and the first match wins, so a type derived from an
    /// earlier one takes the earlier branch.
    /// </summary>
    private void CreateItem(
        IList parentlist,
        NorrorelMenuItem childitem,
        string? parentName = null,
        Expression<Func<object?>>? paramBinding = null,
        ToolBarStyle style = ToolBarStyle.Default,
        bool keepWhitespace = true
    )
    {
        if (childitem is NorrorelMenuButton button)
        {
            parentlist.Add(CreateButton(button, paramBinding, style, keepWhitespace));
        }
        else if (childitem is NorrorelMenuButtonList l)
        {
            // Nothing is added to parentlist here; the observer gets the target list and the
            // button list, and is kept so Dispose can release it.
            ButtonListObservers.Add(new NorrorelMenuButtonListObserver(parentlist, l));
        }
        else if (childitem is NorrorelMenuSeparator)
        {
            parentlist.Add(new BarItemSeparator());
        }
        else if (childitem is NorrorelMenuButtonLink )
        {
            // Link entries create no new bar item; they refer to an existing item by its
            // BarItemName, which is why names must be unique.
            parentlist.Add(new BarButtonItemLink() { BarItemName = childitem.Name });
        }
        else if (childitem is NorrorelMenuSplitButtonLink)
        {
            parentlist.Add(new BarSplitButtonItemLink() { BarItemName = childitem.Name });
        }
        else if (childitem is NorrorelMenuCombobox comboBox)
        {
            parentlist.Add(CreateComboboxItem(comboBox));
        }
        else if (childitem is NorrorelMenuLookupEdit lookupEdit)
        {
            parentlist.Add(CreateLookupEditItem(lookupEdit));
        }
        else if (childitem is NorrorelMenuGroupedActionButton groupedButton)
        {
            parentlist.Add(CreateGroupedActionButton(groupedButton, style));
        }
        else
        {
            // parentName is null for top-level calls unless the caller gives one, and is
            // "SplitButton:" plus the button name for children of a split button popup.
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                $"The type '{childitem.GetType().Name}' (name:{childitem.Name}) is not a valid child for its parent ({parentName}) in the RibbonControl. Check the hierarchy of the menuItems of the RibbonControl or the ContextMenu");
        }
    }

    private BarButtonItem CreateButton(
        NorrorelMenuButton menuButton,
        Expression<Func<object?>>? paramBinding,
        ToolBarStyle style,
        bool keepWhitespace = true
    )
    {
        BarButtonItem newItem;

        // Split and Dropdown share BarSplitButtonItem and differ later only by ActAsDropDown;
        // Check and Radio share NorrorelBarCheckItem, which the casts further down rely on.
        if (menuButton.Type == NorrorelMenuButton.ButtonType.SplitButton ||
            menuButton.Type == NorrorelMenuButton.ButtonType.DropdownButton)
        {
            newItem = new BarSplitButtonItem();
        }
        else if (menuButton.Type == NorrorelMenuButton.ButtonType.CheckButton ||
                 menuButton.Type == NorrorelMenuButton.ButtonType.RadioButton)
        {
            newItem = new NorrorelBarCheckItem();
        }
        else
        {
            newItem = new BarButtonItem();
        }

        // Set from AddChildren when no sibling carries an image, so popup menus under this item
        // reserve no empty icon column.
        if (!keepWhitespace)
        {
            BarManager.SetShowGlyphsInPopupMenus(newItem, false);
        }

        //for style sidebar setting is necessary before any additional properties are set
        if (style != ToolBarStyle.ButtonBar)
        {
            newItem.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
        }

        newItem.Name = menuButton.Name;
        newItem.Tag = menuButton;
        // Tooltips still show when the command disables the button.
        ToolTipService.SetShowOnDisabled(newItem, true);

        bool useMoreTransparentOpacity = true;
        if (style == ToolBarStyle.ButtonBar)
        {
            NorrorelGlyphImageSecurityAccessOverlay.SetGlyphBindingsForButtonBarItem(newItem, menuButton, useMoreTransparentOpacity);
        }
        else
        {
            NorrorelGlyphImageSecurityAccessOverlay.SetGlyphBindingsForNonButtonBarItem(newItem, menuButton, useMoreTransparentOpacity);
        }

        // Only the right margin can be configured; the other three sides stay 0.
        if (menuButton.RightMargin.HasValue)
        {
            newItem.SetValue(BarItem.MarginProperty, new Thickness(0, 0, menuButton.RightMargin.Value, 0));
        }

        // Two separate bindings on the same dynamic token, one extended to the translated text and
        // one to the translated tooltip, so label and hint follow the token object.
        NorrorelBinding<NorrorelTranslateToken> newContentBinding = new(menuButton.DynamicToken);
        newContentBinding.Path.Path += ".TokenTranslatedValue";
        NorrorelBinding<NorrorelTranslateToken> newHintBinding = new(menuButton.DynamicToken);
        newHintBinding.Path.Path += ".TokenTranslatedTooltip";

        newItem.SetBinding(BarItem.ContentProperty, newContentBinding);
        //if the button has no custom tooltip, bind the tooltip to the hint from the NorrorelMenuButton which is the default tooltip for the button
        if (menuButton.NoHintInTooltip)
        {
            // In this branch the Hint stays unbound and the ToolTip is read once from Tooltip.
            newItem.BindTo(FrameworkContentElement.ToolTipProperty, () => menuButton.Tooltip, BindingMode.OneTime);
        }
        else
        {
            newItem.SetBinding(BarItem.HintProperty, newHintBinding);
        }

        // Visibility is bound OneTime, like most properties here, so it is read once when the
        // binding attaches.
        newItem.BindTo(BarItem.IsVisibleProperty, menuButton.DynamicIsVisible, BindingMode.OneTime);
        newItem.Command = menuButton.Command;
        // Only top-level buttons can get paramBinding; popup children built from the recursive
        // call always fall to the else branch and pass themselves as parameter.
        if (paramBinding != null)
        {
            newItem.BindTo(BarItem.CommandParameterProperty, paramBinding, BindingMode.OneTime);
        }
        else
        {
            //sets a default commandparameter the menu, can only be overwritten by a databinding
            newItem.CommandParameter = newItem;
        }

        // Shows the command's gesture on the bar item; unlike CreateMenuItem, no InputBinding is
        // registered here.
        newItem.KeyGesture = menuButton.Command.ToKeyGesture();

        // Check buttons bind checked state, border highlighting and group index once; radio
        // buttons below bind IsChecked in the default mode and set no group index.
        if (menuButton.Type == NorrorelMenuButton.ButtonType.CheckButton)
        {
            ((NorrorelBarCheckItem)newItem).BindTo(BarCheckItem.IsCheckedProperty, menuButton.IsChecked,
                BindingMode.OneTime);
            ((NorrorelBarCheckItem)newItem).BindTo(NorrorelBarCheckItem.UseBorderHighLightingProperty,
                () => menuButton.UseBorderHighLighting, BindingMode.OneTime);
            ((NorrorelBarCheckItem)newItem).BindTo(BarCheckItem.GroupIndexProperty, () => menuButton.GroupIndex,
                BindingMode.OneTime);
        }

        if (menuButton.Type == NorrorelMenuButton.ButtonType.RadioButton)
        {
            ((NorrorelBarCheckItem)newItem).BindTo(BarCheckItem.IsCheckedProperty, menuButton.IsChecked);
        }

        // ActAsDropDown is true only for Dropdown, so a SplitButton keeps a separately clickable
        // main part. Popup children are built with the default style and no paramBinding, and
        // their own containsImage is computed afresh.
        if (menuButton.Type == NorrorelMenuButton.ButtonType.DropdownButton ||
            menuButton.Type == NorrorelMenuButton.ButtonType.SplitButton)
        {
            ((BarSplitButtonItem)newItem).ActAsDropDown = menuButton.Type == NorrorelMenuButton.ButtonType.DropdownButton;
            var popupMenu = new PopupMenu();
            AddChildren(popupMenu.Items, menuButton.Items, "SplitButton:" + menuButton.Name);
            ((BarSplitButtonItem)newItem).PopupControl = popupMenu;
        }

        // Style layout is applied after the bindings; SideBar sets the display mode again and uses
        // large glyphs on the left, ButtonBar puts glyphs on top with a selector-based content
        // template.
        if (style == ToolBarStyle.ButtonBar)
        {
            newItem.GlyphAlignment = Dock.Top;
            newItem.ContentTemplateSelector = BarButtonItemContentTemplateSelector.Instance;
            newItem.ContentTemplate = null;
        }
        else if (style == ToolBarStyle.SideBar)
        {
            newItem.GlyphAlignment = Dock.Left;
            newItem.GlyphSize = GlyphSize.Large;
            newItem.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
        }

        newItem.BindTo(NorrorelGlyphImageSecurityAccessOverlay.HasAccessProperty, menuButton.HasAccess,
            BindingMode.OneTime);
        // Gives UI automation a stable id taken from the menu button.
        newItem.SetValue(AutomationProperties.AutomationIdProperty, menuButton.AutomationId);
        return newItem;
    }

    /// <summary>
    /// Always a dropdown: the button only opens a popup of grouped commands and has no command of
    /// its own.
    /// </summary>
    private BarButtonItem CreateGroupedActionButton(NorrorelMenuGroupedActionButton menuItem, ToolBarStyle style)
    {
        var newItem = new BarSplitButtonItem();
        newItem.ActAsDropDown = true;
        newItem.Name = menuItem.Name;
        newItem.Tag = menuItem;
        ToolTipService.SetShowOnDisabled(newItem, true);

        if (style == ToolBarStyle.ButtonBar)
        {
            NorrorelGlyphImageSecurityAccessOverlay.SetGlyphBindingsForButtonBarItem(newItem, menuItem, true);
            newItem.ContentTemplateSelector = BarButtonItemContentTemplateSelector.Instance;
            newItem.ContentTemplate = null;
            newItem.GlyphAlignment = Dock.Top;
        }
        else
        {
            NorrorelGlyphImageSecurityAccessOverlay.SetGlyphBindingsForNonButtonBarItem(newItem, menuItem, true);
            newItem.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
        }

        NorrorelBinding<NorrorelTranslateToken> newContentBinding = new(menuItem.DynamicToken);
        newContentBinding.Path.Path += ".TokenTranslatedValue";
        newItem.SetBinding(BarItem.ContentProperty, newContentBinding);

        newItem.BindTo(BarItem.IsVisibleProperty, menuItem.DynamicIsVisible, BindingMode.OneTime);

        newItem.BindTo(NorrorelGlyphImageSecurityAccessOverlay.HasAccessProperty, menuItem.HasAccess,
            BindingMode.OneTime);


        // The popup never shows a glyph column, since the entries are text only.
        var popup = new PopupMenu();
        BarManager.SetShowGlyphsInPopupMenus(popup, false);

        var groups = menuItem.Groups;
        // Each group gets a bold header, then its commands; separators go only between groups, so
        // three groups give two separators. An empty group still shows its header, and an empty
        // group list gives an empty popup.
        for (var gi = 0; gi < groups.Count; gi++)
        {
            var group = groups[gi];
            BarStaticItem headerItem = new BarStaticItem();
            headerItem.ShowBorder = false;
            headerItem.ContentTemplate = CreateGroupHeaderTemplate();
            headerItem.SetBinding(BarItem.ContentProperty,
                new Binding("TokenTranslatedValue") { Source = group.Header, Mode = BindingMode.OneTime });
            popup.Items.Add(headerItem);

            // Each entry pairs a token with a command; no command parameter, icon or key gesture
            // is set.
            foreach ((var token, var command) in group.Items)
            {
                var sub = new BarButtonItem();
                sub.Command = command;
                sub.SetBinding(BarItem.ContentProperty,
                    new Binding("TokenTranslatedValue") { Source = token, Mode = BindingMode.OneTime });
                popup.Items.Add(sub);
            }

            if (gi < groups.Count - 1)
            {
                popup.Items.Add(new BarItemSeparator());
            }
        }

        newItem.PopupControl = popup;

        return newItem;
    }

    /// <summary>
    /// The TextBlock's Text is bound to the whole data context, which is the translated header
    /// string set as the item's content.
    /// </summary>
    private static DataTemplate CreateGroupHeaderTemplate()
    {
        if (_groupHeaderTemplate != null)
        {
            return _groupHeaderTemplate;
        }

        var dt = new DataTemplate();
        var factory = new FrameworkElementFactory(typeof(TextBlock));
        factory.SetBinding(TextBlock.TextProperty, new Binding());
        factory.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        factory.SetValue(TextBlock.FontSizeProperty, 12.0);
        factory.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
        factory.SetValue(FrameworkElement.MarginProperty, new Thickness(1));

        dt.VisualTree = factory;
        _groupHeaderTemplate = dt;
        return dt;
    }

    /// <summary>
    /// An EditWidth of 0 keeps the DevExpress default width. Small and large glyphs come from the
    /// same dynamic image, converted at 16 and 32 pixels.
    /// </summary>
    private BarEditItem CreateComboboxItem(NorrorelMenuCombobox menuItem)
    {
        BarEditItem result = new BarEditItem();
        if (menuItem.EditWidth != 0)
        {
            result.EditWidth = menuItem.EditWidth;
        }

        result.Tag = menuItem;
        result.BindTo(BarItem.GlyphProperty, menuItem.DynamicImage, BindingMode.OneTime,
            new ConvertNorrorelImageToImageSource(NorrorelImageSize.Image16));
        result.BindTo(BarItem.LargeGlyphProperty, menuItem.DynamicImage, BindingMode.OneTime,
            new ConvertNorrorelImageToImageSource(NorrorelImageSize.Image32));

        NorrorelBinding<NorrorelTranslateToken> newContentBinding = new(menuItem.DynamicToken);
        newContentBinding.Path.Path += ".TokenTranslatedValue";
        result.SetBinding(BarItem.ContentProperty, newContentBinding);
        result.BindTo(FrameworkContentElement.ToolTipProperty, menuItem.DynamicToken, BindingMode.OneTime,
            new ConvertTokenToTranslatedTooltip());

        // TwoWay, so picking an entry writes back to SelectedItem.
        result.BindTo(BarEditItem.EditValueProperty, menuItem.SelectedItem, BindingMode.TwoWay);
        if (menuItem.SelectedItemChanged != null)
        {
            var itemChanged = menuItem.SelectedItemChanged;
            // The callback gets the current EditValue. Subscribing on Loaded and unsubscribing on
            // Unloaded keeps repeated load cycles from stacking handlers and stops calls while the
            // item is unloaded.
            RoutedEventHandler? valuechangeHandler = (o, e) => itemChanged(result.EditValue);
            result.Loaded += (o, e) => result.EditValueChanged += valuechangeHandler;
            result.Unloaded += (o, e) => result.EditValueChanged -= valuechangeHandler;
        }

        // The popup list is capped at 250 units high, and the item template also renders the
        // selected value; items are read from ItemsSource once.
        ComboBoxEditSettings settings = new() { PopupMaxHeight = 250 };
        settings.ApplyItemTemplateToSelectedItem = true;
        settings.BindTo(LookUpEditSettingsBase.ItemsSourceProperty, menuItem.ItemsSource, BindingMode.OneTime);
        result.EditSettings = settings;
        return result;
    }

    /// <summary>
    /// Same setup as CreateComboboxItem except that the lookup settings get the whole menu item
    /// instead of an ItemsSource binding, and no change callback is wired.
    /// </summary>
    private BarEditItem CreateLookupEditItem(NorrorelMenuLookupEdit menuItem)
    {
        BarEditItem result = new BarEditItem();
        if (menuItem.EditWidth != 0)
        {
            result.EditWidth = menuItem.EditWidth;
        }

        result.Tag = menuItem;
        result.BindTo(BarItem.GlyphProperty, menuItem.DynamicImage, BindingMode.OneTime,
            new ConvertNorrorelImageToImageSource(NorrorelImageSize.Image16));
        result.BindTo(BarItem.LargeGlyphProperty, menuItem.DynamicImage, BindingMode.OneTime,
            new ConvertNorrorelImageToImageSource(NorrorelImageSize.Image32));

        NorrorelBinding<NorrorelTranslateToken> newContentBinding = new(menuItem.DynamicToken);
        newContentBinding.Path.Path += ".TokenTranslatedValue";
        result.SetBinding(BarItem.ContentProperty, newContentBinding);
        result.BindTo(FrameworkContentElement.ToolTipProperty, menuItem.DynamicToken, BindingMode.OneTime,
            new ConvertTokenToTranslatedTooltip());

        result.BindTo(BarEditItem.EditValueProperty, menuItem.SelectedItem, BindingMode.TwoWay);

        NorrorelLookUpEditSettings settings = new(menuItem) { PopupMaxHeight = 250 };
        settings.ApplyItemTemplateToSelectedItem = true;
        result.EditSettings = settings;
        return result;
    }

    /// <summary>
    /// Disposes each observer created by CreateItem, then clears the list so a second call does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        foreach (var o in ButtonListObservers)
        {
            o.Dispose();
        }

        ButtonListObservers.Clear();
    }
}

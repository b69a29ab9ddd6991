/*
 * Builds a ribbon's categories, pages, groups and items from a bound item collection, and rebuilds
 * it each time that collection is replaced. Setting RibbonItems clears the old bindings and
 * builder, then resets the application menu, the quick toolbar and the categories before walking
 * the collection. Top-level pages go into one default category, each custom category gets its own
 * pages, and every group hands its items to a shared menu control builder. Captions and tooltips
 * are bound one way to token translations, while the selected page name is bound two ways to the
 * collection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Ribbon;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Ribbon;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelRibbonControl : RibbonControl
    {
        /// <summary>
        /// Created anew on each RibbonItems change, and disposed on the next change or on unload.
        /// FillAppMenu and CreatePageGroup use it with "!", so they only work while
        /// OnRibbonItemsChanged has a builder in place.
        /// </summary>
        private NorrorelMenuControlBuilder? _controlBuilder;

        public NorrorelRibbonControl()
        {
            RibbonStyle = RibbonStyle.Office2010;
            Unloaded   += OnUnloaded;

            // Starts with an empty icon; OnRibbonItemsChanged replaces it with the collection's
            // image, or null if that has none.
            ApplicationButtonLargeIcon = NorrorelImage.None.ToImageSource();
        }

        /// <summary>
        /// After unload the builder is gone, so a reloaded control builds nothing new until
        /// RibbonItems changes again. A merged ribbon is unmerged so its items leave the parent
        /// ribbon.
        /// </summary>
        private void OnUnloaded(object? sender, RoutedEventArgs routedEventArgs)
        {
            _controlBuilder?.Dispose();
            _controlBuilder = null;
            if (IsMerged)
            {
                UnMerge();
            }
        }

        /// <summary>
        /// Works from the innermost items outward to pages, so controls of the old collection stop
        /// following its tokens before new ones are built. Items are cast to DependencyObject
        /// because ClearAllBindings needs one. The selected page name binding is cleared here
        /// because OnRibbonItemsChanged binds it again at the end.
        /// </summary>
        private void Unbind()
        {
            // Remove all item bindings recursively
            Categories.SelectMany(x => x.Pages)
                .SelectMany(x => x.Groups)
                .SelectMany(x => x.Items)
                .ForEach(x => BindingOperations.ClearAllBindings(x as DependencyObject));
            Categories.SelectMany(x => x.Pages)
                .SelectMany(x => x.Groups)
                .ForEach(BindingOperations.ClearAllBindings);
            Categories.SelectMany(x => x.Pages)
                .ForEach(BindingOperations.ClearAllBindings);
            BindingOperations.ClearBinding(this, SelectedPageNameProperty);
        }

        public static readonly DependencyProperty RibbonItemsProperty =
            DependencyProperty.Register(nameof(RibbonItems), typeof(NorrorelRibbonItemCollection), typeof(NorrorelRibbonControl),
                new PropertyMetadata(null, OnRibbonItemsChanged));

        public NorrorelRibbonItemCollection? RibbonItems
        {
            get => (NorrorelRibbonItemCollection?)GetValue(RibbonItemsProperty);
            set => SetValue(RibbonItemsProperty, value);
        }

        /// <summary>
        /// The old bindings and builder are dropped before the null check. Setting the property to
        /// null therefore leaves the existing categories and menu on screen, but unbound and with
        /// an empty builder.
        /// </summary>
        private static void OnRibbonItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelRibbonControl)d;
            control.Unbind();
            control._controlBuilder?.Dispose();
            control._controlBuilder = new NorrorelMenuControlBuilder();
            if (e.NewValue is not NorrorelRibbonItemCollection ribbonItemCollection)
            {
                return;
            }
            if (control.IsMerged)
            {
                control.UnMerge();
            }
            control.ApplicationButtonLargeIcon = ribbonItemCollection.Image?.ToImageSource();
            control.Categories.Clear();

            // An existing application menu is reused; FillAppMenu then clears its items.
            control.ApplicationMenu ??= new ApplicationMenu();

            // This default category sits at index 0, which the loop below relies on when it adds
            // top-level pages.
            control.Categories.Add(new RibbonDefaultPageCategory());
            if (ribbonItemCollection.RibbonAppMenu != null)
            {
                control.FillAppMenu(control.ApplicationMenu as ApplicationMenu, ribbonItemCollection.RibbonAppMenu);
            }

            control.ToolbarItemLinks.Clear();
            if (ribbonItemCollection.QuickmenuLinks != null)
            {
                foreach (var link in ribbonItemCollection.QuickmenuLinks)
                {
                    // Links refer to bar items by name, not by instance, so each one only resolves
                    // if an item with the converted name exists.
                    control.ToolbarItemLinks.Add(new BarButtonItemLink { BarItemName = link.TokenName.ConvertToSafeName() });
                }
            }

            // Ensure uniqueness of the names
            ribbonItemCollection.EnsureUniqueNames();

            // Names were made unique just above because pages and groups take them as element
            // names.
            foreach (var menuRibbonPage in ribbonItemCollection)
            {
                switch (menuRibbonPage)
                {
                    // Null entries are skipped, and any entry other than a page throws. Categories
                    // and the application menu must come through their own properties, not through
                    // the item list.
                    case null:
                        break;
                    case NorrorelRibbonPage ribbonpage:
                        control.Categories[0].Pages.Add(control.CreatePage(ribbonpage));
                        break;
                    default:
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"This type of MenuItem  ({menuRibbonPage.GetType().Name}) for '{menuRibbonPage.Name}' is not valid here. Expected a RibbonPage, Category or AppMenu instead");
                }
            }
            // there's more ribbon bs
            foreach (var customCategory in ribbonItemCollection.RibbonCustomCategories)
            {
                control.Categories.Add(control.CreateCategory(customCategory));
            }

            // Bound only after every category and page exists, so the selected name can resolve to
            // a page.
            control.BindTo(SelectedPageNameProperty, () => ribbonItemCollection.SelectedPageName, BindingMode.TwoWay);
            
            control.ApplicationButtonText = ribbonItemCollection.ApplicationButtonText;
        }
    
        public static readonly DependencyProperty ActivePageProperty =
            DependencyProperty.Register(nameof(ActivePage), typeof(NorrorelRibbonPage), typeof(NorrorelRibbonControl),
                new PropertyMetadata(null, ActiveRibbonPageChanged));

        public NorrorelRibbonPage? ActivePage
        {
            get => (NorrorelRibbonPage?)GetValue(ActivePageProperty);
            set => SetValue(ActivePageProperty, value);
        }
    
        /// <summary>
        /// Only forwards the page name to SelectedPageName. A null or wrong-typed value is ignored,
        /// so clearing ActivePage leaves the current selection as it is.
        /// </summary>
        private static void ActiveRibbonPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not NorrorelRibbonControl control)
                return;

            if (e.NewValue is not NorrorelRibbonPage page)
                return;
            control.SelectedPageName = page.Name;
        }

        /// <summary>
        /// fill the appmenu with it's increadly special stuff
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="norrorelRibbon"></param>
        /// <exception cref="NorrorelException"></exception>
        private void FillAppMenu(ApplicationMenu menu, NorrorelRibbonAppMenu norrorelRibbon)
        {
            // Cleared first so that a rebuild of a reused menu does not duplicate its items.
            menu.Items.Clear();
            menu.GlyphSize = GlyphSize.Custom;
            if (norrorelRibbon.RightPaneViewModel != null)
            {
                menu.ShowRightPane = true;
                
                var body = new ContentControl();
                // The view is found for the view model through Caliburn.Micro and then bound to
                // it. The pane width is taken from the view's own Width, so that view must set
                // one.
                var rightPane = ViewLocator.LocateForModel(norrorelRibbon.RightPaneViewModel, null, null) as UserControl;
                body.Content = rightPane;
                menu.RightPaneWidth = rightPane.Width;

                ViewModelBinder.Bind(norrorelRibbon.RightPaneViewModel, rightPane, null);
                
                menu.RightPane = body;
            } 
            else
            {
                menu.ShowRightPane = false;
                menu.RightPane = null;
            }

            // "AppMenu" is passed as the builder's context string, just as page groups pass their
            // own name.
            _controlBuilder!.AddChildren(menu.Items, 
                norrorelRibbon.Items, 
                "AppMenu", 
                null, 
                ToolBarStyle.Default);
            // After building, only the top-level button items lose their Name; nested items keep
            // theirs.
            foreach (var appMenuElement in menu.Items)
            {
                if (appMenuElement is BarButtonItem appMenuBarbutton)
                {
                    appMenuBarbutton.Name = null;
                }
            }
        }

        private RibbonPageCategoryBase CreateCategory(NorrorelRibbonCategory norrorelRibbonItem)
        {
            var category = new RibbonPageCategory
            {
                Name = norrorelRibbonItem.Name
            };
            category.BindTo(RibbonPageCategoryBase.CaptionProperty, () => norrorelRibbonItem.Token.TokenTranslatedValue, BindingMode.OneWay);
            category.BindTo(FrameworkContentElement.ToolTipProperty, () => norrorelRibbonItem.Token.TokenTranslatedTooltip, BindingMode.OneWay); 
            // Falls back to light gray when the color cannot be converted to a brush.
            category.Color = norrorelRibbonItem.Color.ToSolidColorBrush()?.Color ?? System.Windows.Media.Colors.LightGray;
            // und noch einmal einen Ribbon Tab
            foreach (var menuRibbonPage in norrorelRibbonItem.Items)
            {
                // Only pages are accepted inside a category; any other entry throws.
                switch (menuRibbonPage)
                {
                    case NorrorelRibbonPage ribbonpage:
                        category.Pages.Add(CreatePage(ribbonpage));
                        break;
                    default:
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"This type of MenuItem  ({menuRibbonPage.GetType().Name}) for '{menuRibbonPage.Name}' is not valid here. Expected a RibbonPage instead");
                }
            }

            return category;
        }

        private RibbonPage CreatePage(NorrorelRibbonPage ribbonpage)
        {
            // The page takes its Name from the item, which EnsureUniqueNames has made unique
            // earlier.
            var rpage = new RibbonPage
                            {
                                Name = ribbonpage.Name // der hier beschriebene Blödsinn scheint zumindest unter bestimmten Umständen notwendig zu sein, sonst kommt beim starten des Designers eine Exception: https://supportcenter.devexpress.com/ticket/details/t1319143/properly-handle-passed-duplicate-names-for-mergable-bars
                            };
            rpage.BindTo(RibbonPage.CaptionProperty, () => ribbonpage.Token.TokenTranslatedValue, BindingMode.OneWay);
            rpage.BindTo(FrameworkContentElement.ToolTipProperty, () => ribbonpage.Token.TokenTranslatedTooltip, BindingMode.OneWay);

            // A page may only hold groups; any other entry throws.
            foreach (var ribbonpageToken in ribbonpage.Items)
            {
                switch (ribbonpageToken)
                {
                    case NorrorelRibbonGroup norrorelRibbonGroup:
                        rpage.Groups.Add(CreatePageGroup(norrorelRibbonGroup));
                        break;
                    default:
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"This type of MenuItem  ({ribbonpageToken.GetType().Name}) for '{ribbonpageToken.Name}' is not valid here. Expected a RibbonPageGroup instead");
                }
            }

            return rpage;
        }

        private RibbonPageGroup CreatePageGroup(NorrorelRibbonGroup pagegroup)
        {
            // The caption button is always hidden, while collapsing follows the item's own
            // setting.
            var page = new RibbonPageGroup
                           {
                               ShowCaptionButton = false,
                               AllowCollapse = pagegroup.AllowCollapse,
                               Name = pagegroup.Name

                           };
            page.BindTo(RibbonPageGroup.CaptionProperty, () => pagegroup.Token.TokenTranslatedValue, BindingMode.OneWay);
            page.BindTo(FrameworkContentElement.ToolTipProperty, () => pagegroup.Token.TokenTranslatedTooltip, BindingMode.OneWay);
            // The context string carries the group name, for example "PageGroup:Edit" for a group
            // named Edit.
            _controlBuilder!.AddChildren(page.Items, pagegroup.Items, $"PageGroup:{page.Name}", null, ToolBarStyle.Default);
            return page;
        }
    }
}

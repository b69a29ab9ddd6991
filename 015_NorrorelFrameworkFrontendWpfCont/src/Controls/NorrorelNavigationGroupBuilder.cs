/*
 * Builds DevExpress navigation bar groups from four kinds of navigation items, with the overload
 * chosen by the item's type. Every overload binds the header's visibility, color, background and
 * translated text to the source item, so the header follows later changes to those properties.
 * Each overload also sets the default and 16-pixel images once. The group then gets its body: a
 * grid, a nested navigation control, a view-model host, or, for a list, one NavBarItem per entry.
 * The source item is stored in each group's Tag so that code holding only the group can reach the
 * item it came from.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Controls.Navigation;
using DevExpress.Xpf.NavBar;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.BindingExtension;
using static Norrorel.Framework.Frontend.WpfControls.Helpers.ResourceExtensions;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    internal class NorrorelNavigationGroupBuilder
    {
        /// <summary>
        /// Grid-tree groups show Content, which is a single grid bound to the item's GridContext,
        /// and the group itself never scrolls.
        /// </summary>
        public static NorrorelNavBarGroup Create(NorrorelNavigationItemGridTree item)
        {
            NorrorelNavBarGroup group = new NorrorelNavBarGroup()
            {
                GroupScrollMode = ScrollMode.None,
                DisplaySource = DevExpress.Xpf.NavBar.DisplaySource.Content
            };

            group.BindTo(NavBarGroup.HeaderProperty, () => item.Token.TokenTranslatedValue);
            group.ImageSource = item.Image.ToImageSource();
            group.BindTo(NorrorelNavBarGroup.HeaderVisibleProperty, () => item.HeaderVisible);
            group.BindTo(NorrorelNavBarGroup.HeaderColorProperty, () => item.HeaderColor);
            group.BindTo(NorrorelNavBarGroup.BackgroundColorProperty, () => item.BackgroundColor);
            group.ImageSourceInNavPaneMenu = item.Image.ToImageSource(NorrorelImageSize.Size16);

            NorrorelGridControl grid = new NorrorelGridControl();
            // The brush is built once from the current BackgroundColor and is not bound, so a
            // later color change updates the group's background but not this grid's.
            grid.Background = item.BackgroundColor.ToSolidColorBrush();
            grid.BindTo(NorrorelGridControl.GridContextProperty, () => item.GridContext);

            group.Content = grid;
            group.Tag = item;

            return group;
        }

        public static NorrorelNavBarGroup Create(NorrorelNavigationItemSubNavigation item)
        {
            // The SeparateSubItems flag drives three settings together. When it is true, the group
            // has no scrollbar and the control is compact with its default view. When it is false,
            // the group scrolls and the control uses an ExplorerBarView.
            NorrorelNavBarGroup group = new NorrorelNavBarGroup()
            {
                GroupScrollMode = item.SeparateSubItems ? ScrollMode.None : ScrollMode.ScrollBar,
                DisplaySource = DevExpress.Xpf.NavBar.DisplaySource.Content
            };

            group.BindTo(NorrorelNavBarGroup.HeaderVisibleProperty, () => item.HeaderVisible);
            group.BindTo(NorrorelNavBarGroup.HeaderColorProperty, () => item.HeaderColor);
            group.BindTo(NorrorelNavBarGroup.BackgroundColorProperty, () => item.BackgroundColor);
            group.BindTo(NavBarGroup.HeaderProperty, () => item.Token.TokenTranslatedValue);
            group.ImageSource = item.Image.ToImageSource();
            group.ImageSourceInNavPaneMenu = item.Image.ToImageSource(NorrorelImageSize.Size16);

            NorrorelNavigationControl control = new NorrorelNavigationControl();
            control.Compact = item.SeparateSubItems;

            if (!item.SeparateSubItems)
            {
                control.View = new ExplorerBarView();
            }
            
            // TwoWay lets changes made through the control's NavigationItems flow back into
            // item.SubNavigationItems.
            control.BindTo(NorrorelNavigationControl.NavigationItemsProperty, () => item.SubNavigationItems, System.Windows.Data.BindingMode.TwoWay);
            control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            group.Content = control;
            group.Tag = item;

            return group;
        }

        public static NorrorelNavBarGroup Create(NorrorelNavigationItemViewModel item)
        {
            NorrorelNavBarGroup group = new NorrorelNavBarGroup()
            {
                GroupScrollMode = ScrollMode.ScrollBar,
                DisplaySource = DevExpress.Xpf.NavBar.DisplaySource.Content
            };

            group.BindTo(NorrorelNavBarGroup.HeaderVisibleProperty, () => item.HeaderVisible);
            group.BindTo(NorrorelNavBarGroup.HeaderColorProperty, () => item.HeaderColor);
            group.BindTo(NorrorelNavBarGroup.BackgroundColorProperty, () => item.BackgroundColor);
            group.BindTo(NavBarGroup.HeaderProperty, () => item.Token.TokenTranslatedValue);
            group.ImageSource = item.Image.ToImageSource();
            group.ImageSourceInNavPaneMenu = item.Image.ToImageSource(NorrorelImageSize.Size16);

            NorrorelContentControl control = new NorrorelContentControl();
            // The view model is copied once, so replacing item.ViewModel later does not change
            // what this group shows.
            control.ViewModel = item.ViewModel;
            control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            group.Content = control;
            group.Tag = item;

            return group;
        }

        public static NorrorelNavBarGroup Create(NorrorelNavigationItemList itemList)
        {
            // Items display makes the group render its Items collection, filled below, rather than
            // a Content element.
            NorrorelNavBarGroup group = new NorrorelNavBarGroup();
            group.GroupScrollMode = ScrollMode.ScrollBar;
            group.DisplaySource = DevExpress.Xpf.NavBar.DisplaySource.Items;
            group.BindTo(NorrorelNavBarGroup.HeaderVisibleProperty, () => itemList.HeaderVisible);
            group.BindTo(NorrorelNavBarGroup.HeaderColorProperty, () => itemList.HeaderColor);
            group.BindTo(NorrorelNavBarGroup.BackgroundColorProperty, () => itemList.BackgroundColor);
            group.BindTo(NavBarGroup.HeaderProperty, () => itemList.Token.TokenTranslatedValue);
            group.ImageSource = itemList.Image.ToImageSource();
            group.ImageSourceInNavPaneMenu = itemList.Image.ToImageSource(NorrorelImageSize.Size16);

            // One NavBarItem is added per entry in NavItems order, so an empty list yields a group
            // with only a header.
            foreach (NorrorelNavigationItem subitem in itemList.NavItems)
            {

                NavBarItem item = new NavBarItem();
                item.BindTo(NavBarItem.IsVisibleProperty, subitem.IsVisible);

                NorrorelGrid grid = new NorrorelGrid();
                // With custom styling, the text is a label using the list's custom text style and
                // the group's font family. Otherwise it is a plain TextBlock. Both are bound to
                // the subitem's translated token.
                if (itemList.AllowCustomStyling)
                {
                    var label = new NorrorelLabel()
                    {
                        TranslateToken = subitem.Token,
                        TextStyleForCustomFormat = itemList.TextStyleForCustomFormat,
                        FontFamily = NorrorelNavBarGroup.FontFamily,
                        AllowCustomFormatting = true,
                    };
                    label.BindTo(NorrorelLabel.LabelTextProperty, () => subitem.Token.TokenTranslatedValue);
                    grid.Children.Add(label);
                }
                else
                {
                    var textBlock = new System.Windows.Controls.TextBlock();
                    textBlock.BindTo(System.Windows.Controls.TextBlock.TextProperty, () => subitem.Token.TokenTranslatedValue);
                    grid.Children.Add(textBlock);
                }
                // This 16-pixel image is the grid's second child, after the text.
                NorrorelImageControl overlayImage = new NorrorelImageControl(){ ImageSize = NorrorelImageSize.Size16 }; ;
                overlayImage.BindTo(NorrorelImageControl.OverlayImageProperty, () => subitem.OverlayImage);
                // An overlay counts as set only when it is neither null nor NotSet. A set overlay
                // is drawn on the right and shown or hidden through ShowImageOverlay. For example,
                // OverlayImage = NotSet takes the else branch, where the control shows
                // PostfixImage instead.
                if (subitem.OverlayImage != null && subitem.OverlayImage != NorrorelEnums.NorrorelImage.NotSet)
                {
                    overlayImage.Tag = subitem;
                    NorrorelNavigationImageConditionalOverlay.SetBinding(
                        overlayImage,
                        subitem,
                        subitem.ShowImageOverlay,
                        NorrorelImageOverlayPosition.Right);

                    overlayImage.BindTo(NorrorelNavigationImageConditionalOverlay.ShowOverlayProperty, () => subitem.ShowImageOverlay);
                }
                else
                {
                    overlayImage.BindTo(NorrorelImageControl.ImageProperty, () => subitem.PostfixImage);
                }
                grid.Children.Add(overlayImage);
                // The column string defines one star-sized column and one auto-sized column, so
                // the image keeps its natural width and the remaining width goes to the star
                // column.
                grid.Columns = "*,Auto";
                item.Content = grid;
                item.DisplayMode = DevExpress.Xpf.NavBar.DisplayMode.Default;
                item.ImageSource = subitem.Image.ToImageSource();
                item.Tag = subitem;

                // Entries without an OnSelected handler get no command, so clicking them runs
                // nothing from here.
                if (subitem.OnSelected != null)
                {
                    // The async handler is awaited inside the command delegate, so Execute returns
                    // once the handler first yields, not when it finishes.
                    item.Command = new Framework.Frontend.WpfControls.Helpers.RelayCommand(async (o) =>
                    {
                        await subitem.OnSelected(subitem);
                    });

                    // If this entry is the list's SelectedItem, its handler fires right away while
                    // the group is still being built, before the item is added to the group.
                    if (itemList.SelectedItem == subitem)
                    {
                        item.Command.Execute(null);
                    }
                }

                group.Items.Add(item);
            }

            // The list itself, not any single entry, is stored as the group's Tag, while each
            // NavBarItem's Tag holds its own entry.
            group.Tag = itemList;

            return group;
        }
    }
}

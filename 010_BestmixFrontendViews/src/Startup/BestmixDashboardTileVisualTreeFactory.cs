/*
 * Builds the WPF element tree that shows one dashboard tile, choosing a layout from the tile's
 * type name. The standard, query number and query list layouts share a three-row grid: an 8-pixel
 * color bar, a stretching content row and an auto-sized title row, with the tooltip bound to the
 * tile's display value. Most visible values are bound to the tile object rather than copied, so
 * later changes to its color, image, Tag, busy flag or display value reach the built elements. The
 * hyperlinks layout instead reads its links from Tag once while building, and starts a process for
 * a link when it is clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Frontend.Views.Converters;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// Holds no fields, so a single instance can build trees for any number of tiles.
/// </summary>
public class BestmixDashboardTileVisualTreeFactory : IDashboardTileVisualTreeFactory
{
    /// <summary>
    /// Returns a newly built element tree on each call; nothing is cached between calls, even for
    /// the same tile.
    /// </summary>
    public UIElement CreateTileVisualTree(NorrorelDashboardTile tile)
    {
        // Type names match exactly, including case; a name that matches none of the cases, or a
        // null name, leaves the switch and gets the standard tile below.
        switch (tile.TileTypeName)
        {
            case "Custom":
            case "Shortcut":
            case "Task":
                return CreateStandardTile(tile);
            case "QueryNumber":
                return CreateQueryNumberTile(tile);
            case "QueryList":
                return CreateQueryListTile(tile);
            case "Hyperlinks":
                return CreateHyperlinksTile(tile);
        }

        // Fallback for unknown type names, so every tile gets at least the standard layout instead
        // of no element.
        return CreateStandardTile(tile);
    }

    public UIElement CreateStandardTile(NorrorelDashboardTile tile)
    {
        var grid = new Grid
        {
            Cursor = Cursors.Hand,
            Background = Brushes.White,
        };

        // --- drei Zeilen: 8px Balken | gewichtete Buttonfläche | Text ---
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Pixel) });
        // The star row gets whatever height remains after the fixed 8-pixel bar and the auto-sized
        // title row, so the image grows and shrinks with the tile.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // The tooltip repeats the display value, which lets the user read the full text when the
        // title below is trimmed with an ellipsis.
        grid.BindTo(FrameworkElement.ToolTipProperty, () => tile.DisplayValue);

        // --- Zeile 0: obere Balkenzeile (Hintergrundfarbe aus der Kachel) ---
        var header = new Border();
        // The bar color follows tile.BackgroundColor through the converter; the binding is one
        // way, so the element never writes back to the tile.
        header.BindTo(Border.BackgroundProperty, () => tile.BackgroundColor, BindingMode.OneWay, new ConvertNorrorelColorToBrush());
        Grid.SetRow(header, 0);
        grid.Children.Add(header);

        // --- Zeile 1: Icon/Ressource, füllt die Mitte ---
        var image = new NorrorelImageControl
        {
            Margin = new Thickness(2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.UniformToFill,
            ImageSizeAsDouble = Math.Min(tile.ColumnSpan, tile.RowSpan) * 40,
        };
        // The image size set above is 40 per cell of the tile's smaller span, so a tile spanning 2
        // columns and 3 rows gets 80; the picture itself follows tile.Image through this binding.
        image.BindTo(NorrorelImageControl.ImageProperty, () => tile.Image);
        Grid.SetRow(image, 1);
        grid.Children.Add(image);

        // --- Zeile 2: zentrierte Überschrift am unteren Rand ---
        var titleBar = new Border
        {
            Margin = new Thickness(4)
        };
        // The title keeps one line and trims with an ellipsis because the title row is auto-sized
        // and would otherwise push into the content row.
        var title = new TextBlock
        {
            Foreground = NorrorelColor.NormalText.ToSolidColorBrush(),
            FontSize = 12,
            FontWeight = FontWeights.Normal,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        title.BindTo(TextBlock.TextProperty, () => tile.DisplayValue);
        titleBar.Child = title;
        Grid.SetRow(titleBar, 2);
        grid.Children.Add(titleBar);

        return grid;
    }

    public UIElement CreateHyperlinksTile(NorrorelDashboardTile tile)
    {
        var grid = new Grid
        {
            Cursor = Cursors.Arrow
        };
        // Here the whole background, not just a top bar, is a gradient built from the tile color,
        // and the arrow cursor is used because only the links themselves are clickable.
        grid.BindTo(Panel.BackgroundProperty, () => tile.BackgroundColor, BindingMode.OneWay, new ConvertNorrorelColorToLinearGradientBrush());

        var stackPanel = new StackPanel
        {
            Margin = new Thickness(5),
            Orientation = Orientation.Vertical
        };

        var title = new TextBlock
        {
            Foreground = Brushes.Black,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 4),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.BindTo(TextBlock.TextProperty, () => tile.DisplayValue);
        stackPanel.Children.Add(title);

        // Get the value if Tag is a list of link texts with their URL providers
        var hyperLinkList = tile.Tag as List<(string LinkText, Func<string> Url)>;

        // Tag must be a List of (string, Func<string>) tuples; for null or any other type the cast
        // yields null and the tile shows only its title.
        if (hyperLinkList!=null)
        {
            // Links are read once here and Tag is not bound in this layout, so adding or removing
            // entries afterwards does not change the links shown.
            foreach (var link in hyperLinkList)
            {
                // 1. Erstelle den Textblock für genau diesen einen Link
                var textBlock = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0),
                    TextWrapping = TextWrapping.NoWrap,
                    TextTrimming = TextTrimming.WordEllipsis,
                    FontSize = 11 // Link etwas kleiner gemacht, damit alle Platz finden
                };

                // 2. Erstelle den anklickbaren Link
                var hyperLink = new HyperlinkEdit
                {
                    Text = link.LinkText,
                    FontSize = 11,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(0),
                    TextTrimming = TextTrimming.CharacterEllipsis // Fügt "..." automatisch an, wenn der Text am rechten Rand überläuft
                };

                // The URL delegate runs on each click rather than while building, so it can return
                // a value computed at that moment; each handler captures its own loop variable and
                // therefore its own link.
                hyperLink.RequestNavigation += (s, e) =>
                {
                    NorrorelProcess.Start(link.Url());
                }; // 3. Den Link in den Textblock schieben und Textblock der StackPanel hinzufügen
                // Each link sits in its own TextBlock, which puts the links one per line in the
                // vertical panel.
                textBlock.Inlines.Add(hyperLink);
                stackPanel.Children.Add(textBlock);
            }
        }


        grid.Children.Add(stackPanel);
        return grid;
    }

    public UIElement CreateQueryNumberTile(NorrorelDashboardTile tile)
    {
        var grid = new Grid
        {
            Cursor = Cursors.Hand,
            Background = Brushes.White
        };

        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Pixel) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        grid.BindTo(FrameworkElement.ToolTipProperty, () => tile.DisplayValue);

        var header = new Border();
        header.BindTo(Border.BackgroundProperty, () => tile.BackgroundColor, BindingMode.OneWay, new ConvertNorrorelColorToBrush());
        Grid.SetRow(header, 0);
        grid.Children.Add(header);

        // --- Zeile 1: Die skalierbare Zahl ---
        var viewbox = new Viewbox { Stretch = Stretch.Uniform };
        // The Viewbox scales the number uniformly to fill the content row, so short and long
        // values both fit without a fixed font size.
        var number = new TextBlock
        {
            Foreground = NorrorelColor.NormalText.ToSolidColorBrush(),
            Margin = new Thickness(4, 4, 4, 4),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        number.BindTo(TextBlock.TextProperty, () => tile.Tag); // Hier wird aktuell tile.Tag gebunden
        viewbox.Child = number;
        Grid.SetRow(viewbox, 1);
        grid.Children.Add(viewbox);

        // --- Ladeindikator ---
        var spin = new NorrorelSpinnerControl
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Width = 16,
            Height = 16,
            Margin = new Thickness(4)
        };
        // Both the spinner animation and its visibility follow tile.IsBusy; when the flag is false
        // the converter hides the spinner.
        spin.BindTo(NorrorelSpinnerControl.SpinProperty, () => tile.IsBusy);
        spin.BindTo(UIElement.VisibilityProperty, () => tile.IsBusy, BindingMode.OneWay, new BoolToVisibilityConverter());
        // The spinner shares row 1 with the number and is added after it, so it is drawn on top of
        // it in the lower left corner.
        Grid.SetRow(spin, 1);
        grid.Children.Add(spin);

        // --- Untere Leiste mit freistehendem Text ---
        var titleBar = new Border
        {
            Margin = new Thickness(4, 0, 4, 4),
        };
        var title = new TextBlock
        {
            Foreground = NorrorelColor.NormalText.ToSolidColorBrush(),
            FontSize = 12,
            FontWeight = FontWeights.Normal,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        title.BindTo(TextBlock.TextProperty, () => tile.DisplayValue);
        titleBar.Child = title;
        Grid.SetRow(titleBar, 2);
        grid.Children.Add(titleBar);

        return grid;
    }

    public UIElement CreateQueryListTile(NorrorelDashboardTile tile)
    {
        var grid = new Grid
        {
            Cursor = Cursors.Hand,
            Background = Brushes.White
        };

        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Pixel) });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        grid.BindTo(FrameworkElement.ToolTipProperty, () => tile.DisplayValue);

        var header = new Border();
        header.BindTo(Border.BackgroundProperty, () => tile.BackgroundColor, BindingMode.OneWay, new ConvertNorrorelColorToBrush());
        Grid.SetRow(header, 0);
        grid.Children.Add(header);

        var listGridView = new NorrorelDashboardTileGridControl();
        // Columns come from tile.GridColumnSettings, read once here rather than bound.
        listGridView.SetupGridView(tile.GridColumnSettings);

        listGridView.BorderThickness = new Thickness(0);
        listGridView.BorderBrush = NorrorelColor.Transparent.ToSolidColorBrush();
        listGridView.Foreground = NorrorelColor.NormalText.ToSolidColorBrush();
        listGridView.SelectedItemBackground = NorrorelColor.FromHexValueOrName("cde6f7").ToSolidColorBrush();
        listGridView.SelectedItemForeground = NorrorelColor.NormalText.ToSolidColorBrush();
        listGridView.RowDoubleClick += async (sender, args) =>
        {
            // A double-click runs the tile's ClickAction when one is set, passing the tile and the
            // clicked row; a row item that is not an IListObject arrives as null.
            if (tile.ClickAction is not null)
            {
                 await tile.ClickAction.Invoke(tile, args.Item as IListObject);
            }
        };
        // The rows are whatever collection tile.Tag holds; the binding is two way, so a new
        // ItemsSource set on the grid is written back into tile.Tag.
        listGridView.BindTo(ItemsControl.ItemsSourceProperty, () => tile.Tag, BindingMode.TwoWay);
        Grid.SetRow(listGridView, 1);
        grid.Children.Add(listGridView);

        var spin = new NorrorelSpinnerControl
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Width = 16,
            Height = 16,
            Margin = new Thickness(4)
        };
        spin.BindTo(NorrorelSpinnerControl.SpinProperty, () => tile.IsBusy);
        spin.BindTo(UIElement.VisibilityProperty, () => tile.IsBusy, BindingMode.OneWay, new BoolToVisibilityConverter());
        // Same busy spinner as in the query number tile, laid over the list's lower left corner
        // because it is added after the list.
        Grid.SetRow(spin, 1);
        grid.Children.Add(spin);

        var titleBar = new Border
        {
            Margin = new Thickness(4, 0, 4, 4),
        };
        var title = new TextBlock
        {
            Foreground = NorrorelColor.NormalText.ToSolidColorBrush(),
            FontSize = 12,
            FontWeight = FontWeights.Normal,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // As in the other layouts, the display value appears both as this title and as the tooltip
        // on the whole grid.
        title.BindTo(TextBlock.TextProperty, () => tile.DisplayValue);
        titleBar.Child = title;
        Grid.SetRow(titleBar, 2);
        grid.Children.Add(titleBar);

        return grid;
    }
}

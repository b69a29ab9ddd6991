/*
 * A fixed-size button showing a large green plus image, meant to sit in one dashboard grid cell. A
 * click raises AddTileRequested with the cell's column and row. The caller must set GridColumn and
 * GridRow before the user can click, because the click reads them as they stand then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard.TileEventArgs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Cursors = System.Windows.Input.Cursors;
using Grid = System.Windows.Controls.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard
{
    public class NorrorelDashBoardAddNewTileButton : UserControl
    {
        private readonly Button _addButton;
        
        /// <summary>
        /// The button itself never reads this for layout. It is only copied into the event
        /// arguments on click, so the caller must keep it in step with where the control is placed.
        /// If left unset it stays 0.
        /// </summary>
        public int GridColumn { get; set; }
        
        public int GridRow { get; set; }

        public event EventHandler<AddNewDashboardTileEventArgs> AddTileRequested;

        public NorrorelDashBoardAddNewTileButton(int tileWidthInPixels, int tileHeightInPixels)
        {
            _addButton = new Button
            {
                Width = tileWidthInPixels,
                Height = tileHeightInPixels,
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Cursor = Cursors.Hand,
                Background = NorrorelColor.Transparent.ToSolidColorBrush(),
                BorderThickness = new Thickness(0)
            };

            var imageControl = NorrorelImage.PlusGreen.ToImageControl(NorrorelImageSize.Large);
            _addButton.Content = imageControl;
            _addButton.Click += AddButton_Click;

            // The button sits inside this grid so the whole cell gets a faint white backing behind
            // the transparent, borderless button.
            var grid = new Grid
            {
                Background = NorrorelColor.FromHexValueOrName("White").ToSolidColorBrush(0.1)
            };

            grid.Children.Add(_addButton);

            Content = grid;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // If nothing has subscribed, a click does nothing. Each click builds a new position
            // from the current GridColumn and GridRow values.
            AddTileRequested?.Invoke(this, new AddNewDashboardTileEventArgs
            {
                Position = new NorrorelDashboardPosition(GridColumn, GridRow)
            });
        }
    }
}

/*
 * Shows a bordered block with four audit fields of an entity: when it was created and modified and
 * by which users. Each time Entity is set, BuildControl throws away the previous content and
 * builds a fresh two-row, four-column grid. It places a bold translated caption with a colon in
 * columns 0 and 2 and a bound value in columns 1 and 3. Values bind one-way through
 * AuditDateConverter, which blanks dates whose year is the DateTime default and formats other
 * dates as text.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelAuditFooter : ContentControl
    {
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register("Entity", typeof(IHasAuditUIFields),
            typeof(NorrorelAuditFooter), new PropertyMetadata(null, (d, e) =>
            {
                var asDk = (NorrorelAuditFooter)d;
                // Runs for every change, including to null; the whole visual tree is rebuilt
                // rather than updated.
                asDk.BuildControl();
            }));

        public IHasAuditUIFields Entity
        {
            get { return (IHasAuditUIFields)GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }

        private void BuildControl()
        {
            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Columns 0 and 3 size to content and columns 1 and 2 split the remaining width
            // evenly.
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            this.AddKey(rootGrid, 0, 0, NorrorelTranslateToken.Field_CreatedOn);
            // Row 0 holds created on and modified on, row 1 created by and modified by; each
            // lambda names the Entity property to show.
            this.AddValue(rootGrid, 0, 1, () => Entity.CreatedOnLocalTime);
            this.AddKey(rootGrid, 0, 2, NorrorelTranslateToken.Field_ModifiedOn);
            this.AddValue(rootGrid, 0, 3, () => Entity.ModifiedOnLocalTime);
            this.AddKey(rootGrid, 1, 0, NorrorelTranslateToken.Field_CreatedBy);
            this.AddValue(rootGrid, 1, 1, () => Entity.CreatedByUserName);
            this.AddKey(rootGrid, 1, 2, NorrorelTranslateToken.Field_ModifiedBy);
            this.AddValue(rootGrid, 1, 3, () => Entity.ModifiedByUserName);

            //Add padding and border
            var border = new Border
            {
                BorderBrush = NorrorelColor.AuditFooter_Border.ToSolidColorBrush(),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Background = NorrorelColor.AuditFooter_Background.ToSolidColorBrush(),
                Child = rootGrid
            };
            Content = border;
        }

        private void AddKey(Grid grid, int row, int column, NorrorelTranslateToken token)
        {
            var norrorelLabel = new NorrorelLabel
            {
                FontWeight = FontWeights.Bold,
                TranslateToken = token,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(3, 3, 0, 3),
            };

            // Caption and colon are separate labels in one right-aligned horizontal panel, so the
            // colon stays right after the translated text and the pair sits against the value to
            // its right.
            var label = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            label.Children.Add(norrorelLabel);
            label.Children.Add(new Label
            {
                Content = ":",
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0, 3, 3, 3),
            });
            grid.Children.Add(label);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
        }

        private void AddValue<T>(Grid grid, int row, int column, Expression<Func<T>> bindingExpression)
        {
            var label = new NorrorelLabelWithCopySelect
            {
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0, 3, 3, 3),
            };

            // One-way binding of the label's TextBox.Text: edits never flow back to the entity.
            label.BindTo(TextBox.TextProperty, bindingExpression, BindingMode.OneWay,
                new AuditDateConverter());
            label.Margin = new Thickness(2, 0, 10, 0);
            grid.Children.Add(label);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
        }

        private class AuditDateConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is DateTime)
                {
                    var dateValue = (DateTime)value;
                    // A DateTime in the year of default(DateTime), year 1, counts as unset and
                    // shows empty; any other date uses the "G" pattern, short date plus long time,
                    // in the thread's current culture rather than the culture argument. Non-dates
                    // such as user names pass through unchanged.
                    return dateValue.Year == default(DateTime).Year ? null : dateValue.ToString("G");
                }

                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The one-way bindings above never call ConvertBack.
                throw new NotSupportedException();
            }
        }
    }
}

using System.Windows;
using DevExpress.Xpf.Grid;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Grid band built from a NorrorelGridBand: the header follows the band's token, the name is its
    /// serialization name, and the override properties push into the grid's own Visible and Fixed,
    /// as NorrorelGridColumn does for columns.
    /// </summary>
    public class NorrorelGridControlBand : GridControlBand
    {
        public static readonly DependencyProperty IsDynamicProperty = DependencyProperty.Register(
            nameof(IsDynamic), typeof(bool), typeof(NorrorelGridControlBand), new PropertyMetadata(false));

        public static readonly DependencyProperty VisibleOverrideProperty = DependencyProperty.Register(
            nameof(VisibleOverride), typeof(bool), typeof(NorrorelGridControlBand), new PropertyMetadata(true, OnVisibleOverrideChanged));

        public static readonly DependencyProperty IsFixedProperty = DependencyProperty.Register(
            nameof(IsFixed), typeof(bool?), typeof(NorrorelGridControlBand), new PropertyMetadata(null, OnIsFixedChanged));

        public NorrorelGridControlBand(NorrorelGridBand gridBand)
        {
            GridBand = gridBand;

            if (!string.IsNullOrEmpty(gridBand.SerializationName))
            {
                Name = gridBand.SerializationName;
            }

            this.BindTo(HeaderProperty, () => gridBand.Token.TokenTranslatedValue, System.Windows.Data.BindingMode.OneWay);
        }

        public NorrorelGridBand GridBand { get; }

        public bool IsDynamic
        {
            get => (bool)GetValue(IsDynamicProperty);
            set => SetValue(IsDynamicProperty, value);
        }

        public bool VisibleOverride
        {
            get => (bool)GetValue(VisibleOverrideProperty);
            set => SetValue(VisibleOverrideProperty, value);
        }

        public bool? IsFixed
        {
            get => (bool?)GetValue(IsFixedProperty);
            set => SetValue(IsFixedProperty, value);
        }

        private static void OnVisibleOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelGridControlBand)d).Visible = (bool)e.NewValue;
        }

        /// <summary>
        /// Null leaves Fixed unchanged; true pins the band to the left and false unpins it.
        /// </summary>
        private static void OnIsFixedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var band = (NorrorelGridControlBand)d;
            if (e.NewValue is true)
            {
                band.Fixed = FixedStyle.Left;
            }

            if (e.NewValue is false)
            {
                band.Fixed = FixedStyle.None;
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Shows a NorrorelImage rendered at ImageSize, or at ImageSizeAsDouble once that is set. The
    /// image is drawn at its rendered size unless Stretch is changed. A left click runs
    /// ClickCommand; IsHidden collapses the control. OverlayImage is carried for overlay converters
    /// (see NorrorelNavigationImageConditionalOverlay), which bind Source themselves.
    /// </summary>
    public class NorrorelImageControl : Image
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            nameof(Image), typeof(NorrorelImage), typeof(NorrorelImageControl),
            new PropertyMetadata(null, OnImageChanged));

        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register(
            nameof(ImageSize), typeof(NorrorelImageSize), typeof(NorrorelImageControl),
            new PropertyMetadata(NorrorelImageSize.Medium, OnImageChanged));

        public static readonly DependencyProperty ImageSizeAsDoubleProperty = DependencyProperty.Register(
            nameof(ImageSizeAsDouble), typeof(double), typeof(NorrorelImageControl),
            new PropertyMetadata(double.NaN, OnImageChanged));

        public static readonly DependencyProperty OverlayImageProperty = DependencyProperty.Register(
            nameof(OverlayImage), typeof(NorrorelImage), typeof(NorrorelImageControl),
            new PropertyMetadata(null));

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            nameof(IsHidden), typeof(bool), typeof(NorrorelImageControl),
            new PropertyMetadata(false, OnIsHiddenChanged));

        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.Register(
            nameof(ClickCommand), typeof(ICommand), typeof(NorrorelImageControl),
            new PropertyMetadata(null));

        public NorrorelImageControl()
        {
            Stretch = Stretch.None;
        }

        public NorrorelImage Image
        {
            get => (NorrorelImage)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public NorrorelImageSize ImageSize
        {
            get => (NorrorelImageSize)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        /// <summary>
        /// A size in pixels that overrides ImageSize; NaN (the default) uses ImageSize.
        /// </summary>
        public double ImageSizeAsDouble
        {
            get => (double)GetValue(ImageSizeAsDoubleProperty);
            set => SetValue(ImageSizeAsDoubleProperty, value);
        }

        public NorrorelImage? OverlayImage
        {
            get => (NorrorelImage?)GetValue(OverlayImageProperty);
            set => SetValue(OverlayImageProperty, value);
        }

        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        public ICommand? ClickCommand
        {
            get => (ICommand?)GetValue(ClickCommandProperty);
            set => SetValue(ClickCommandProperty, value);
        }

        /// <summary>
        /// Renders the image again whenever the image or one of the sizes changes. NotSet leaves
        /// Source alone, so a Source bound by a converter is kept.
        /// </summary>
        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelImageControl)d;
            var image = control.Image;
            if (image == null || image == NorrorelImage.NotSet)
            {
                return;
            }

            control.SetCurrentValue(SourceProperty, double.IsNaN(control.ImageSizeAsDouble)
                ? image.ToImageSource(control.ImageSize)
                : image.ToImageSource(control.ImageSizeAsDouble));
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelImageControl)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            var command = ClickCommand;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                e.Handled = true;
            }
        }
    }
}

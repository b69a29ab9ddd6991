using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a checkbox image control that toggles between checked and unchecked images in Norrorel applications.
    /// </summary>
    public class NorrorelCheckBoxImage : NorrorelImageControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NorrorelCheckBoxImage"/> class.
        /// Sets the default image size to <see cref="NorrorelImageSize.Size16x16"/>.
        /// </summary>
        public NorrorelCheckBoxImage() : base()
        {
            // The base image control defaults to another size, so the checkbox sets 16x16 here; a
            // size given in XAML is applied after the constructor and still takes precedence.
            ImageSize = NorrorelImageSize.Size16x16;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the checkbox is checked.
        /// This dependency property controls the display of checked and unchecked images and triggers the
        /// corresponding visual state changes.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the checkbox is checked; otherwise, <see langword="false"/>, or <see langword="null"/> for an indeterminate state.
        /// </returns>
        public bool? IsChecked
        {
            // Returns null by default, so a checkbox that was never set shows UncheckedImage.
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Dependency property for <see cref="IsChecked"/>.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                nameof(IsChecked),
                typeof(bool?),
                typeof(NorrorelCheckBoxImage),
                new PropertyMetadata(null, OnIsCheckedChanged));

        /// <summary>
        /// Handles changes to the <see cref="IsChecked"/> property to update the displayed image.
        /// </summary>
        /// <param name="d">The <see cref="DependencyObject"/> whose property changed.</param>
        /// <param name="e">Event arguments containing the old and new values of the <see cref="IsChecked"/> property.</param>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Checked and unchecked image changes use this callback too, so a new image shows at
            // once without waiting for IsChecked to change.
            var checkBox = (NorrorelCheckBoxImage)d;
            // Only true shows CheckedImage; false and null (indeterminate) both show
            // UncheckedImage, so the null state has no image of its own.
            checkBox.Image = checkBox.IsChecked == true
                ? checkBox.CheckedImage
                : checkBox.UncheckedImage;
        }

        /// <summary>
        /// Gets or sets the image to display when the checkbox is checked.
        /// </summary>
        /// <returns>The <see cref="NorrorelImage"/> representing the checked state.</returns>
        public NorrorelImage CheckedImage
        {
            get { return (NorrorelImage)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        /// <summary>
        /// Dependency property for <see cref="CheckedImage"/>, initialized to <see cref="NorrorelImage.Checked"/>.
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register(
                nameof(CheckedImage),
                typeof(NorrorelImage),
                typeof(NorrorelCheckBoxImage),
                new PropertyMetadata(NorrorelImage.Checked, OnIsCheckedChanged));

        /// <summary>
        /// Gets or sets the image to display when the checkbox is unchecked.
        /// </summary>
        /// <returns>The <see cref="NorrorelImage"/> representing the unchecked state.</returns>
        public NorrorelImage UncheckedImage
        {
            get { return (NorrorelImage)GetValue(UncheckedImageProperty); }
            set { SetValue(UncheckedImageProperty, value); }
        }

        /// <summary>
        /// Dependency property for <see cref="UncheckedImage"/>, initialized to <see cref="NorrorelImage.Unchecked"/>.
        /// </summary>
        public static readonly DependencyProperty UncheckedImageProperty =
            DependencyProperty.Register(
                nameof(UncheckedImage),
                typeof(NorrorelImage),
                typeof(NorrorelCheckBoxImage),
                new PropertyMetadata(NorrorelImage.Unchecked, OnIsCheckedChanged));
    }
}

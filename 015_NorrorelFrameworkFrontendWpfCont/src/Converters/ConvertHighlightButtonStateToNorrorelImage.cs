/*
 * Picks one of three images for a button from two bound flags. The images are fixed when the
 * converter is built. ConvertBack throws, so the binding is one-way.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    public class ConvertHighlightButtonStateToNorrorelImage : System.Windows.Data.IMultiValueConverter
    {
        private NorrorelImage _highlightImage;
        private NorrorelImage _disabledImage;
        private NorrorelImage _onMouseOverImage;        
        public ConvertHighlightButtonStateToNorrorelImage(NorrorelImage highlightImage, NorrorelImage disabledImage, NorrorelImage onMouseOverImage)
        {
            _highlightImage = highlightImage;
            _disabledImage = disabledImage;
            _onMouseOverImage = onMouseOverImage;
        }
        
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] must be IsEnabled and values[1] IsMouseOver, in that order. A null or
            // non-bool in either slot makes the cast throw.
            var isEnabled = (bool)values[0];
            var isMouseOver = (bool)values[1];
            
            // Disabled takes precedence over hover. Disabled and hovered gives the disabled image.
            // Enabled but not hovered gives the highlight image. Enabled and hovered gives the
            // mouse-over image.
            if(!isEnabled)
                return _disabledImage;
            else if (!isMouseOver)
                return _highlightImage;
            else
                return _onMouseOverImage;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

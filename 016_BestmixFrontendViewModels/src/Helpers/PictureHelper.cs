/*
 * Converts picture streams to image sources at the X100 size and holds the file-dialog filter and
 * the accepted picture extensions.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.IO;
using System.Windows.Media;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class PictureHelper
    {
        public const string ImageFilter = "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.svg;*.bmp";

        /// <summary>
        /// Extensions are stored in upper case with a leading dot.
        /// </summary>
        public static string[] ValidImagePictureExtensions = [".SVG", ".JPEG", ".BMP", ".PNG", ".JPG", ".TIF", ".GIF"];

        public static ImageSource SetPicture(Stream picture, bool isSvg)
        {
            ImageSource result;
            try
            {
                result = picture.ToImageSource(NorrorelImageSize.X100, isSvg);
            }
            catch
            {
                // Any failure during conversion yields null instead of an exception.
                result = null;
            }

            return result;
        }
    }
}

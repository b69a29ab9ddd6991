using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Frontend.WpfControls.Converters
{
    /// <summary>
    /// Renders a NorrorelImage at the large size (e.g. for a window icon).
    /// </summary>
    public class ConvertNorrorelImageToLargeImageSource : ConvertNorrorelImageToImageSource
    {
        public ConvertNorrorelImageToLargeImageSource() : base(NorrorelImageSize.Large)
        {
        }
    }
}

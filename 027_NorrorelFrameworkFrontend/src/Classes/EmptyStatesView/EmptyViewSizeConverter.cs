/*
 * Extension methods that map an empty-state view size to an image size and to title and
 * description font sizes. Small gives a 128 image with fonts of 18 and 14. Large gives a 256 image
 * with fonts of 24 and 18.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Frontend.Classes.EmptyStatesView
{
    public static class EmptyViewSizeConverter
    {
        public static NorrorelImageSize ToNorrorelImageSize(this EEmptyStatesViewSize viewSize)
        {
            // Any value other than Small or Large throws ArgumentOutOfRangeException, so a new
            // size needs a case in all three switches.
            return viewSize switch
            {
                EEmptyStatesViewSize.Small => NorrorelImageSize.Size128,
                EEmptyStatesViewSize.Large => NorrorelImageSize.Size256,
                _ => throw new ArgumentOutOfRangeException(nameof(viewSize), viewSize, null)
            };
        }

        /// <summary>
        /// Title font size for the view, e.g. Large gives 24.
        /// </summary>
        public static double ToTitleFontSize(this EEmptyStatesViewSize viewSize)
        {
            return viewSize switch
            {
                EEmptyStatesViewSize.Small => 18,
                EEmptyStatesViewSize.Large => 24,
                _ => throw new ArgumentOutOfRangeException(nameof(viewSize), viewSize, null)
            };
        }

        /// <summary>
        /// Description font size, always smaller than the title at the same size: 14 against 18,
        /// and 18 against 24.
        /// </summary>
        public static double ToDescriptionFontSize(this EEmptyStatesViewSize viewSize)
        {
            return viewSize switch
            {
                EEmptyStatesViewSize.Small => 14,
                EEmptyStatesViewSize.Large => 18,
                _ => throw new ArgumentOutOfRangeException(nameof(viewSize), viewSize, null)
            };
        }
    }
}

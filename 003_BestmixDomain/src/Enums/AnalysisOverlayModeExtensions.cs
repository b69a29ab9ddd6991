using System;
using System.Linq;

namespace Bestmix.Domain.Enums
{
    public static class AnalysisOverlayModeExtensions
    {
        /// <summary>
        /// The order of this array sets what MinFlag and MaxFlag return: Overlay first,
        /// InheritedBase last.
        /// </summary>
        private static readonly AnalysisOverlayMode[] _analysisOverlayModes = { AnalysisOverlayMode.Overlay, AnalysisOverlayMode.Inherited, AnalysisOverlayMode.InheritedBase };

        /// <summary>
        /// Moves work from one flag to a new flag
        /// </summary>
        /// <param name="overlay">The overlay.</param>
        /// <param name="oldFlag">The old flag.</param>
        /// <param name="newFlag">The new flag.</param>
        /// <returns></returns>
        public static AnalysisOverlayMode MoveFlag(this AnalysisOverlayMode overlay, AnalysisOverlayMode oldFlag, AnalysisOverlayMode newFlag)
        {
            // Does nothing unless every bit of oldFlag is set; then those bits go and newFlag is
            // added.
            if (overlay.HasFlag(oldFlag))
            {
                overlay = overlay & ~oldFlag;
                overlay |= newFlag;
            }

            return overlay;
        }

        /// <summary>
        /// Returns the most recent overlay effect relation
        /// </summary>
        /// <param name="overlay">The overlay.</param>
        /// <returns></returns>
        public static AnalysisOverlayMode MinFlag(this AnalysisOverlayMode overlay)
        {
            // Returns the first mode of the array that is set, or None when none are.
            foreach (var m in _analysisOverlayModes)
            {
                if (overlay.HasFlag(m)) return m;
            }

            return AnalysisOverlayMode.None;
        }

        /// <summary>
        /// Returns the least recent overlay effect relation
        /// </summary>
        /// <param name="overlay">The overlay.</param>
        /// <returns></returns>
        public static AnalysisOverlayMode MaxFlag(this AnalysisOverlayMode overlay)
        {
            // Same search from the other end, so the last mode of the array that is set wins.
            foreach (var m in _analysisOverlayModes.ToList().Reverse<AnalysisOverlayMode>())
            {
                if (overlay.HasFlag(m)) return m;
            }

            return AnalysisOverlayMode.None;
        }
    }
}

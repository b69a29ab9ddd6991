/*
 * Converts push-pull choices to and from flag values. DeterminePushPullMode builds a
 * FormulaPushPullMode flag set from three booleans, and HasGenericDataSelected tests such a set
 * for limits or min-max. DetermineRestoreMode maps the name of a visual field to the
 * FormulaPushPullRestoreMode that restores it.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Enums
{
    public static class FormulaPushPullModeExtensions
    {
        public const string DefaultArgumentOutOfRangeMessage = "This FormulaPushPullMode is not supported is this context";


        public static bool HasGenericDataSelected(this FormulaPushPullMode pushPullMode)
        {
            // MinMaxGuaranteed alone does not count, so a mode built only from setMinMaxGuaranteed
            // returns false here.
            return pushPullMode.HasFlag(FormulaPushPullMode.MinMax) || pushPullMode.HasFlag(FormulaPushPullMode.Limits);
        }

        /// <summary>
        /// Determines the push pull mode.
        /// </summary>
        /// <param name="setLimits">if set to <c>true</c> [set limits].</param>
        /// <param name="setMinMax">if set to <c>true</c> [set minimum maximum].</param>
        /// <param name="setMinMaxGuaranteed">if set to <c>true</c> [set minimum maximum guaranteed].</param>
        /// <returns></returns>
        public static FormulaPushPullMode DeterminePushPullMode(this bool setLimits, bool setMinMax, bool setMinMaxGuaranteed = false)
        {
            // The first bool is the extension receiver, so a call reads
            // setLimits.DeterminePushPullMode(setMinMax). Each true argument ORs in its own flag,
            // so (true, true) gives Limits | MinMax, and all false stays None.
            var ret = FormulaPushPullMode.None;

            if (setLimits)
            {
                ret |= FormulaPushPullMode.Limits;
            }

            if (setMinMax)
            {
                ret |= FormulaPushPullMode.MinMax;
            }

            if (setMinMaxGuaranteed)
            {
                ret |= FormulaPushPullMode.MinMaxGuaranteed;
            }

            return ret;
        }
    }

    public static class FormulaPushPullRestoreModeExtensions
    {
        public const string DefaultArgumentOutOfRangeMessage = "This FormulaPushPullRestoreMode is not supported is this context";

        /// <summary>
        /// Determines the restore mode.
        /// </summary>
        /// <param name="fieldname">The fieldname.</param>
        /// <returns></returns>
        public static FormulaPushPullRestoreMode DetermineRestoreMode(this string fieldname)
        {
            // Names must match exactly and case-sensitively, and the lower and upper field of each
            // pair map to the same restore mode.
            switch (fieldname)
            {
                case "VisualLowerLimit":
                case "VisualUpperLimit":
                    return FormulaPushPullRestoreMode.RestoreLimits;

                case "VisualMinimum":
                case "VisualMaximum":
                    return FormulaPushPullRestoreMode.RestoreMinMax;

                case "VisualMinimumGuaranteed":
                case "VisualMaximumGuaranteed":
                    return FormulaPushPullRestoreMode.RestoreMinMaxGuaranteed;

                // Any other name, null included, gives None.
                default:
                    return FormulaPushPullRestoreMode.None;
            }
        }
    }
}

/*
 * Value type holding lower and upper limits, an inclusion flag and an optional step; static
 * members build common bounds as new values on every access.
 */
namespace Bestmix.Optimization.Solvers
{
    public struct Bound
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public bool HasMinimalInclusion { get; set; }
        public double? StepValue { get; set; }
        /// <summary>
        /// Min equals Max, so the range holds one point; HasMinimalInclusion stays false and
        /// StepValue null.
        /// </summary>
        public static Bound Fixed(double value)
        {
            return new Bound()
            {
                Max = value,
                Min = value
            };
        }
        public static Bound Zero { get { return Fixed(0); } }

        public static Bound ZeroToInfinity {
            get
            {
                return new Bound()
                {
                    Min = 0.0,
                    Max = double.PositiveInfinity
                };
            }
        }
    }
}

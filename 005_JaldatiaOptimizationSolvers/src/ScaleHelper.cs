using System;

namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Helpers to perform scalling on matrix
    /// </summary>
    internal class ScaleHelper
    {
        /// <summary>
        /// Scale parameter
        /// </summary>
        public static string ScaleFactorBias = "ScaleFactorBias";
        /// <summary>
        /// Minimum RHS value for scaling
        /// </summary>
        public static string MinScaledRHS = "MinScaledRHS"; 
        private bool _doScale;
        private double _scaleFactorBias = 1000;
        private double _minScaledRHS = 0.1;

        /// <summary>
        /// Create helper given scale activation (if false activate no scaling at all)
        /// </summary>
        /// <param name="doScale">Activate scaling</param>
        public ScaleHelper(bool doScale)
        {
            _doScale = doScale;
        }

        /// <summary>
        /// Set scaleFactor bias parameter from its string value
        /// </summary>
        /// <param name="scaleFactorBias">Scale factor bias value as string</param>
        public void SetScaleFactorBias(string scaleFactorBias)
        {
            // TryParse writes 0 on failure, so unparsable text turns the bias off rather than
            // keeping 1000.
            double.TryParse(scaleFactorBias.Trim(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out _scaleFactorBias);
        }

        /// <summary>
        /// Set minmum RHS value that will be used to determine scale factor
        /// </summary>
        /// <param name="minRHS">minimum RHS value as string</param>
        public void SetMinRHS(string minRHS)
        {
            // As above, unparsable text sets the minimum to 0, which turns the RHS adjustment off.
            double.TryParse(minRHS.Trim(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out _minScaledRHS);
        }

        /// <summary>
        /// Calcul a scale factor using max and minimum value of a vector
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <returns>scale factor</returns>
        public double minmax_to_scale(double min, double max)
        {
            double scaleFactor;
            // Returns the inverse geometric mean of min and max; e.g. min 0.01 and max 100 give
            // 1/sqrt(1) = 1, and min 4 and max 16 give 1/8.
            if (min == 0 || max == 0)
                scaleFactor = 1;
            else if (min < 1e+38 && max < 1e+38)
                scaleFactor = 1 / Math.Sqrt(min * max);
            else
                scaleFactor = 1 / Math.Pow(2, (Math.Log(min) + Math.Log(max)) / 2);
            return scaleFactor;
        }

        /// <summary>
        /// Calcul a scale factor for the passed vector
        /// </summary>
        /// <param name="rhs">scale factor depend on rhs value</param>
        /// <param name="scaleDown">Only scale down (if false, scaling is still possible to increase coefficient)</param>
        /// <param name="vector">Vector to scale</param>
        /// <returns>scale factor</returns>
        public double ScaleFactor(double? rhs, bool scaleDown, double[] vector)
        {
            return ScaleFactor(rhs, scaleDown, vector, vector.Length);
        }

        /// <summary>
        /// Calcul a scale factor for the passed vector
        /// </summary>
        /// <param name="rhs">scale factor depend on rhs value</param>
        /// <param name="scaleDown">Only scale down (if false, scaling is still possible to increase coefficient)</param>
        /// <param name="vector">Vector to scale</param>
        /// <param name="length">Vector length</param>
        /// <param name="vector2">Vector (if it's a constraint, can be used to adjust scale factor to fit decision variable)</param>
        /// <param name="length2">Vector2 length</param>
        /// <returns>scale factor</returns>
        public double ScaleFactor(double? rhs, bool scaleDown, double[] vector, int length, double[] vector2 = null, int length2 = 0)
        {
            double scaleFactor;
            if (!_doScale)
                scaleFactor = 1.0;
            else
            {
                // Magnitudes at or below 1e-6 count as near zero; they feed maxcLimit only when no
                // larger value exists.
                double minc = double.MaxValue;
                double mincNotNull = double.MaxValue;
                double maxc = 0.0;
                double maxcLimit = 0.0;
                for (int i = 0; i < length; i++)
                {
                    double c = Math.Abs(vector[i]);
                    if (c > 1e-06)
                    {
                        if (c < minc)
                            minc = c;
                        if (c > maxc)
                            maxc = c;
                    }
                    else
                        if (c > maxcLimit) maxcLimit = c;

                    if (c != 0.0 && c < mincNotNull)
                        mincNotNull = c;
                }

                // The second vector's coefficients widen the same min and max range.
                if (vector2 != null)
                    for (int i =0; i < length2; i++)
                    {
                        double c = Math.Abs(vector2[i]);
                        if (c > 1e-06)
                        {
                            if (c < minc)
                                minc = c;
                            if (c > maxc)
                                maxc = c;
                        }
                        else
                            if (c > maxcLimit) maxcLimit = c;

                        if (c != 0.0 && c < mincNotNull)
                            mincNotNull = c;
                    }

                // An all-near-zero row is scaled by its largest tiny value; otherwise maxcLimit is
                // reset to the true maximum, which the later checks use.
                if (maxc == 0.0)
                    scaleFactor = minmax_to_scale(maxcLimit, maxcLimit);
                else
                    scaleFactor = minmax_to_scale(minc, maxcLimit = maxc);

                // Multiplies by the bias when the smallest nonzero coefficient would drop to 1e-6
                // or below, and either the largest coefficient stays under 1e7 after the bias or
                // the result stays below 1.
                if (_scaleFactorBias != 0.0 && mincNotNull != double.MaxValue && mincNotNull * scaleFactor <= 1e-06 && (maxcLimit * scaleFactor * _scaleFactorBias < 1e+7 || scaleFactor * _scaleFactorBias < 1))
                {
                    scaleFactor *= _scaleFactorBias;
                }

                // Never lets a scale-up push the largest coefficient to 1e7 or above.
                if (scaleFactor > 1 && maxcLimit * scaleFactor >= 1e7)
                    scaleFactor = 1;

                double absRHS = Math.Abs(rhs ?? 0);
                // Raises the factor so that |rhs| reaches _minScaledRHS, e.g. rhs 0.001 with a
                // minimum of 0.1 gives 100, provided coefficients stay under 1e7.
                if (absRHS > 1.0e-13 && _minScaledRHS != 0.0 && absRHS * scaleFactor < _minScaledRHS && maxcLimit * _minScaledRHS / absRHS < 1e+7)
                {
                    scaleFactor = _minScaledRHS / absRHS;
                }

                // With scaleDown false, the factor is never below 1.
                if (!scaleDown && scaleFactor < 1)
                    scaleFactor = 1;
            }

            return scaleFactor;
        }

        /// <summary>
        /// Scale a vector.
        /// Calcul a scale factor then multiply all item of the vector by this scale factor
        /// </summary>
        /// <param name="rhs">scale factor depend on rhs value</param>
        /// <param name="scaleDown">Only scale down (if false, scaling is still possible to increase coefficient)</param>
        /// <param name="vector">Vector to scale</param>
        /// <returns>Scale factor applied</returns>
        public double ScaleVector(double? rhs, bool scaleDown, double[] vector)
        {
            return ScaleVector(rhs, scaleDown, vector, vector.Length);
        }

        /// <summary>
        /// Scale a vector.
        /// Calcul a scale factor then multiply all item of the vector by this scale factor
        /// </summary>
        /// <param name="rhs">scale factor depend on rhs value</param>
        /// <param name="scaleDown">Only scale down (if false, scaling is still possible to increase coefficient)</param>
        /// <param name="vector">Vector to scale</param>
        /// <param name="length">Vector length</param>
        /// <returns>Scale factor applied</returns>
        public double ScaleVector(double? rhs, bool scaleDown, double[] vector, int length)
        {
            double scaleFactor = ScaleFactor(rhs, scaleDown, vector, length);
            ScaleVector(vector, length, scaleFactor);
            return scaleFactor;
        }

        /// <summary>
        /// Multiply each item of passed vector by the passed scale factor
        /// </summary>
        /// <param name="vector">Vector to scale</param>
        /// <param name="length">vector length</param>
        /// <param name="scaleFactor">scale factor</param>
        public void ScaleVector(double[] vector, int length, double scaleFactor)
        {
            // A factor of exactly 1 skips the loop, leaving the vector unchanged.
            if (scaleFactor != 1.0)
            {
                for (int i = 0; i < length; i++)
                    vector[i] *= scaleFactor;
            }
        }
    }
}

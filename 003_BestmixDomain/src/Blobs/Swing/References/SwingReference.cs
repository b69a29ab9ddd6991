namespace Bestmix.Domain.Blobs.Swing.References
{
    /// <summary>
    /// Reference values for a constraint. Either a fixed value or a minimum and maximum is set, and
    /// the rest stay null.
    /// </summary>
    public class SwingReference
    {
        /// <summary>
        /// The parameterless constructor leaves all values null.
        /// </summary>
        public SwingReference()
        {
        }

        /// <summary>
        /// Gets or sets the reference value of the fixed constraint.
        /// </summary>
        public double? ReferenceValue { get; set; }
        /// <summary>
        /// Gets or sets the reference value of the minimum constraint.
        /// </summary>
        public double? ReferenceMinimumValue { get; set; }
        /// <summary>
        /// Gets or sets the reference value of the maximum constraint.
        /// </summary>
        public double? ReferenceMaximumValue { get; set; }

        public SwingReference(double referenceValue)
        {
            ReferenceValue = referenceValue;
        }

        /// <summary>
        /// Sets only the bounds, so ReferenceValue stays null.
        /// </summary>
        public SwingReference(double referenceMinimum, double referenceMaximum)
        {
            ReferenceMinimumValue = referenceMinimum;
            ReferenceMaximumValue = referenceMaximum;
        }
    }
}

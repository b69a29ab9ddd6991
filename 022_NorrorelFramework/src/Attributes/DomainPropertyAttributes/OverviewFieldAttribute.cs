/*
 * Property attribute holding a display sequence, optional sub-field names and an optional decimal
 * count.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OverviewFieldAttribute : Attribute
    {
        public double DisplaySequence { get; }
        public string[] SubFieldNames { get; }
        /// <summary>
        /// Stays null unless the constructor taking numericDecimals is used.
        /// </summary>
        public int? NumericDecimals { get; set; }

        public OverviewFieldAttribute(double displaySequence)
        {
            DisplaySequence = displaySequence;
        }

        public OverviewFieldAttribute(double displaySequence, params string[] subFieldNames) : this(displaySequence)
        {
            SubFieldNames = subFieldNames;
        }

        /// <summary>
        /// The leading int keeps this overload apart from the params one; (2, 1.5, "A") gives
        /// NumericDecimals 2, DisplaySequence 1.5 and one sub-field.
        /// </summary>
        public OverviewFieldAttribute(int numericDecimals, double displaySequence, params string[] subFieldNames) : this(displaySequence, subFieldNames)
        {
            NumericDecimals = numericDecimals;
        }
    }
}

/*
 * Property attribute holding a display sequence and optional sub-field names.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LookupEditFieldAttribute : Attribute
    {
        public double DisplaySequence { get; }
        public string[] SubFieldNames { get; }

        /// <summary>
        /// A call with only a sequence binds here rather than to the params overload, so
        /// SubFieldNames stays null, not empty.
        /// </summary>
        public LookupEditFieldAttribute(double displaySequence)
        {
            DisplaySequence = displaySequence;
        }

        public LookupEditFieldAttribute(double displaySequence, params string[] subFieldNames) : this(displaySequence)
        {
            SubFieldNames = subFieldNames;
        }
    }
}

/*
 * Property attribute giving a display sequence plus optional sub-field names, a format setting and
 * a subfield-only flag. Every constructor chains down to the one taking only the sequence.
 */
using Norrorel.Framework.Enums;
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ListviewFieldAttribute : Attribute
    {
        public double DisplaySequence { get; }
        public string[] SubFieldNames { get; }
        public ListViewFormatSetting FormatSetting { get; }
        public bool ShowOnlyAsSubfield { get; }

        /// <summary>
        /// Members not set keep their defaults: SubFieldNames null, FormatSetting the enum's zero
        /// value and ShowOnlyAsSubfield false.
        /// </summary>
        public ListviewFieldAttribute(double displaySequence)
        {
            DisplaySequence = displaySequence;
        }

        public ListviewFieldAttribute(double displaySequence, ListViewFormatSetting formatSetting) : this(displaySequence)
        {
            FormatSetting = formatSetting;
        }


        /// <summary>
        /// SubFieldNames stays null with this overload.
        /// </summary>
        public ListviewFieldAttribute(double displaySequence, ListViewFormatSetting formatSetting, bool showOnlyAsSubfield) : this(displaySequence)
        {
            FormatSetting = formatSetting;
            ShowOnlyAsSubfield = showOnlyAsSubfield;
        }

        public ListviewFieldAttribute(double displaySequence, params string[] subFieldNames) : this(displaySequence)
        {
            SubFieldNames = subFieldNames;
        }

        /// <summary>
        /// Chains through the params constructor, so it sets DisplaySequence, SubFieldNames and
        /// FormatSetting, while ShowOnlyAsSubfield stays false.
        /// </summary>
        public ListviewFieldAttribute(double displaySequence, ListViewFormatSetting formatSetting, params string[] subFieldNames) : this(displaySequence, subFieldNames)
        {
            FormatSetting = formatSetting;
        }
    }
}

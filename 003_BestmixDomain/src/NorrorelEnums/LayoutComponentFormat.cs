namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The used format
    /// </summary>
    public class LayoutComponentFormat : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Continuous and Columns are the two layouts; stored names must match these field names.
        /// </summary>
        [DefaultTranslation("Continuous")]
        public static LayoutComponentFormat Continuous;

        [DefaultTranslation("Columns")]
        public static LayoutComponentFormat Columns;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary> Returns the LayoutComponentFormat which has the specified name as its name. </summary>
        public static LayoutComponentFormat GetByName(string name)
        {
            // Resolves a stored name to its field, so renaming a field breaks saved layouts.
            return GetByName<LayoutComponentFormat>(name);
        }

        /// <summary> Returns a full list of all LayoutComponentFormats. </summary>
        public static List<LayoutComponentFormat> GetAll()
        {
            // Lists every format declared on this type.
            return GetAll<LayoutComponentFormat>();
        }
    }
}

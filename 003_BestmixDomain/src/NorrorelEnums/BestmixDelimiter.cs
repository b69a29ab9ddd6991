using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// A field separator for text import and export.
    /// </summary>
    public class BestmixDelimiter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Comma sign (,).
        /// </summary>
        [DefaultTranslation("Comma (,)")]
        public static BestmixDelimiter Comma;

        /// <summary>
        /// Semicolon sign (;).
        /// </summary>
        [DefaultTranslation("Semicolon (;)")]
        public static BestmixDelimiter Semicolon;

        /// <summary>
        /// Space sign ( ).
        /// </summary>
        [DefaultTranslation("Space ( )")]
        public static BestmixDelimiter Space;

        /// <summary>
        /// Tab.
        /// </summary>
        [DefaultTranslation("Tab")]
        public static BestmixDelimiter Tab;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Gets the sign of an instance.
        /// </summary>
        /// <returns></returns>
        public string GetDelimiter()
        {
            // An instance not matched here yields an empty string.
            if (this == Comma)
            {
                return ",";
            }
            if (this == Semicolon)
            {
                return ";";
            }
            if (this == Space)
            {
                return " ";
            }
            if (this == Tab)
            {
                return "\t";
            }
            return "";
        }

        /// <summary>
        /// Converts the given sign to the according <see cref="BestmixDelimiter"/>.
        /// </summary>
        /// <param name="sign">Sign to convert.</param>
        /// <returns>The <see cref="BestmixDelimiter"/> of the <paramref name="sign"/>.</returns>
        public static BestmixDelimiter ConvertDelimiter(string sign)
        {
            // Unrecognised input, including null, falls back to Semicolon rather than to a "none"
            // value.
            if(sign == ",")
            {
                return Comma;
            }
            if(sign == ";")
            {
                return Semicolon;
            }
            if(sign == " ")
            {
                return Space;
            }
            if(sign == "\t")
            {
                return Tab;
            }
            return Semicolon;
        }

        /// <summary>
        /// Gets a <see cref="BestmixDelimiter"/> by its name.
        /// </summary>
        /// <param name="name">The name to search by.</param>
        /// <returns>The <see cref="BestmixDelimiter"/>.</returns>
        public static BestmixDelimiter GetByName(string name)
        {
            return GetByName<BestmixDelimiter>(name);
        }

        /// <summary>
        /// Gets all <see cref="BestmixDelimiter"/>s. 
        /// </summary>
        /// <returns>All <see cref="BestmixDelimiter"/>s.</returns>
        public static List<BestmixDelimiter> GetAll()
        {
            return GetAll<BestmixDelimiter>();
        }
    }
}

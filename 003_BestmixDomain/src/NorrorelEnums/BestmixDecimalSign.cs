using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// A separator sign for number formatting. None maps to an empty string both ways.
    /// </summary>
    public class BestmixDecimalSign : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Comma sign (,).
        /// </summary>
        [DefaultTranslation("Comma (,)")]
        public static BestmixDecimalSign Comma;

        /// <summary>
        /// Period sign (.).
        /// </summary>
        [DefaultTranslation("Period (.)")]
        public static BestmixDecimalSign Period;

        /// <summary>
        /// Apostrophe sign (').
        /// </summary>
        [DefaultTranslation("Apostrophe (')")]
        public static BestmixDecimalSign Apostrophe;

        /// <summary>
        /// Space sign ( ).
        /// </summary>
        [DefaultTranslation("Space ( )")]
        public static BestmixDecimalSign Space;

        /// <summary>
        /// No sign.
        /// </summary>
        [DefaultTranslation("None")]
        public static BestmixDecimalSign None;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Gets the sign of an instance.
        /// </summary>
        /// <returns></returns>
        public string GetSign()
        {
            // Any instance not matched here, including None, yields an empty string.
            if (this == Period)
            {
                return ".";
            }
            if (this == Comma)
            {
                return ",";
            }
            if (this == Space)
            {
                return " ";
            }
            if (this == Apostrophe)
            {
                return "'";
            }
            return "";
        }

        /// <summary>
        /// Converts the given sign to the according <see cref="BestmixDecimalSign"/>.
        /// </summary>
        /// <param name="sign">Sign to convert.</param>
        /// <returns>The <see cref="BestmixDecimalSign"/> of the <paramref name="sign"/>.</returns>
        public static BestmixDecimalSign ConvertDecimalSign(string sign)
        {
            // Any unmatched input, including null and an empty string, maps to None.
            if (sign == ".")
            {
                return Period;
            }
            if (sign == ",")
            {
                return Comma;
            }
            if (sign == " ")
            {
                return Space;
            }
            if (sign == "'")
            {
                return Apostrophe;
            }
            return None;
        }


        /// <summary>
        /// Gets a new list with <see cref="Period"/> and <see cref="Comma"/>.
        /// </summary>
        /// <returns>A new list with <see cref="Period"/> and <see cref="Comma"/>.</returns>
        public static List<BestmixDecimalSign> GetOnlyDecimalSigns()
        {
            // Only these two are valid as a decimal separator. Apostrophe and Space are used for
            // grouping only.
            return new List<BestmixDecimalSign>
                       {
                           BestmixDecimalSign.Period,
                           BestmixDecimalSign.Comma
                       };
        }

        /// <summary>
        /// Gets a <see cref="BestmixDecimalSign"/> by its name.
        /// </summary>
        /// <param name="name">The name to search by.</param>
        /// <returns>The <see cref="BestmixDecimalSign"/>.</returns>
        public static BestmixDecimalSign GetByName(string name)
        {
            return GetByName<BestmixDecimalSign>(name);
        }

        /// <summary>
        /// Gets all <see cref="BestmixDecimalSign"/>s. 
        /// </summary>
        /// <returns>All <see cref="BestmixDecimalSign"/>s.</returns>
        public static List<BestmixDecimalSign> GetAll()
        {
            return GetAll<BestmixDecimalSign>();
        }
    }
}

using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Date format of bestmix.
    /// </summary>
    public class BestmixDateFormat : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// A standard date format "dd/MM/yyyy".
        /// </summary>
        [DefaultTranslation("dd/MM/yyyy")]
        public static BestmixDateFormat DateFormat1;

        /// <summary>
        /// A standard date format "dd-MM-yyyy".
        /// </summary>
        [DefaultTranslation("dd-MM-yyyy")]
        public static BestmixDateFormat DateFormat2;

        /// <summary>
        /// A standard date format "dd.MM.yyyy".
        /// </summary>
        [DefaultTranslation("dd.MM.yyyy")]
        public static BestmixDateFormat DateFormat3;

        /// <summary>
        /// A standard date format "dd/MM/yy".
        /// </summary>
        [DefaultTranslation("dd/MM/yy")]
        public static BestmixDateFormat DateFormat4;

        /// <summary>
        /// A standard date format "dd-MM-yy".
        /// </summary>
        [DefaultTranslation("dd-MM-yy")]
        public static BestmixDateFormat DateFormat5;

        /// <summary>
        /// A standard date format "dd.MM.yy".
        /// </summary>
        [DefaultTranslation("dd.MM.yy")]
        public static BestmixDateFormat DateFormat6;
        
        /// <summary>
        /// A standard date format "MM/dd/yy".
        /// </summary>
        [DefaultTranslation("MM/dd/yy")]
        public static BestmixDateFormat DateFormat7;
        
        /// <summary>
        /// A standard date format "MM-dd-yy".
        /// </summary>
        [DefaultTranslation("MM-dd-yy")]
        public static BestmixDateFormat DateFormat8;
        
        /// <summary>
        /// A standard date format "MM.dd.yy".
        /// </summary>
        [DefaultTranslation("MM.dd.yy")]
        public static BestmixDateFormat DateFormat9;

        /// <summary>
        /// A standard date format "MM/dd/yyyy".
        /// </summary>
        [DefaultTranslation("MM/dd/yyyy")]
        public static BestmixDateFormat DateFormat10;

        /// <summary>
        /// A standard date format "MM-dd-yyyy".
        /// </summary>
        [DefaultTranslation("MM-dd-yyyy")]
        public static BestmixDateFormat DateFormat11;

        /// <summary>
        /// A standard date format "MM.dd.yyyy".
        /// </summary>
        [DefaultTranslation("MM.dd.yyyy")]
        public static BestmixDateFormat DateFormat12;

        /// <summary>
        /// A standard date format "yyyy/MM/dd"
        /// </summary>
        [DefaultTranslation("yyyy/MM/dd")]
        public static BestmixDateFormat DateFormat13;

        /// <summary>
        /// A standard date format "yyyy-MM-dd"
        /// </summary>
        [DefaultTranslation("yyyy-MM-dd")]
        public static BestmixDateFormat DateFormat14;

        /// <summary>
        /// A standard date format "yyyy.MM.dd"
        /// </summary>
        [DefaultTranslation("yyyy.MM.dd")]
        public static BestmixDateFormat DateFormat15;

        /// <summary>
        /// A standard date format "dd MMM yyyy".
        /// </summary>
        [DefaultTranslation("dd MMM yyyy")]
        public static BestmixDateFormat DateFormat16;
        
        /// <summary>
        /// An xml date format "yyyy-MM-ddTHH:mm:ss"
        /// </summary>
        [DefaultTranslation("yyyy-MM-ddTHH:mm:ss")]
        public static BestmixDateFormat DateFormatXml;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Formats the date with the given formatting concerning to the given format.
        /// </summary>
        /// <param name="date">Date to format.</param>
        /// <param name="formatname">Format name.</param>
        /// <returns>Formatted date string.</returns>
        public static string FormatDate(DateTime date, string formatname)
        {
            // If the name does not resolve to a format, the overload below dereferences it and
            // fails.
            return FormatDate(date, GetByName(formatname));
        }

        /// <summary>
        /// Formats the date with the given formatting concerning to the given format.
        /// </summary>
        /// <param name="date">Date to format.</param>
        /// <param name="format">Format.</param>
        /// <returns>Formatted date string.</returns>
        public static string FormatDate(DateTime date, BestmixDateFormat format)
        {
            // The default translation text is used as the .NET format string, for example
            // "dd.MM.yyyy" turns 5 March 2024 into "05.03.2024". Changing that text changes the
            // output. Formatting uses the current culture, so "MMM" and the "/" separator follow
            // it.
            return date.ToString(format.TranslateToken.TokenDefaultValue);
        }

        /// <summary>
        /// Get a <see cref="BestmixDateFormat"/> by its name.
        /// </summary>
        /// <param name="name">The name to search by.</param>
        /// <returns>The <see cref="BestmixDateFormat"/>.</returns>
        public static BestmixDateFormat GetByName(string name)
        {
            return GetByName<BestmixDateFormat>(name);
        }

        /// <summary>
        /// Gets a list of all <see cref="BestmixDateFormat"/>s. 
        /// </summary>
        /// <returns>All <see cref="BestmixDateFormat"/>s.</returns>
        public static List<BestmixDateFormat> GetAll()
        {
            return GetAll<BestmixDateFormat>();
        }

        /// <summary>
        /// Gets a list of <see cref="BestmixDateFormat"/>s excluding the XML date format. 
        /// </summary>
        /// <returns>A list of  <see cref="BestmixDateFormat"/>s excluding the XML date format.</returns>
        public static List<BestmixDateFormat> GetAllExceptXmlFormat()
        {
            // GetAll is assumed to return a list the caller can change. Remove takes out only the
            // XML entry.
            var dateFormats = GetAll<BestmixDateFormat>();
            dateFormats.Remove(DateFormatXml);
            return dateFormats;
        }
    }
}

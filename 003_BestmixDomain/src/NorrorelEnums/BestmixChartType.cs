/*
 * Lists the chart kinds, each with a default translation and an image name, and offers fixed
 * subsets for particular uses. The subset methods build a new list from the static fields on each
 * call. Their order is the order written there, not declaration order, so callers receive vertical
 * before horizontal bars.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixChartType : NorrorelEnum, IHasTranslateToken
    {
        // Bar
        [DefaultTranslation("Horizontal bar chart")]
        [ImageName("BarChartHorizontal")]
        public static BestmixChartType HorizontalBar;
        [DefaultTranslation("Vertical bar chart")]
        [ImageName("BarChart")]
        public static BestmixChartType VerticalBar;
        // Line
        [DefaultTranslation("Line chart")]
        [ImageName("LineChart")]
        public static BestmixChartType Line;
        [DefaultTranslation("Spline chart")]
        [ImageName("SplineChart")]
        public static BestmixChartType Spline;
        // Constant
        [DefaultTranslation("Constant line")]
        [ImageName("LineChart")]
        public static BestmixChartType ConstantLine;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public BestmixChartType()
        {
        }

        public static BestmixChartType GetByName(string name)
        {
            return GetByName<BestmixChartType>(name);
        }

        public static List<BestmixChartType> GetAll()
        {
            return GetAll<BestmixChartType>();
        }

        /// <summary>
        /// Only the two bar kinds are offered here.
        /// </summary>
        public static List<BestmixChartType> GetAllForNutrientNutritionalInfo()
        {
            return [VerticalBar, HorizontalBar];
        }

        /// <summary>
        /// Line, vertical bar and spline only, in that order.
        /// </summary>
        public static List<BestmixChartType> GetAllForParameterNutritionalInfo()
        {
            return [Line, VerticalBar, Spline];
        }

        /// <summary>
        /// Equals the parameter list plus ConstantLine, which shares the LineChart image name with
        /// Line.
        /// </summary>
        public static List<BestmixChartType> GetAllForTableParameterReportGraphs()
        {
            return [Line, VerticalBar, Spline, ConstantLine];
        }
    }
}

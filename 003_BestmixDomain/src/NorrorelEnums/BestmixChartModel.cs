using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Each public static field is one named, translatable value of this option list. Its
    /// DefaultTranslation text is the fallback display label, and the field name is what GetByName
    /// matches. The blank comment lines group the fields into 3D bars, 2D bars, 2D pies and 3D
    /// pies.
    /// </summary>
    public class BestmixChartModel : NorrorelEnum, IHasTranslateToken
    {
        // 3D
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Box bar 3D")]
        public static BestmixChartModel BoxBar3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Cone bar 3D")]
        public static BestmixChartModel ConeBar3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Custom bar 3D")]
        public static BestmixChartModel CustomBar3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Cylinder bar 3D")]
        public static BestmixChartModel CylinderBar3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Hexagon bar 3D")]
        public static BestmixChartModel HexagonBar3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Pyramid bar 3D")]
        public static BestmixChartModel PyramidBar3D;
        // 2D Bar
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Borderless gradient bar 2D")]
        public static BestmixChartModel BorderlessGradientBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Borderless simple bar 2D")]
        public static BestmixChartModel BorderlessSimpleBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Custom bar 2D")]
        public static BestmixChartModel CustomBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Flat bar 2D")]
        public static BestmixChartModel FlatBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Flat glass bar 2D")]
        public static BestmixChartModel FlatGlassBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Glass cylinder bar 2D")]
        public static BestmixChartModel GlassCylinderBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Gradient bar 2D")]
        public static BestmixChartModel GradientBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("QOutset bar 2D")]
        public static BestmixChartModel OutsetBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Quasi 3D Bar 2D")]
        public static BestmixChartModel Quasi3DBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Simple bar 2D")]
        public static BestmixChartModel SimpleBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Steel column 2D")]
        public static BestmixChartModel SteelColumnBar2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Transparent bar 2D")]
        public static BestmixChartModel TransparentBar2D;
        // 2D Pie
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Borderless flat bar 2D")]
        public static BestmixChartModel BorderlessFlatPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Cupid pie 2D")]
        public static BestmixChartModel CupidPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Custom pie 2D")]
        public static BestmixChartModel CustomPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Flat pie 2D")]
        public static BestmixChartModel FlatPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Glare pie 2D")]
        public static BestmixChartModel GlarePie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Glass pie 2D")]
        public static BestmixChartModel GlassPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Glossy pie 2D")]
        public static BestmixChartModel GlossyPie2D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Simple pie 2D")]
        public static BestmixChartModel SimplePie2D;
        // 3D Pie
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Circle pie 3D")]
        public static BestmixChartModel CirclePie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Custom pie 3D")]
        public static BestmixChartModel CustomPie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Hexagon pie 3D")]
        public static BestmixChartModel HexagonPie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Pentagon pie 3D")]
        public static BestmixChartModel PentagonPie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Rectangle pie 3D")]
        public static BestmixChartModel RectanglePie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Rounded rectangle pie 3D")]
        public static BestmixChartModel RoundedRectanglePie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Semi circle pie 3D")]
        public static BestmixChartModel SemiCirclePie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Semi hexagon pie 3D")]
        public static BestmixChartModel SemiHexagonPie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Semi pentagon pie 3D")]
        public static BestmixChartModel SemiPentagonPie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Semi rectangle pie 3D")]
        public static BestmixChartModel SemiRectanglePie3D;
        // ReSharper disable once InconsistentNaming
        [DefaultTranslation("Semi rounded rectangle pie 3D")]
        public static BestmixChartModel SemiRoundedRectanglePie3D;

        /// <summary>
        /// Holds the translated label for this value. IHasTranslateToken requires it, and it is set
        /// through the public setter rather than by the constructor.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Kept as an empty public constructor. Adding arguments or logic here would change how
        /// every value of this list is created.
        /// </summary>
        public BestmixChartModel()
        {
        }

        /// <summary>
        /// The lookup goes by field name, so renaming a field breaks any name already stored or
        /// passed in, even if its translation text stays the same.
        /// </summary>
        public static BestmixChartModel GetByName(string name)
        {
            return GetByName<BestmixChartModel>(name);
        }

        public static System.Collections.Generic.List<BestmixChartModel> GetAll()
        {
            return GetAll<BestmixChartModel>();
        }

        /// <summary>
        /// Nutrient nutritional info offers exactly one style. Adding a value here widens what that
        /// screen lets the user pick, and the list is built fresh on each call.
        /// </summary>
        public static System.Collections.Generic.List<BestmixChartModel> GetAllForNutrientNutritionalInfo()
        {
            // The display label reads "QOutset" while the field is OutsetBar2D. Name lookups use
            // the field name, not this text.
            return [BorderlessSimpleBar2D];
        }
    }
}

namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the number of comparing axis for parametric comparison
    /// </summary>
    public class BestmixParametricsAxis : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines the Y-Axis
        /// </summary>
        [DefaultTranslation("Y-Axis")]
        public static BestmixParametricsAxis Yaxis;

        /// <summary>
        /// Defines the X-Axis
        /// </summary>
        [DefaultTranslation("X-Axis")]
        public static BestmixParametricsAxis Xaxis;

        /// <summary>
        /// Defines the Z-Axis
        /// </summary>
        [DefaultTranslation("Z-Axis")]
        public static BestmixParametricsAxis Zaxis;


        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixParametricsAxis matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixParametricsAxis</param>
        /// <returns>The BestmixParametricsAxis matching the name</returns>
        public static BestmixParametricsAxis GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; the result for an unknown name
            // follows the base class.
            return GetByName<BestmixParametricsAxis>(name);
        }

        /// <summary>
        /// Returns all BestmixParametricsAxis items
        /// </summary>
        /// <returns>A list of all BestmixParametricsAxis</returns>
        public static List<BestmixParametricsAxis> GetAll()
        {
            // The order of the returned axes comes from the framework base, not from the Y, X, Z
            // declaration order.
            return GetAll<BestmixParametricsAxis>();
        }
    }
}

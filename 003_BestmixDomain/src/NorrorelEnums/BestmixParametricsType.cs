namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the type of BestmixParametricsType
    /// </summary>
    public class BestmixParametricsType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines an evaluation type
        /// </summary>
        [DefaultTranslation("Evaluation")]
        public static BestmixParametricsType Evaluation;

        /// <summary>
        /// Defines an optimization type
        /// </summary>
        [DefaultTranslation("Optimization")]
        public static BestmixParametricsType Optimization;


        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixParametricsType matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixParametricsType</param>
        /// <returns>The BestmixParametricsType matching the name</returns>
        public static BestmixParametricsType GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; the result for an unknown name
            // follows the base class.
            return GetByName<BestmixParametricsType>(name);
        }

        /// <summary>
        /// Returns all BestmixParametricsType items
        /// </summary>
        /// <returns>A list of all BestmixParametricsType</returns>
        public static List<BestmixParametricsType> GetAll()
        {
            // Returns Evaluation and Optimization as the framework base enumerates them.
            return GetAll<BestmixParametricsType>();
        }
    }
}

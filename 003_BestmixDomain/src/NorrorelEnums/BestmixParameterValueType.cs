namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes BestmixParameterValueType
    /// </summary>
    [ComVisible(true)]
    public class BestmixParameterValueType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a value bestmix parameter value type
        /// </summary>
        [DefaultTranslation("Value")]
        public static BestmixParameterValueType Value;

        /// <summary>
        /// Defines a target bestmix parameter value type
        /// </summary>
        [DefaultTranslation("Target")]
        public static BestmixParameterValueType Target;

        /// <summary>
        /// Defines a min bestmix parameter value type
        /// </summary>
        [DefaultTranslation("Minimum")]
        public static BestmixParameterValueType Minimum;

        /// <summary>
        /// Defines a max bestmix parameter value type
        /// </summary>
        [DefaultTranslation("Maximum")]
        public static BestmixParameterValueType Maximum;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixParameterValueType matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixParameterValueType</param>
        /// <returns>The BestmixParameterValueType matching the name</returns>
        public static BestmixParameterValueType GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixParameterValueType>(name);
        }

        /// <summary>
        /// Returns all BestmixParameterValueType items
        /// </summary>
        /// <returns>A list of all BestmixParameterValueType</returns>
        public static List<BestmixParameterValueType> GetAll()
        {
            // Returns Value, Target, Minimum and Maximum as the framework base enumerates them.
            return GetAll<BestmixParameterValueType>();
        }
    }
}

namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;
 
    /// <summary>
    /// Describes the different types of ingredient activation.
    /// </summary>
    public class BestmixProductActivationType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a setting from product master.
        /// </summary>
        [DefaultTranslation("Setting from product master")]
        public static NorrorelEnum SettingFromProductMaster;

        /// <summary>
        /// Defines a yes option.
        /// </summary>
        [DefaultTranslation("Yes")]
        public static NorrorelEnum Yes;

        /// <summary>
        /// Defines a no option.
        /// </summary>
        [DefaultTranslation("No")]
        public static NorrorelEnum No;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get the Product Activation enum type by name.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>The enum type.</returns>
        public static BestmixProductActivationType GetByName(string name)
        {
            // The static fields are typed as NorrorelEnum rather than this class, so the lookup
            // result depends on how the framework base matches them.
            return GetByName<BestmixProductActivationType>(name);
        }

        /// <summary>
        /// Gets all the enums.
        /// </summary>
        /// <returns>Enums.</returns>
        public static List<BestmixProductActivationType> GetAll()
        {
            // The fields are declared as NorrorelEnum, so which of them are returned depends on how
            // the framework base collects values.
            return GetAll<BestmixProductActivationType>();
        }
    }
}

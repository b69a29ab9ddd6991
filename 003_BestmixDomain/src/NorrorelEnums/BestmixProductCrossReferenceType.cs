namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the different types of ingredient cross reference
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductCrossReferenceType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a cross reference table
        /// </summary>
        [DefaultTranslation("Cross reference table")]
        public static BestmixProductCrossReferenceType CrossReferenceTable;

        /// <summary>
        /// Defines an article
        /// </summary>
        [DefaultTranslation("Article")]
        public static BestmixProductCrossReferenceType Article;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get the BestmixProductCrossReferenceType by name
        /// </summary>
        /// <param name="name">Name of the bestmixproductcrossreferencetype</param>
        /// <returns>The specific enum type</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductCrossReferenceType GetByName(string name)
        {
            // Hidden from IntelliSense yet still public; lookup is delegated to the framework
            // base.
            return GetByName<BestmixProductCrossReferenceType>(name);
        }

        /// <summary>
        /// Gets all BestmixProductCrossReferenceType
        /// </summary>
        /// <returns>A list of BestmixProductCrossReferenceType</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductCrossReferenceType> GetAll()
        {
            // Returns the cross reference table and article kinds as the framework base enumerates
            // them.
            return GetAll<BestmixProductCrossReferenceType>();
        }
    }
}

/*
 * Lists three kinds of ingredient cross reference as static instances on the framework's enum
 * base, each with a default English label. Because the class is ComVisible, its public members are
 * exposed to COM callers. The attributes on the token property and both lookups only hide them
 * from editor completion lists. GetByName and GetAll pass this type to the base class's generic
 * helpers.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Type of cross reference.
    /// </summary>
    [ComVisible(true)]
    public class BestmixIngredientCrossReferenceType : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        /// <summary>
        /// Cross reference table.
        /// </summary>
        [DefaultTranslation("Cross reference table")]
        public static BestmixIngredientCrossReferenceType CrossReferenceTable;

        /// <summary>
        /// Article.
        /// </summary>
        [DefaultTranslation("Article")]
        public static BestmixIngredientCrossReferenceType Article;

        /// <summary>
        /// Name system.</summary>
        [DefaultTranslation("Name system")]
        public static BestmixIngredientCrossReferenceType NameSystem;

        #endregion

        #region Public Properties

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get by name.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns><see cref="BestmixIngredientCrossReferenceType"/>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixIngredientCrossReferenceType GetByName(string name)
        {
            // The NorrorelEnum qualifier names the base class outright. The other classes here
            // make the same generic call without it, and since this class declares no generic
            // overload, both forms reach the same inherited method.
            return NorrorelEnum.GetByName<BestmixIngredientCrossReferenceType>(name);
        }

        /// <summary>
        /// Get all instances.
        /// </summary>
        /// <returns>List of <see cref="BestmixIngredientCrossReferenceType"/>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixIngredientCrossReferenceType> GetAll()
        {
            // The same explicitly qualified base call as in GetByName, here for the full list.
            return NorrorelEnum.GetAll<BestmixIngredientCrossReferenceType>();
        }

        #endregion
    }
}

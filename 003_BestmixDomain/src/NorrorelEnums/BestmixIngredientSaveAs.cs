namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Util to save an <see cref="BestmixIngredientGlobal"/> as something else.
    /// </summary>
    public class BestmixIngredientSaveAs : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        /// <summary>
        /// General.
        /// </summary>
        [DefaultTranslation("General ")]
        public static BestmixIngredientSaveAs General;

        /// <summary>
        /// Site specific.
        /// </summary>
        [DefaultTranslation("Site specific")]
        public static BestmixIngredientSaveAs SiteSpecific;

        /// <summary>
        /// Customer.
        /// </summary>
        [DefaultTranslation("Customer specific")]
        public static BestmixIngredientSaveAs CustomerSpecific;

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get by name.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns><see cref="BestmixIngredientSaveAs"/>.</returns>
        public static BestmixIngredientSaveAs GetByName(string name)
        {
            // Matches on the member name, not the translation. The General translation ends with a
            // trailing space, so matching on display text would not find it.
            return NorrorelEnum.GetByName<BestmixIngredientSaveAs>(name);
        }

        /// <summary>
        /// Get all instances.
        /// </summary>
        /// <returns>List of <see cref="BestmixIngredientSaveAs"/>.</returns>
        public static List<BestmixIngredientSaveAs> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixIngredientSaveAs>();
        }

        #endregion
    }
}

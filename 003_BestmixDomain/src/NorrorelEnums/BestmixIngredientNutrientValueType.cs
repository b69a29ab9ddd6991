/*
 * Declares whether an ingredient's nutrient value is stated on the product or on dry matter, as
 * two static instances shown in that order by display sequences 1 and 2. The same pair exists in
 * BestmixImportExportAnalysisBaseType, but as a separate class, so an instance of one cannot stand
 * where the other type is expected.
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
    /// ComVisible(true) exposes this class's public members to COM, separately from the attributes
    /// that hide them from editor completion.
    /// </summary>
    [ComVisible(true)]
    public class BestmixIngredientNutrientValueType : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        /// <summary>
        /// On product.
        /// </summary>
        [DefaultTranslation("On product")]
        [DisplaySequence(1)]
        public static BestmixIngredientNutrientValueType OnProduct;

        /// <summary>
        /// On DM.
        /// </summary>
        [DefaultTranslation("On DM")]
        [DisplaySequence(2)]
        public static BestmixIngredientNutrientValueType OnDM;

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
        /// <param name="name"> Name.</param>
        /// <returns><see cref="BestmixIngredientNutrientValueType"/>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixIngredientNutrientValueType GetByName(string name)
        {
            // Calls the base helper through an explicit NorrorelEnum qualifier, as
            // BestmixIngredientCrossReferenceType does, with this type as the type argument.
            return NorrorelEnum.GetByName<BestmixIngredientNutrientValueType>(name);
        }

        /// <summary>
        /// Get all instances.
        /// </summary>
        /// <returns> List of <see cref="BestmixIngredientNutrientValueType"/>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixIngredientNutrientValueType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixIngredientNutrientValueType>();
        }

        #endregion
    }
}

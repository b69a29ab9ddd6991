/*
 * Holds the one selectable column, fixed cost, for an ingredient price list processing view, as a
 * single static instance on the framework's enum base. Unlike its siblings, it declares GetAll but
 * no GetByName of its own.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    [ComVisible(true)]
    public class BestmixIngredientPricelistProcessingShowColumns : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        /// <summary>
        /// Fixed cost.
        /// </summary>
        [DefaultTranslation("Fixed cost")]
        public static BestmixIngredientPricelistProcessingShowColumns FixedCost;

        #endregion 

        #region Public Properties

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The new modifier marks this method as hiding an inherited GetAll of the same signature,
        /// so calls made through this class get this typed list.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixIngredientPricelistProcessingShowColumns> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixIngredientPricelistProcessingShowColumns>();
        }

        #endregion
    }
}

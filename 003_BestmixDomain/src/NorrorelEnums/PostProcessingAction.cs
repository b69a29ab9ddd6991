/*
 * Enumerates the actions that can follow a formula run: saving products, generating labels and
 * reports, sending products, saving as an ingredient and saving the product price. Each member
 * carries a DisplaySequence attribute that fixes its place in a list. The class also exposes a
 * translate token and a display sequence property, plus typed lookups over the base generics.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.NorrorelEnums
{
    public class PostProcessingAction : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        #region members
        /// <summary>
        /// Sequence numbers run 1 to 6 in declaration order. A new action needs its own number to
        /// take a defined position.
        /// </summary>
        [DisplaySequence(1)]
        [DefaultTranslation("Save products")]
        public static PostProcessingAction SaveProduct;

        [DisplaySequence(2)]
        [DefaultTranslation("Generate labels")]
        public static PostProcessingAction GenerateLabels;

        [DisplaySequence(3)]
        [DefaultTranslation("Generate reports")]
        public static PostProcessingAction GenerateReports;
        
        [DisplaySequence(4)]
        [DefaultTranslation("Send products")]
        public static PostProcessingAction SendProducts;

        [DisplaySequence(5)]
        [DefaultTranslation("Save as ingredient")]
        public static PostProcessingAction SaveAsIngredient;

        [DisplaySequence(6)]
        [DefaultTranslation("Save product price")]
        public static PostProcessingAction SaveProductPrice;


        /// <summary>
        /// Nullable double required by IHasDisplaySequence, so a value can lie between two whole
        /// numbers or be absent.
        /// </summary>
        public double? DisplaySequence { get; set; }

        #endregion members

        #region members
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion members

        /// <summary>
        /// Declared without 'new', unlike the sibling enums, yet it still hides the base lookup. It
        /// returns the generic result without a cast.
        /// </summary>
        public static PostProcessingAction GetByName(string name)
        {
            return NorrorelEnum.GetByName<PostProcessingAction>(name);
        }

        public static System.Collections.Generic.List<PostProcessingAction> GetAll()
        {
            return NorrorelEnum.GetAll<PostProcessingAction>();
        }
    }
}

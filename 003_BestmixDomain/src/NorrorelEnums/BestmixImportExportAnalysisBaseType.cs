/*
 * Defines three named choices for the basis of imported or exported analysis values: from the
 * ingredient, on the product, or on dry matter. Each is a static field on the framework's enum
 * base, with a default English label and a display sequence of 1 to 3. GetAll and GetByName pass
 * this type to the base class's generic helpers, while GetForContract returns a hand-picked
 * subset.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixImportExportAnalysisBaseType : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields
        
        [DefaultTranslation("From ingredient")]
        [DisplaySequence(1)] 
        public static BestmixImportExportAnalysisBaseType FromIngredient;
        
        [DefaultTranslation("On product")]
        [DisplaySequence(2)]
        public static BestmixImportExportAnalysisBaseType OnProduct;

        [DefaultTranslation("On DM")]
        [DisplaySequence(3)]
        public static BestmixImportExportAnalysisBaseType OnDryMatter;

        #endregion

        #region Public Properties

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixImportExportAnalysisBaseType> GetAll()
        {
            return GetAll<BestmixImportExportAnalysisBaseType>();
        }

        /// <summary>
        /// Builds a fresh list on each call, so a caller that changes it affects no other caller.
        /// FromIngredient is left out, which leaves OnProduct and OnDryMatter in display order 2
        /// then 3.
        /// </summary>
        public static List<BestmixImportExportAnalysisBaseType> GetForContract()
        {
            return new List<BestmixImportExportAnalysisBaseType>
            {
                OnProduct,
                OnDryMatter,
            };
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixImportExportAnalysisBaseType GetByName(string name)
        {
            return GetByName<BestmixImportExportAnalysisBaseType>(name);
        }

        #endregion
    }
}

/*
 * Lists the views for changing composition during ration batch processing: per material, per
 * ration, or per ration and material. Members carry translate tokens, and GetByName and GetAll
 * forward to the generic base-enum methods with typed results.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixRationBatchProcessingChangeCompositionViewOptions : NorrorelEnum, IHasTranslateToken
    {
        #region Variables
        /// <summary>
        /// The field names use a ViewPer prefix, but the default texts are only the grouping words.
        /// The name is what GetByName matches, and the text is what the translation defaults to.
        /// </summary>
        [DefaultTranslation("Material")]
        public static BestmixRationBatchProcessingChangeCompositionViewOptions ViewPerMaterial;

        [DefaultTranslation("Ration")]
        public static BestmixRationBatchProcessingChangeCompositionViewOptions ViewPerRation;

        [DefaultTranslation("Ration and material")]
        public static BestmixRationBatchProcessingChangeCompositionViewOptions ViewPerRationAndMaterial;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It holds the translated text of each option.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region NorrorelEnum Members

        public new static BestmixRationBatchProcessingChangeCompositionViewOptions GetByName(string name)
        {
            // Hides the base GetByName, so a lookup through this class returns the typed option
            // directly.
            return (BestmixRationBatchProcessingChangeCompositionViewOptions)GetByName<BestmixRationBatchProcessingChangeCompositionViewOptions>(name);
        }

        public static System.Collections.Generic.List<BestmixRationBatchProcessingChangeCompositionViewOptions> GetAll()
        {
            return GetAll<BestmixRationBatchProcessingChangeCompositionViewOptions>();
        }

        #endregion
    }
}

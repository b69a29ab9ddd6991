/*
 * Declares the configuration kinds as static fields with default display texts: batch and post
 * processing, several reports, import, export, livestock feeding, approval, material evaluation
 * and recipe comparison. Like the other option lists, it derives from NorrorelEnum and carries a
 * TranslateToken for IHasTranslateToken. It wraps the base generic GetByName and GetAll so that
 * both return this class.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixConfigurationType : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        /// <summary>
        /// These fields are declared as NorrorelEnum rather than this class, unlike the other
        /// option lists. Code reading them gets the base type.
        /// </summary>
        [DefaultTranslation("Batch processing")]
        public static NorrorelEnum BatchProcessing;

        [DefaultTranslation("Post processing")]
        public static NorrorelEnum PostProcessing;

        /// <summary>
        /// Shares the "Post processing" text prefix with PostProcessing and is told apart only by
        /// the suffix, so the two are separate options rather than one option with a variant.
        /// </summary>
        [DefaultTranslation("Post processing - Multiblend projects")]
        public static NorrorelEnum PostProcessingMultiblend;

        [DefaultTranslation("Item report")]
        public static NorrorelEnum ItemReport;

        [DefaultTranslation("Flash report")]
        public static NorrorelEnum FlashReport;

        [DefaultTranslation("Overview report")]
        public static NorrorelEnum OverviewReport;

        [DefaultTranslation("Import")]
        public static NorrorelEnum Import;

        [DefaultTranslation("Export")]
        public static NorrorelEnum Export;

        [DefaultTranslation("List report")]
        public static NorrorelEnum ListReport;

        [DefaultTranslation("Livestock feeding")]
        public static NorrorelEnum LivestockFeeding;

        [DefaultTranslation("Approve")]
        public static NorrorelEnum Approve;

        [DefaultTranslation("Material evaluation")]
        public static NorrorelEnum MaterialEvaluation;

        [DefaultTranslation("Deviation report")]
        public static NorrorelEnum DeviationReport;

        [DefaultTranslation("Compare recipe")]
        public static NorrorelEnum CompareRecipe;

        #endregion

        #region properties

        /// <summary>
        /// Required by IHasTranslateToken; this class declares it but sets no value.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixConfigurationType GetByName(string name)
        {
            // new hides the inherited GetByName; static calls made through the base type still
            // bind to the base method, not to this one.
            return GetByName<BestmixConfigurationType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixConfigurationType> GetAll()
        {
            // Returns a list typed as this class, filled by the base generic GetAll with this
            // class as the type argument.
            return GetAll<BestmixConfigurationType>();
        } // GetAll

        #endregion
    } // BestmixConfigurationType
}

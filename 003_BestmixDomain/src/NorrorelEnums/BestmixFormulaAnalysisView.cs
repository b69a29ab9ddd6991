/*
 * Translatable NorrorelEnum with two analysis views, one for Total and one for Total / Basis /
 * Concentrate. Typed wrappers, hidden from IntelliSense, forward to the base generic GetByName and
 * GetAll.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaAnalysisView : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Total")]
        public static BestmixFormulaAnalysisView AnalysisViewTotal;

        [DefaultTranslation("Total / Basis / Concentrate")]
        public static BestmixFormulaAnalysisView AnalysisViewTbc;
        #region Public Properties
        /// <summary>
        /// Satisfies IHasTranslateToken with a plain auto-property; null until assigned.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaAnalysisView GetByName(string name)
        {
            return GetByName<BestmixFormulaAnalysisView>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixFormulaAnalysisView> GetAll()
        {
            return GetAll<BestmixFormulaAnalysisView>();
        }
        #endregion
    }
}

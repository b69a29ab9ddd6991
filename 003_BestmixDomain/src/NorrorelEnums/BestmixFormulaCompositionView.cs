/*
 * Translatable NorrorelEnum with two composition views, TMR and Concentrate. Typed wrappers,
 * hidden from IntelliSense, forward to the base generic GetByName and GetAll.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaCompositionView : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("TMR")]
        public static BestmixFormulaCompositionView TMR;

        [DefaultTranslation("Concentrate")]
        public static BestmixFormulaCompositionView Concentrate;
        #region IHasTranslateToken Members
        /// <summary>
        /// Plain auto-property required by IHasTranslateToken; null until assigned.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        #region Public methods
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaCompositionView GetByName(string name)
        {
            return GetByName<BestmixFormulaCompositionView>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixFormulaCompositionView> GetAll()
        {
            return GetAll<BestmixFormulaCompositionView>();
        }
        #endregion
    }
}

/*
 * Gives the two points at which premix formula constraints are updated when an inclusion rate
 * changes: on the end product or on the premix. Each member carries a translate token, and typed
 * lookups wrap the base generics.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class PremixFormulaUpdateConstraintsOption : NorrorelEnum, IHasTranslateToken
    {
        #region members

        [DefaultTranslation("On end product, when inclusion rate changes")]
        public static PremixFormulaUpdateConstraintsOption OnEndProduct;

        [DefaultTranslation("On premix, when inclusion rate changes")]
        public static PremixFormulaUpdateConstraintsOption OnPremix;

        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion members

        /// <summary>
        /// Calls the generic lookup directly on NorrorelEnum and returns its result typed as this
        /// class.
        /// </summary>
        public static new PremixFormulaUpdateConstraintsOption GetByName(string name)
        {
            return NorrorelEnum.GetByName<PremixFormulaUpdateConstraintsOption>(name);
        }

        public static new System.Collections.Generic.List<PremixFormulaUpdateConstraintsOption> GetAll()
        {
            return NorrorelEnum.GetAll<PremixFormulaUpdateConstraintsOption>();
        }
    }
}

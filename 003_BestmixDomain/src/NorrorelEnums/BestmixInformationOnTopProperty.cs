/*
 * A type for information-on-top properties that carries a translate token and a nullable display
 * sequence but declares no instances of its own.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixInformationOnTopProperty : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        #region Public Properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        public double? DisplaySequence { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the formula template, production order template and production order project
        /// template lookups in that order and returns the first non-null result. If the first two
        /// give null, the third's answer is returned unchanged.
        /// </summary>
        public static BestmixInformationOnTopProperty GetByName(string name)
        {
            return (BestmixInformationOnTopProperty)FormulaTemplateInformationOnTopProperty.GetByName(name) ??
                   (BestmixInformationOnTopProperty)ProductionOrderTemplateInformationOnTopProperty.GetByName(name) ??
                   ProductionOrderProjectTemplateInformationOnTopProperty.GetByName(name);
        }

        #endregion
    }
}

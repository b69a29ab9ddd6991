/*
 * Defines three values, Solid, Liquid and Gas, each with a default translation, and hides the base
 * GetByName and GetAll with versions typed to this class.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Physical state used for hazard labelling. It derives from NorrorelDomainSubType, like
    /// BestmixFormulaProjectType, not from NorrorelEnum.
    /// </summary>
    public class BestmixGhsPhysicalState : NorrorelDomainSubType
    {
        [DefaultTranslation("Solid")]
        public static BestmixGhsPhysicalState Solid;

        [DefaultTranslation("Liquid")]
        public static BestmixGhsPhysicalState Liquid;

        [DefaultTranslation("Gas")]
        public static BestmixGhsPhysicalState Gas;

        /// <summary>
        /// Unlike BestmixGhsVersion, this class has no TranslateToken or DisplaySequence property
        /// and implements no extra interfaces.
        /// </summary>
        public new static BestmixGhsPhysicalState GetByName(string name)
        {
            return GetByName<BestmixGhsPhysicalState>(name);
        }

        public new static List<BestmixGhsPhysicalState> GetAll()
        {
            return GetAll<BestmixGhsPhysicalState>();
        }
    }
}

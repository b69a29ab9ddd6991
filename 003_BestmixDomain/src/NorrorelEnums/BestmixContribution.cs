using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Determines if a restriction is in absolute or relative units
    /// </summary>
    public class BestmixContribution : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static BestmixContribution Absolute;

        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static BestmixContribution Percentual;

        #endregion

        #region properties

        /// <summary>
        /// Holds the translated display text for this option, as declared by IHasTranslateToken.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions

        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixContribution GetByName(string name)
        {
            return GetByName<BestmixContribution>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixContribution> GetAll()
        {
            return GetAll<BestmixContribution>();
        } // GetAll

        #endregion
    } // BestmixContribution
}

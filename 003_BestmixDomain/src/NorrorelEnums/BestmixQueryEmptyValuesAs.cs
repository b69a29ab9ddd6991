/*
 * Defines how a query treats empty values, either keeping them empty or counting them as 0. The
 * two members carry translate tokens, and the static methods forward to the typed base-enum
 * lookups.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixQueryEmptyValuesAs : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        [DefaultTranslation("Include empty as empty")]
        public static BestmixQueryEmptyValuesAs AsEmpty;

        [DefaultTranslation("Include empty as 0")]
        public static BestmixQueryEmptyValuesAs AsZero;

        #endregion

        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It is a settable property, so the token can be assigned
        /// to each member after the member exists.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region NorrorelEnum Members

        public new static BestmixQueryEmptyValuesAs GetByName(string name)
        {
            // The cast narrows the base lookup's result to this type, so callers get a typed
            // member without casting it themselves.
            return (BestmixQueryEmptyValuesAs)GetByName<BestmixQueryEmptyValuesAs>(name);
        }

        public static System.Collections.Generic.List<BestmixQueryEmptyValuesAs> GetAll()
        {
            return GetAll<BestmixQueryEmptyValuesAs>();
        }

        #endregion
    }
}

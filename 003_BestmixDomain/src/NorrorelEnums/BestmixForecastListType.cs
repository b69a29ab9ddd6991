/*
 * Domain subtype with two members, General and Consolidated, ranked 1 and 2 by DisplaySequence. It
 * has no translate token property, and its lookup wrappers forward to the base generic methods
 * without the new modifier.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixForecastListType : NorrorelDomainSubType
    {
        [DefaultTranslation("General")]
        [DisplaySequence(1)]
        public static BestmixForecastListType General;

        [DefaultTranslation("Consolidated")]
        [DisplaySequence(2)]
        public static BestmixForecastListType Consolidated;

        #region Public methods
        public static BestmixForecastListType GetByName(string name)
        {
            return GetByName<BestmixForecastListType>(name);
        }

        public static System.Collections.Generic.List<BestmixForecastListType> GetAll()
        {
            return GetAll<BestmixForecastListType>();
        }
        #endregion
    }
}

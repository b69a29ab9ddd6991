/*
 * Choice of action for minimum forecasts, ignore, single blend or production, as a
 * NorrorelDomainSubType; GetForProjectType narrows that set by project type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMinimumForecastActionType : NorrorelDomainSubType
    {
        #region properties
        [DefaultTranslation("Ignore")]
        public static BestmixMinimumForecastActionType Ignore;

        [DefaultTranslation("Singleblend")]
        public static BestmixMinimumForecastActionType Singleblend;

        [DefaultTranslation("Production ")]
        public static BestmixMinimumForecastActionType Production;

        #endregion properties

        #region static methods

        public static BestmixMinimumForecastActionType GetByName(string name) => GetByName<BestmixMinimumForecastActionType>(name);

        public static List<BestmixMinimumForecastActionType> GetAll() => GetAll<BestmixMinimumForecastActionType>();

        #endregion static methods

        /// <summary>
        /// Get all minimum forecast action types for a projecttype
        /// </summary>
        /// <param name="projectTypeName">projecttype name</param>
        /// <returns>list of minimum forecast action types</returns>
        public static List<BestmixMinimumForecastActionType> GetForProjectType(string projectTypeName)
        {
            // When BestmixFormulaProjectSpecificType.IsBatchProjectType is false for the name,
            // every value from GetAll is offered; for batch project types Singleblend is left out
            // and a new list with only Ignore and Production, in that order, is returned.
            if(!BestmixFormulaProjectSpecificType.IsBatchProjectType(projectTypeName))
                return GetAll();

            return new List<BestmixMinimumForecastActionType>()
            {
                Ignore,
                Production
            };
        }
    }
}

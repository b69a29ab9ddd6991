/*
 * Offers the sort orders for the consumption list report: none, material code, material
 * description, extended description or consumption. It is a NorrorelEnum with a default text per
 * option and a TranslateToken, and its GetByName and GetAll hide the base methods so they return
 * this class.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixConsumptionListReportSortingMethod : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("No sort")]
        public static BestmixConsumptionListReportSortingMethod NoSort;

        [DefaultTranslation("Material code")]
        public static BestmixConsumptionListReportSortingMethod MaterialCode;

        [DefaultTranslation("Material description")]
        public static BestmixConsumptionListReportSortingMethod MaterialDescription;

        [DefaultTranslation("Material extended description")]
        public static BestmixConsumptionListReportSortingMethod MaterialExtendedDescription;

        [DefaultTranslation("Consumption")]
        public static BestmixConsumptionListReportSortingMethod Consumption;


        #endregion

        #region properties

        /// <summary>
        /// Required by IHasTranslateToken; nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions

        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixConsumptionListReportSortingMethod GetByName(string name)
        {
            // Forwards to the base generic lookup with this class as the type argument, giving a
            // typed result without a cast.
            return GetByName<BestmixConsumptionListReportSortingMethod>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixConsumptionListReportSortingMethod> GetAll()
        {
            // The list is typed as this class; its contents come from the base generic GetAll.
            return GetAll<BestmixConsumptionListReportSortingMethod>();
        } // GetAll

        #endregion
    } // BestmixConsumptionListReportSortingMethod
}

/*
 * Names the action taken when copying to sites: create, update or no action. It follows the common
 * NorrorelEnum pattern of default texts, a TranslateToken and typed GetByName and GetAll wrappers.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCopyToSitesActionType : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("Create")]
        public static BestmixCopyToSitesActionType Create;

        [DefaultTranslation("Update")]
        public static BestmixCopyToSitesActionType Update;

        [DefaultTranslation("No action")]
        public static BestmixCopyToSitesActionType NoAction;

        #endregion

        #region properties

        /// <summary>
        /// Required by IHasTranslateToken; this class declares it and sets no value.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixCopyToSitesActionType GetByName(string name)
        {
            // new hides the base method, so only calls made through this class get the typed
            // version; the lookup itself happens in the base generic method.
            return GetByName<BestmixCopyToSitesActionType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixCopyToSitesActionType> GetAll()
        {
            // Returns a list typed as this class, built by the base generic GetAll.
            return GetAll<BestmixCopyToSitesActionType>();
        } // GetAll

        #endregion
    } // BestmixCopyToSitesActionType
}

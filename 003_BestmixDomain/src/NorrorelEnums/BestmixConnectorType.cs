using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// External connectors. No field has a DefaultTranslation, and the class does not implement
    /// IHasTranslateToken.
    /// </summary>
    public class BestmixConnectorType : NorrorelEnum
    {
        /// <summary>
        /// The field names are the names that GetByName matches.
        /// </summary>
        public static BestmixConnectorType MySFR;
        public static BestmixConnectorType MyAFZ;
        public static BestmixConnectorType MyCVB;
        public static BestmixConnectorType MyLivestock;
        public static BestmixConnectorType MyFeedPrint;
        public static BestmixConnectorType ExESS;
        public static BestmixConnectorType DairySim;

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixConnectorType GetByName(string name)
        {
            return GetByName<BestmixConnectorType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixConnectorType> GetAll()
        {
            return GetAll<BestmixConnectorType>();
        } // GetAll

        #endregion
    } // BestmixConnectorType
}

/*
 * Declares two choices, labelled "Version 1" and "Default version", as static instances on the
 * framework's enum base, ordered by display sequences 1 and 2. GetByName and GetAll pass this type
 * to the base class's generic helpers, and the translate token is a plain settable property with
 * no hiding attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class BestmixImportForecastOn : NorrorelEnum, IHasTranslateToken
    {
        #region Public Fields

        [DefaultTranslation("Version 1")]
        [DisplaySequence(1)]
        public static BestmixImportForecastOn VersionOne;
        
        [DefaultTranslation("Default version")]
        [DisplaySequence(2)]
        public static BestmixImportForecastOn DefaultVersion;

        #endregion 

        #region Public Properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region Public Methods

        public static BestmixImportForecastOn GetByName(string name)
        {
            return GetByName<BestmixImportForecastOn>(name);
        }

        public static List<BestmixImportForecastOn> GetAll()
        {
            return GetAll<BestmixImportForecastOn>();
        }

        #endregion
    }
}

/*
 * Application area of a migration, feed or food, as a NorrorelEnum with default English
 * translations. The typed GetByName and GetAll wrappers are hidden from IntelliSense by
 * EditorBrowsable Never, while TranslateToken stays visible.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMigrationApplicationType : NorrorelEnum, IHasTranslateToken
    {

        #region properties

        [DefaultTranslation("Feed")]
        public static BestmixMigrationApplicationType MigrationApplicationTypeFeed;

        [DefaultTranslation("Food")]
        public static BestmixMigrationApplicationType MigrationApplicationTypeFood;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixMigrationApplicationType GetByName(string name) => GetByName<BestmixMigrationApplicationType>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixMigrationApplicationType> GetAll() => GetAll<BestmixMigrationApplicationType>();

    }
}

/*
 * Single-value enum for the kind of migration, with one kind listed. Its typed GetByName and
 * GetAll wrappers are hidden from IntelliSense by EditorBrowsable Never but stay callable.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMigrationType : NorrorelEnum, IHasTranslateToken
    {

        #region properties

        [DefaultTranslation("Migration from BESTMIX®3")]
        public static BestmixMigrationType MigrationFromBX3;

        #endregion properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixMigrationType GetByName(string name) => GetByName<BestmixMigrationType>(name);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixMigrationType> GetAll() => GetAll<BestmixMigrationType>();

    }
}

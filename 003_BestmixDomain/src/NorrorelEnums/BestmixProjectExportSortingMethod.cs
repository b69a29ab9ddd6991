/*
 * Sorting choices for project export: no sort, or by code, site or sequence. They are four
 * translated static fields of a NorrorelEnum without DisplaySequence. GetByName and GetAll forward
 * to the base type's generic lookups with this type, and TranslateToken meets IHasTranslateToken.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProjectExportSortingMethod : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("No sort")]
        public static BestmixProjectExportSortingMethod NoSort;

        [DefaultTranslation(  "Code")]
        public static BestmixProjectExportSortingMethod Code;

        [DefaultTranslation("Site")]
        public static BestmixProjectExportSortingMethod Site;
        
        [DefaultTranslation("Sequence")]
        public static BestmixProjectExportSortingMethod Sequence;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProjectExportSortingMethod GetByName(string name)
        {
            return GetByName<BestmixProjectExportSortingMethod>(name);
        }

        public static List<BestmixProjectExportSortingMethod> GetAll()
        {
            return GetAll<BestmixProjectExportSortingMethod>();
        }
    }
}

/*
 * Offers two layouts for the security role and function grid, each with a translated label. The
 * labels name the grouping, while the field names give the orientation: FunctionsInRows reads "Per
 * function" and FunctionsInColumns reads "Per security role". Lookup and listing go through the
 * NorrorelEnum registry.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.ViewOptions
{
    public class BatchProcessingSecurityRoleFunctionsViewOptions : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Per function")]
        public static BatchProcessingSecurityRoleFunctionsViewOptions FunctionsInRows;

        [DefaultTranslation("Per security role")]
        public static BatchProcessingSecurityRoleFunctionsViewOptions FunctionsInColumns;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BatchProcessingSecurityRoleFunctionsViewOptions GetByName(string name)
        {
            return NorrorelEnum.GetByName<BatchProcessingSecurityRoleFunctionsViewOptions>(name);
        }

        public static List<BatchProcessingSecurityRoleFunctionsViewOptions> GetAll()
        {
            return NorrorelEnum.GetAll<BatchProcessingSecurityRoleFunctionsViewOptions>();
        }
    }
}

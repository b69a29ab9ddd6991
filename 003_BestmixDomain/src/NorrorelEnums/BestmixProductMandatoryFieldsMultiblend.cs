/*
 * Lists the fields that can be made mandatory for multiblend products, with one public static
 * field per field and its default translation text. No DisplaySequence is set on any value here.
 * GetByName and GetAll forward to the base NorrorelEnum generic methods, passing this type, and
 * TranslateToken fulfils IHasTranslateToken.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixProductMandatoryFieldsMultiblend : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Version information")]
        public static BestmixProductMandatoryFieldsMultiblend VersionInformation;

        [DefaultTranslation("Valid from")]
        public static BestmixProductMandatoryFieldsMultiblend ValidFrom;

        [DefaultTranslation("Valid till")]
        public static BestmixProductMandatoryFieldsMultiblend ValidTill;

        [DefaultTranslation("Tags")]
        public static BestmixProductMandatoryFieldsMultiblend Tags;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixProductMandatoryFieldsMultiblend GetByName(string name)
        {
            return GetByName<BestmixProductMandatoryFieldsMultiblend>(name);
        }

        public static List<BestmixProductMandatoryFieldsMultiblend> GetAll()
        {
            return GetAll<BestmixProductMandatoryFieldsMultiblend>();
        }
    }
}

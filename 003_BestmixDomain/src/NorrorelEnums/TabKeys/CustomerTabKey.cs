/*
 * Lists the ten tabs of a customer screen as named instances, with default translations and
 * display sequence numbers 1 through 10. None has a TabSetting attribute, so the base class treats
 * each as General, and each matches any domain type. GetByName and GetAll pass lookups to the
 * NorrorelEnum registry for this type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys
{
    public class CustomerTabKey : BestmixTabKey
    {
        [DefaultTranslation("General")]
        [DisplaySequence(1)]
        public static CustomerTabKey General;

        [DefaultTranslation("Contact info")]
        [DisplaySequence(2)]
        public static CustomerTabKey ContactInfo;

        [DefaultTranslation("Parameters")]
        [DisplaySequence(3)]
        public static CustomerTabKey Parameters;

        [DefaultTranslation("Locations")]
        [DisplaySequence(4)]
        public static CustomerTabKey Locations;

        [DefaultTranslation("Animal groups")]
        [DisplaySequence(5)]
        public static CustomerTabKey AnimalGroups;

        [DefaultTranslation("Livestock")]
        [DisplaySequence(6)]
        public static CustomerTabKey Livestock;

        [DefaultTranslation("Production parameters")]
        [DisplaySequence(7)]
        public static CustomerTabKey ProductionParameters;

        [DefaultTranslation("Own materials")]
        [DisplaySequence(8)]
        public static CustomerTabKey OwnMaterials;

        [DefaultTranslation("Discount")]
        [DisplaySequence(9)]
        public static CustomerTabKey Discount;

        [DefaultTranslation("Shared users")]
        [DisplaySequence(10)]
        public static CustomerTabKey SharedUsers;


        /// <summary>
        /// Uses the generic NorrorelEnum lookup with CustomerTabKey as the type argument, so
        /// callers get a typed result without a cast.
        /// </summary>
        public static CustomerTabKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<CustomerTabKey>(name);
        }

        public static List<CustomerTabKey> GetAll()
        {
            return NorrorelEnum.GetAll<CustomerTabKey>();
        }

        /// <summary>
        /// Read-only holds for the General tab alone; ContactInfo and SharedUsers have other names
        /// and report false.
        /// </summary>
        public override bool IsReadOnly => Name == General.Name;
    }

}

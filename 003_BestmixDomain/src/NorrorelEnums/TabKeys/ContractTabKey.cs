/*
 * Defines the four tabs of a contract screen as named instances, each with a default translation
 * and a display sequence number. No field carries a TabSetting attribute, so the base class files
 * each one under General, and it matches any domain type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.TabKeys
{
    public sealed class ContractTabKey : BestmixTabKey
    {
        [DefaultTranslation("General")]
        [DisplaySequence(1)]
        public static ContractTabKey General;

        [DefaultTranslation("Analysis")]
        [DisplaySequence(2)]
        public static ContractTabKey Analysis;

        [DefaultTranslation("Constraints")]
        [DisplaySequence(3)]
        public static ContractTabKey Constraints;

        [DefaultTranslation("Prices")]
        [DisplaySequence(4)]
        public static ContractTabKey Prices;

        

        public static ContractTabKey GetByName(string name)
        {
            return NorrorelEnum.GetByName<ContractTabKey>(name);
        }

        public static List<ContractTabKey> GetAll()
        {
            return NorrorelEnum.GetAll<ContractTabKey>();
        }

        /// <summary>
        /// Only the General tab reports read-only, because the check compares names; Prices, for
        /// example, has a different Name and yields false.
        /// </summary>
        public override bool IsReadOnly => Name == General.Name;
    }

}

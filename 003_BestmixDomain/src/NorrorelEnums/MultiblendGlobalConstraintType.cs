/*
 * Lists the kinds of global constraint in Multiblend: consumption, market, stock, contract stock,
 * a contract agreement or option, bin allocation and transfer. Each static field is one choice,
 * with its default display text in a DefaultTranslation attribute. GetByName looks up one choice
 * by its field name, and GetAll returns every choice, both through the generic lookups of the base
 * class.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary> The type of global constraint. </summary>
    public class MultiblendGlobalConstraintType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Consumption")]
        public static MultiblendGlobalConstraintType Consumption;

        [DefaultTranslation("Market")]
        public static MultiblendGlobalConstraintType Market;

        [DefaultTranslation("Stock")]
        public static MultiblendGlobalConstraintType Stock;

        [DefaultTranslation("Contract stock")]
        public static MultiblendGlobalConstraintType ContractStock;

        /// <summary>
        /// The field name drops the " - " separator that the default text uses for the two contract
        /// choices.
        /// </summary>
        [DefaultTranslation("Contract - Agreement")]
        public static MultiblendGlobalConstraintType ContractAgreement;

        [DefaultTranslation("Contract - Option")]
        public static MultiblendGlobalConstraintType ContractOption;

        [DefaultTranslation("Bin allocation")]
        public static MultiblendGlobalConstraintType BinAllocation;

        [DefaultTranslation("Transfer")]
        public static MultiblendGlobalConstraintType Transfer;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary> Returns the MultiblendGlobalConstraintType which has the specified name as its name. </summary>
        public static MultiblendGlobalConstraintType GetByName(string name)
        {
            // The name passed in is the field name, such as "ContractStock", and not the default
            // text "Contract stock".
            return GetByName<MultiblendGlobalConstraintType>(name);
        }

        /// <summary> Returns a full list of all MultiblendGlobalConstraintTypes. </summary>
        public static List<MultiblendGlobalConstraintType> GetAll()
        {
            // Passes the work to the generic base lookup and returns a list typed to this class.
            return GetAll<MultiblendGlobalConstraintType>();
        }
    }
}

/*
 * Names the three places a multiblend transfer can refer to: market, stock and contract stock. It
 * carries a translate token per instance, and IsStock groups the stock and contract stock members
 * together when a caller holds only a name string.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class MultiblendTransferType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Market")]
        public static MultiblendTransferType Market;

        [DefaultTranslation("Stock")]
        public static MultiblendTransferType Stock;

        [DefaultTranslation("Contract stock")]
        public static MultiblendTransferType ContractStock;

        /// <summary>
        /// Per-instance token required by IHasTranslateToken; nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        public static new MultiblendTransferType GetByName(String name)
        {
            return (MultiblendTransferType)GetByName<MultiblendTransferType>(name);
        }
        public static new List<MultiblendTransferType> GetAll()
        {
            return GetAll<MultiblendTransferType>();
        }
        /// <summary>
        /// Compares the string against both members' Name with ordinal, case-sensitive equality. It
        /// reads Stock.Name and ContractStock.Name, so both fields must be set before the call.
        /// Market's name gives false.
        /// </summary>
        public static bool IsStock(string name)
        {
            return name == Stock.Name || name == ContractStock.Name;         
        }

    }
}

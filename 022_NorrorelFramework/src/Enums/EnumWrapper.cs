/*
 * Wraps an enum value with a translation token so it can be shown through IHasDisplayValue.
 * CreateFromEnumType turns every value of an enum type into a wrapper, in the order GetEnumValues
 * returns them.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Enums
{
    namespace Norrorel.Framework.Enums
    {
        /// <summary>
        /// The doubled namespace makes the full name
        /// Norrorel.Framework.Enums.Norrorel.Framework.Enums.EnumWrapper.
        /// </summary>
        public class EnumWrapper : IHasDisplayValue
        {
            public EnumWrapper(object id, NorrorelTranslateToken token)
            {
                this.Id = id;
                this.Token = token;
            }

            public NorrorelTranslateToken Token { get; set; }
            public object Id { get; set; }

            public override string ToString()
            {
                // ToString and DisplayValue both return the translated token text, so Token must
                // be set before either one is used.
                return this.Token.TokenTranslatedValue;
            }

            public static List<EnumWrapper> CreateFromEnumType(Type enumType)
            {
                List<EnumWrapper> list = new List<EnumWrapper>();
                foreach (var e in enumType.GetEnumValues())
                {
                    // Id keeps the boxed enum value, and the token is built from the member's
                    // declared name. For example, a member named Active gets the token text
                    // "Active".
                    list.Add(new EnumWrapper(e, NorrorelTranslateToken.FromText(enumType.GetEnumName(e))));
                }
                return list;
            }

            public string DisplayValue => this.Token.TokenTranslatedValue;

            public NorrorelTranslateToken DisplayToken => this.Token;
        }
    }
}

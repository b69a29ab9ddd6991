/*
 * TypeConverter that turns a string into a NorrorelTranslateToken through FromText; CanConvertFrom
 * accepts only string, and ConvertFrom returns any non-string value unchanged instead of passing
 * it on to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Translations {
    public class TokenFromStringConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (value is string stringValue) {
                return NorrorelTranslateToken.FromText(stringValue);
            }

            return value;
        }
    }
}

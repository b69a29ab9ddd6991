using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Bestmix.Domain
{
	/// <summary>
	/// Converts a ManualCompositionComponentsKey to and from its text form, the component id, a
	/// colon and the comma-separated language ids (for example 5:1,2), so the key can be used as a
	/// dictionary key in JSON.
	/// </summary>
	public class ManualCompositionComponentsKeyConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is not string text)
			{
				return base.ConvertFrom(context, culture, value);
			}

			var parts = text.Split(':');
			if (parts.Length != 2)
			{
				throw new FormatException($"'{text}' is not a manual composition components key.");
			}

			var languageIds = parts[1].Length == 0
				? new HashSet<int>()
				: parts[1].Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToHashSet();

			return new ManualCompositionComponentsKey(int.Parse(parts[0], CultureInfo.InvariantCulture), languageIds);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is ManualCompositionComponentsKey key)
			{
				return key.ToString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}

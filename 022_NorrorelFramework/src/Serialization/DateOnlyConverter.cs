/*
 * Writes a DateTime as a date-only yyyy-MM-dd string in the invariant culture and reads such
 * strings back. Any time of day is lost on the way out.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization
{
    public class DateOnlyConverter : JsonConverter<DateTime>
    {
        private static readonly string DefaultFormat = "yyyy-MM-dd";
        private static readonly CultureInfo DefaultCulture = CultureInfo.InvariantCulture;

        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer) => writer.WriteValue(value.ToString(DefaultFormat, DefaultCulture));

        public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            try
            {
                // The exact parse comes first. If it fails for any reason, such as a value that
                // carries a time part, the culture-dependent DateTime.Parse below is tried. If the
                // token value is null, both calls throw, so the error comes from the fallback.
                return DateTime.ParseExact(reader.Value.ToString(), DefaultFormat, DefaultCulture);
            }
            catch
            {
                return DateTime.Parse(reader.Value.ToString());
            }
        }
    }
}

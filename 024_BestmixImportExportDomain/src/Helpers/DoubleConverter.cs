/*
 * Serializes double and nullable double values as JSON decimal numbers, writing 0 for NaN,
 * infinities and any magnitude of 1e-8 or less; ExportSettings registers it.
 */
using Newtonsoft.Json.Linq;

namespace Bestmix.ImportExport.Domain.Helpers;

public class DoubleConverter : Newtonsoft.Json.JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return (objectType == typeof(double)) || (objectType == typeof(double?));
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        var toDecimalNumber = new decimal();

        if (value is double d)
        {
            // Meget små tal, NaN og uendelig skrives som 0
            if (!double.IsNaN(d) && !double.IsInfinity(d) && d is > 0.00000001 or < -0.00000001)
                toDecimalNumber = (decimal)d;
            //else returnerer default value som er 0
        }

        JToken t = JToken.FromObject(toDecimalNumber);
        t.WriteTo(writer);
    }
}

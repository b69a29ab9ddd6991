/*
 * Writes a blob value collection as the result of its WithoutEmpty() call and writes any other
 * value unchanged; reading defers fully to the serializer.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Serialization;

public class NorrorelBlobWithoutEmptyValuesConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // The resolver attaches this converter per property, so serializer.Serialize here uses the
        // value's own contract and does not re-enter this converter.
        if (value is IBlobValueCollection blobValueProperty)
        {
            IBlobValueCollection noEmptyBlobValue = blobValueProperty.WithoutEmpty();
            serializer.Serialize(writer, noEmptyBlobValue);
        }
        else
        {
            serializer.Serialize(writer, value);
        }
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        return serializer.Deserialize(reader, objectType);
    }

    public override bool CanConvert(Type objectType)
    {
        return true;
    }
}

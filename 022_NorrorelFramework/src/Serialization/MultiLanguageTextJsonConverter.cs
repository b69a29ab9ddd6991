/*
 * Converts MultiLanguageText by way of its DTO. Writing serialises GetDto through the serializer,
 * and reading deserialises a DTO and wraps it in a new MultiLanguageText.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization
{
    public class MultiLanguageTextJsonConverter : JsonConverter<MultiLanguageText>
    {
        public override void WriteJson(JsonWriter writer, MultiLanguageText obj, JsonSerializer serializer)
        {
            MultiLanguageTextDto dto = obj?.GetDto();

            if (dto == null)
            {
                // A null object, or a null DTO, is written as {} rather than as null. When the DTO
                // converter reads {}, it yields a null DTO, which is wrapped again on read.
                writer.WriteStartObject();
                writer.WriteEndObject();
                return;
            }

            serializer.Serialize(writer, dto);
        }

        public override MultiLanguageText ReadJson(JsonReader reader, Type objectType, MultiLanguageText existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            new MultiLanguageText(serializer.Deserialize<MultiLanguageTextDto>(reader));
    }
}

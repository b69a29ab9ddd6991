/*
 * Reads and writes SemanticVersion values as JSON strings, producing null for an empty string and
 * writing the normalized string form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jaldatia.Launcher.Helpers;

public class SemanticVersionConverter : JsonConverter<SemanticVersion>
{
    public override SemanticVersion? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // GetString throws for non-string tokens, so a bare number fails, while a JSON null reads
        // as null.
        var value = reader.GetString();
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        return SemanticVersion.Parse(value);
    }

    public override void Write(Utf8JsonWriter writer, SemanticVersion value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToNormalizedString());
    }
}

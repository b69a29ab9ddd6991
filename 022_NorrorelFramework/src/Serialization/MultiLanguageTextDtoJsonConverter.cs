/*
 * Writes a MultiLanguageTextDto as a compact object: T holds the default text and Tr holds an
 * array of objects, each with T for the text and L for an array of language ids. An empty value is
 * written as JSON null. Reading accepts that object shape, or an array of locale objects that are
 * turned into a DTO through FromLocaleValues. The object reader works by position: it never checks
 * property names and expects T, Tr, T, L in exactly the order WriteJson emits them.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Serialization
{
    public class MultiLanguageTextDtoJsonConverter : JsonConverter<MultiLanguageTextDto>
    {
        public override void WriteJson(JsonWriter writer, MultiLanguageTextDto value, JsonSerializer serializer)
        {
            // Gest tommt objekt.
            if (value.IsEmpty())
            {
                writer.WriteNull();
                return;
            }

            // Skriv default tekst
            writer.WriteStartObject();

            // T is written even when Text is null, so the reader can always find the default text
            // first.
            writer.WritePropertyName("T");
            writer.WriteValue(value.Text);

            // Skriv oversættelserne til dette tekst objekt.
            if (value.Translations == null)
            {
                // Without Tr the object holds only T. ReadJson then meets EndObject right after
                // the text and builds a DTO with the text alone.
                writer.WriteEndObject();
                return;
            }

            writer.WritePropertyName("Tr");
            writer.WriteStartArray();


            foreach (var translation in value.Translations)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("T");
                writer.WriteValue(translation.Text);

                writer.WritePropertyName("L");
                writer.WriteStartArray();

                foreach (var languageId in translation.LanguageIds) writer.WriteValue(languageId);

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        public override MultiLanguageTextDto ReadJson(JsonReader reader, Type objectType, MultiLanguageTextDto existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Array form: each element is a locale object, and ReadLocaleValues leaves the reader
            // on the closing EndArray, as a converter must.
            if (reader.TokenType == JsonToken.StartArray)
            {
                List<LocaleValue> localeValues = ReadLocaleValues(reader);

                // An empty array, or one with no objects, reads as null.
                if (localeValues.IsNullOrEmpty()) return null;

                // Konverter fra locale til original format.
                return MultiLanguageTextDto.FromLocaleValues(localeValues);
            }

            if (reader.TokenType == JsonToken.StartObject)
            {   // T
                // Moves to the T property name, or to EndObject when the input is {}, which is how
                // WriteJson's null counterpart and the {} from MultiLanguageTextJsonConverter read
                // back as null.
                reader.Read();

                // Object er null.
                if (reader.TokenType == JsonToken.EndObject) return null;

                // ReadAsString steps onto the value after the property name and returns it, so the
                // next Read lands on Tr or EndObject.
                string defaultText = reader.ReadAsString();

                // Tr
                reader.Read();

                // With no text and no translations the result is null, not an empty DTO.
                if (reader.TokenType == JsonToken.EndObject) // Der findes ingen oversættelser.
                    return defaultText != null
                        ? new MultiLanguageTextDto(defaultText)
                        : null;

                List<MultiLanguageTextDto.Translation> translations = new List<MultiLanguageTextDto.Translation>();

                // Læs til oversættelser array starter.
                reader.Read();


                // MAIN read loop.
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    // Læser oversættelses tekst
                    reader.Read();

                    // The Read above moved to the T property name, and ReadAsString now steps onto
                    // its text.
                    string translationText = reader.ReadAsString();

                    // L
                    reader.Read();

                    // start her LanguageIds array
                    reader.Read();

                    List<int> languageIds = new List<int>();

                    // ReadAsInt32 returns null when it reaches the EndArray of L, which ends the
                    // loop. The following Read then lands on the translation's EndObject, and the
                    // loop's Read lands on the next StartObject or on the EndArray of Tr.
                    while (reader.ReadAsInt32() is { } languageId)
                        languageIds.Add(languageId);

                    // Læser EndArray for LanguageIds
                    reader.Read();

                    translations.Add(new MultiLanguageTextDto.Translation(translationText, languageIds));
                }

                // Læs til slut brakcet.
                reader.Read();

                // The Read above has left the reader on the outer EndObject, the last token of
                // this value, which the serializer requires.
                return new MultiLanguageTextDto(defaultText, translations);
            }

            return null;
        }

        /// <summary>
        /// Ignores property names: any integer token sets LanguageId and any string token sets Text
        /// on the object currently open, so the order of the properties inside each object does not
        /// matter.
        /// </summary>
        private List<LocaleValue> ReadLocaleValues(JsonReader reader)
        {
            var localeValues = new List<LocaleValue>();
            LocaleValue currentStruct = null;

            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        currentStruct = new LocaleValue();
                        break;
                    case JsonToken.Integer:
                        currentStruct.LanguageId = Convert.ToInt32(reader.Value);
                        break;
                    case JsonToken.String:
                        currentStruct.Text = (string)reader.Value;
                        break;
                    case JsonToken.EndObject:
                        localeValues.Add(currentStruct);
                        break;
                }

            return localeValues;
        }
    }
}

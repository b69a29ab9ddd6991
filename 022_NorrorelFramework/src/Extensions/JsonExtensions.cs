/*
 * Serializes and deserializes objects with Json.NET, defaulting to NorrorelJsonSettings.Default
 * when no settings are given. The NorrorelDataType overload of FromJson chooses a target .NET type
 * per data type, recurses for field lists through ValueDataType, and turns every failure into a
 * tracked exception plus the type's default value. ConvertToDomainObject reuses this path,
 * serializing a list object and reading it back as its mapped domain type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Tracking;
using Newtonsoft.Json;
using System;

namespace Norrorel.Framework.Extensions
{
    public static class JsonExtensions
    {
        #region Serialization
        public static string ToJson(this object obj, JsonSerializerSettings settings = null)
        {
            // A null object yields null rather than the JSON literal "null".
            if (obj == null)
                return null;

            return JsonConvert.SerializeObject(obj, settings ?? NorrorelJsonSettings.Default);
        }

        public static string ToJsonWithoutRelatedData(this object obj, JsonSerializerSettings settings = null)
        {
            // RelatedData is cleared for the duration of serialization and restored afterwards, so
            // the returned JSON lacks it while the object itself keeps it.
            if (obj is IHasRelatedData hasRelatedData)
            {
                IRelatedData tempHasRelatedData = hasRelatedData.RelatedData;
                hasRelatedData.RelatedData = null;
                var json = hasRelatedData.ToJson(settings);
                hasRelatedData.RelatedData = tempHasRelatedData;

                return json;
            }
            else
            {
                return obj.ToJson(settings);
            }
        }

        #endregion

        #region Deserialization
        public static object FromJson(this string json, Type type, JsonSerializerSettings settings = null)
        {
            // A null string yields null without calling Json.NET.
            if (json == null)
                return null;

            return JsonConvert.DeserializeObject(json, type, settings ?? NorrorelJsonSettings.Default);
        }

        public static T FromJson<T>(this string json, JsonSerializerSettings settings = null)
        {
            return (T)FromJson(json, typeof(T), settings);
        }

        public static T FromDbJson<T>(this string json, JsonSerializerSettings settings = null) where T : class, new()
        {
            // Both a null string and JSON that deserializes to null, such as "null", give a
            // freshly constructed T instead of null.
            T obj = (T)FromJson(json, typeof(T), settings);
            if (obj == null)
            {
                obj = new T();
            }

            return obj;
        }

        /// <summary>
        /// Convert a json representation of a dataType to a .NET object.
        /// </summary>
        /// <param name="json">The JSON string to convert</param>
        /// <param name="type">The NorrorelDataType on how to interpret the json</param>
        /// <param name="objectType">The type of the blob. Can be null if NorrorelDataType is not DataType.Blob or the elements in a Blob collection</param>
        /// <returns>A .NET object</returns>
        public static object FromJson(this string json, NorrorelDataType type, Type objectType = null)
        {
            if (json == null)
                return null;

            object value = null;
            // Every throw inside this try, including the explicit NorrorelExceptions below, is
            // caught by the catch, so callers receive type.Default() rather than an exception.
            try
            {
                if (type == NorrorelDataType.BlobObject)
                {
                    if (objectType == null)
                        throw new NorrorelException(NorrorelExceptionCode.Enums, $"JsonExtensions.FromJson: Could not convert '{json}' to an object with NorrorelDomainType '{type.Name}', {nameof(objectType)} cannot be null!");

                    // Blob values need objectType because the data type alone does not name a CLR
                    // type; they are read with
                    // NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues.
                    value = JsonConvert.DeserializeObject(json, objectType, NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues);
                }
                else
                if (type == NorrorelDataType.Bool)
                {
                    // The scalar branches deserialize to nullable types, so JSON null gives null,
                    // and they pass no explicit settings.
                    value = JsonConvert.DeserializeObject<bool?>(json);
                }
                else
                if (type == NorrorelDataType.Date)
                {
                    value = JsonConvert.DeserializeObject<DateTime?>(json);
                }
                else
                if (type == NorrorelDataType.Numeric)
                {
                    value = JsonConvert.DeserializeObject<double?>(json);
                }
                else
                if (type == NorrorelDataType.NumericInt)
                {
                    value = JsonConvert.DeserializeObject<int?>(json);
                }
                else
                if (type == NorrorelDataType.Price)
                {
                    // Price is read as a double, exactly like Numeric.
                    value = JsonConvert.DeserializeObject<double?>(json);
                }
                else
                if (type == NorrorelDataType.Text)
                {
                    value = JsonConvert.DeserializeObject<string>(json);
                }
                else
                if (type == NorrorelDataType.MultiLanguageText)
                {
                    // Unlike the other branches, MultiLanguageText goes through FromJson<T> and
                    // thus uses NorrorelJsonSettings.Default.
                    value = json.FromJson<MultiLanguageText>();
                }
                else
                if (type == NorrorelDataType.Icon)
                {
                    // Icons are stored as their name string and resolved to the image through
                    // NorrorelImage.GetByName.
                    value = NorrorelImage.GetByName(JsonConvert.DeserializeObject<string>(json));
                }
                else
                if (type == NorrorelDataType.SecureString)
                {
                    value = JsonConvert.DeserializeObject<string>(json);
                }
                else
                if (type.IsFieldList)
                {
                    // Field lists are read as their element data type, carrying objectType along;
                    // this returns directly and any failure is handled by the inner call.
                    return FromJson(json, type.ValueDataType, objectType);
                }
                else
                {
                    throw new NorrorelException(NorrorelExceptionCode.Enums, $"JsonExtensions.FromJson: Could not convert '{json}' to an object with NorrorelDomainType '{type.Name}'");
                }

                return value;
            }
            catch (Exception e)
            {
                NorrorelTrackProperties properties = new NorrorelTrackProperties
                {
                    { "CallerMember", "JsonExtensions.FromJson" },
                };

                // The tracked message names the data type and, when given, the full objectType
                // name; the original exception is kept as the inner exception.
                string objectTypeString = objectType != null ? $" (objectType: {objectType.FullName})" : string.Empty;
                NorrorelTracker.TrackException(new Exception($"FromJson failed for type '{type}'{objectTypeString}.", e), properties);

                return type.Default();
            }
        }
        #endregion

        #region ConvertMethods
        public static IDomainObject ConvertToDomainObject(this IListObject listObject)
        {
            // The list object's mapped domain type must declare a DomainObjectType to deserialize
            // into, which is checked before any conversion.
            NorrorelDomainType domainType = listObject.GetMappedDomainType();
            Type domainObjectType = domainType.DomainObjectType;
            Ensure.NotNull(domainObjectType, $"DomainObjectType should not be null when {nameof(ConvertToDomainObject)} ({domainType.Name})");

            string ListObjectAsJson = listObject.ToJson();
            // Properties are matched by JSON name, both directions using
            // NorrorelJsonSettings.Default; if the result is not an IDomainObject the method
            // returns null.
            IDomainObject domainObject = ListObjectAsJson.FromJson(domainObjectType) as IDomainObject;

            return domainObject;
        }
        #endregion
    }
}

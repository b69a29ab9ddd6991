/*
 * A Newtonsoft JsonSerializer set up to act as a RestSharp ISerializer. The constructor sets the
 * JSON content type and applies fixed settings, and Serialize uses them to write an object as
 * indented JSON into a string. With these settings, nulls, default values, type names and
 * reference ids are left out.
 */
using System.IO;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace Norrorel.Framework.ApiClient
{
    public class NorrorelJsonSerializer : JsonSerializer, ISerializer
    {
        public NorrorelJsonSerializer()
        {
            ContentType = "application/json";
            InitSettings();
        }

        private void InitSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore;
            // Null properties are left out of the output rather than written as null.
            NullValueHandling = NullValueHandling.Ignore;
            // Properties equal to their type's default, such as 0 or false, are also omitted, so
            // the receiver cannot tell them apart from absent ones.
            DefaultValueHandling = DefaultValueHandling.Ignore;
            TypeNameHandling = TypeNameHandling.None;
            PreserveReferencesHandling = PreserveReferencesHandling.None;
            ContractResolver = new NorrorelDefaultContractResolver();
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
        }

        public string Serialize(object obj)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter))
                {
                    jsonWriter.Formatting = Formatting.Indented;
                    jsonWriter.QuoteChar = '"';

                    // This calls the inherited JsonSerializer.Serialize(JsonWriter, object)
                    // overload, so every setting from InitSettings applies.
                    Serialize(jsonWriter, obj);

                    var result = stringWriter.ToString();
                    return result;
                }
            }
        }

        public string DateFormat {get;set;}

        public string RootElement { get; set; }

        public string Namespace { get; set; }

        public RestSharp.ContentType ContentType { get; set; }

        /// <summary>
        /// This is fixed to Json, whatever the other properties hold.
        /// </summary>
        public RestSharp.DataFormat DataFormat => RestSharp.DataFormat.Json;
    }
}

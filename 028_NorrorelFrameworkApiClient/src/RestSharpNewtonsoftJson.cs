// Stands in for RestSharp.Serializers.NewtonsoftJson (served only at 108, which does not fit RestSharp 114):
// the UseNewtonsoftJson() that NorrorelApiProxyBase names, over the settings of NorrorelJsonSerializer.
using System.IO;
using Newtonsoft.Json;
using Norrorel.Framework.ApiClient;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        public static SerializerConfig UseNewtonsoftJson(this SerializerConfig config)
        {
            // The factory gives a NorrorelRestSerializer, which writes request bodies through
            // NorrorelJsonSerializer and also reads responses itself.
            return config.UseSerializer(() => new NorrorelRestSerializer());
        }
    }

    internal class NorrorelRestSerializer : IRestSerializer, IDeserializer
    {
        readonly NorrorelJsonSerializer _serializer = new NorrorelJsonSerializer();

        public ISerializer Serializer => _serializer;
        /// <summary>
        /// Deserializing stays in this class, so that Deserialize can wrap the response text in a
        /// JsonTextReader before handing it to NorrorelJsonSerializer.
        /// </summary>
        public IDeserializer Deserializer => this;
        public string[] AcceptedContentTypes => ContentType.JsonAccept;
        /// <summary>
        /// Any content type whose value contains "json", in any letter case, is accepted, for
        /// example "application/problem+json" as well as "application/json".
        /// </summary>
        public SupportsContentType SupportsContentType => contentType => contentType.Value.Contains("json", StringComparison.OrdinalIgnoreCase);
        public DataFormat DataFormat => DataFormat.Json;

        public string? Serialize(Parameter parameter) => _serializer.Serialize(parameter.Value!);

        public T? Deserialize<T>(RestResponse response)
        {
            // A response with null Content gives default(T): null for reference types, or zero or
            // false for value types.
            if (response.Content == null) return default;
            // The using declaration disposes the JSON reader when the method returns.
            using var reader = new JsonTextReader(new StringReader(response.Content));
            return _serializer.Deserialize<T>(reader);
        }
    }
}

// Stand-in for the TFS / Azure DevOps client's JSON patch types (package not served): a list of RFC 6902 operations.
using System.Text.Json.Serialization;

namespace Microsoft.VisualStudio.Services.WebApi.Patch
{
    [JsonConverter(typeof(JsonStringEnumConverter<Operation>))]
    public enum Operation
    {
        [JsonStringEnumMemberName("add")]
        Add
    }
}

namespace Microsoft.VisualStudio.Services.WebApi.Patch.Json
{
    public class JsonPatchOperation
    {
        [JsonPropertyName("op")]
        public Microsoft.VisualStudio.Services.WebApi.Patch.Operation Operation { get; set; }

        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("value")]
        public object Value { get; set; }
    }

    public class JsonPatchDocument : List<JsonPatchOperation>
    {
    }
}

/*
 * Turns a stored parameter value back into a typed object according to its data type. Table values
 * are passed to a handler, which the ListParameter overload binds to
 * DeserializeTableParameterValue using the parameter's id.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
    public class DeserializeParameterValueHelper
    {
        public static object DeserializeValue(string json, ListParameter parameter)
            => DeserializeValue(json, parameter, (j) => DeserializeTableParameterValue(parameter.Id, j));

        public static object DeserializeValue(string json, IHasDataType d, Func<string, object> deserializeHandlerForTableParameters)
        {
            var dataType = d.DataType;
            var parameterValues = (d as IHasListValues)?.ListValues;

            if (dataType == null) return null;

            // Tables reach the handler even when the JSON is null; the default handler then
            // returns an empty table.
            if (dataType == NorrorelDataType.Table) return deserializeHandlerForTableParameters(json);

            // Other data types: parameter value is stored as json
            if (json == null) return null;

            if (dataType.IsFieldList)
            {
                // Fieldlists: get the list value from serialized code
                var code = json.FromJson(NorrorelDataType.Text) as string;
                // Matches the decoded code case-insensitively against the list values. No match,
                // or no list values, gives null; SingleOrDefault throws if two values share the
                // code.
                return parameterValues?.SingleOrDefault(x => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
            }

            // If the JSON decodes to null, the data type's default value is returned instead.
            return json.FromJson(dataType) ?? dataType.Default();
        }

        public static object DeserializeTableParameterValue(int parameterId, string json)
        {
            if (json.IsNullOrEmpty()) return new TableParameterValue(parameterId);
            var result = JsonConvert.DeserializeObject<TableParameterValue>(json);
            // The id comes from the caller and replaces any id stored in the JSON.
            result.ParameterId = parameterId;
            return result;
        }
    }
}

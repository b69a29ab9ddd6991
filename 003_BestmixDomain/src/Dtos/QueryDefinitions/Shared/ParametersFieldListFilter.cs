/*
 * Parameter filter that matches a list of codes with a named operator. A private write-only Code
 * property lets JSON that carries a single code fill the list.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class ParametersFieldListFilter : ParameterFilterClause
    {
        [DatabaseField, JsonProperty]
        public override int? ParameterId { get; set; }

        [DatabaseField, JsonProperty]
        public string OperatorName { get; set; }

        [DatabaseField, JsonProperty]
        public List<string> Codes { get; set; }

        /// <summary>
        /// For sending dto directly via http
        /// </summary>
        [JsonProperty]
        private string Code
        {
            set
            {
                if (value == null)
                {
                    return;
                }
                // A non-null code replaces any existing Codes with a one-element list, and a null
                // code leaves Codes untouched.
                Codes = new List<string>() { value };
            }
        }
    }
}

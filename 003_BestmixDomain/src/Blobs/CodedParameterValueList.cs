/*
 * Pairs a code with a collection of parameter values as one blob value, identified by the code,
 * which is its only domain-key field. ParameterValues starts as an empty collection, so callers
 * can add to it right after construction.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Blobs
{
    public class CodedParameterValueList : BlobValue, IHasParameterValues
    {
        private string code = null;
        private ParameterValueCollection parameterValues = null;
        
        public CodedParameterValueList()
        {
            this.ParameterValues = new ParameterValueCollection();
        }

        [JsonProperty("C")]
        [DatabaseField]
        [DomainKeyField(1)]
        [FieldToken("Field_Code")]
        public string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                if (string.Equals(this.code, value))
                {
                    return;
                }
                this.code = value;
                // DomainKey is derived from Code, so it is notified on each change.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Code");
            }
        }

        [JsonProperty("V")]
        [DatabaseField]
        public ParameterValueCollection ParameterValues
        {
            get
            {
                return this.parameterValues;
            }

            set
            {
                if (Equals(this.parameterValues, value))
                {
                    return;
                }
                // This replaces the collection instance itself; changes made inside the collection
                // are not reported by this setter.
                this.parameterValues = value;
                this.NotifyOfPropertyChange("ParameterValues");
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(this.Code);
            }
        }
    }
}

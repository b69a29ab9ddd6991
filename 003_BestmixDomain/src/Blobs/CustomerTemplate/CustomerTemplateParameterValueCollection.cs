/*
 * Collection of customer-template parameter values that offers a plain ParameterValueCollection
 * view and a lookup by parameter id.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate
{
    using Norrorel.Framework.Blobs;
    using System.Collections.Generic;
    using System.Linq;

    public class CustomerTemplateParameterValueCollection : BlobValueCollection<CustomerTemplateParameterValue>
    {
        public ParameterValueCollection BaseCollection
        {
            get
            {
                // Built anew on every read from the current items, upcast to ParameterValue.
                return new ParameterValueCollection(this.Cast<ParameterValue>());
            }
        }

        public CustomerTemplateParameterValueCollection(IEnumerable<CustomerTemplateParameterValue> parameterValues)
        {
            AddRange(parameterValues);
        }

        public CustomerTemplateParameterValueCollection()
        {
        }

        public CustomerTemplateParameterValue GetParameterValue(int parameterId)
        {
            // A temporary value with only ParameterId set yields the key the stored items use.
            return GetByDomainKey(new CustomerTemplateParameterValue { ParameterId = parameterId }.DomainKey);
        }
    }
}

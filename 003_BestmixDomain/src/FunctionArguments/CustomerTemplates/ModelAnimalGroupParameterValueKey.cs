/*
 * Identifies a model animal group parameter value by a property name and a parameter id. DomainKey
 * is built from these two values, and each setter raises change notifications only when the value
 * actually changes, so listeners of DomainKey stay in step with both parts.
 */
using System;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Domain.FunctionArguments.CustomerTemplates
{
    public class ModelAnimalGroupParameterValueKey : OverwritableObject, IHasDomainKey
    {
        private string _modelAnimalGroupPropertyName;
        private int _parameterId;

        public string ModelAnimalGroupPropertyName
        {
            get => _modelAnimalGroupPropertyName;
            set
            {
                // Ordinal comparison is case-sensitive, so "Weight" to "weight" counts as a change
                // and notifies, while null to null returns early with no notification.
                if (string.Equals(_modelAnimalGroupPropertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modelAnimalGroupPropertyName = value;
                // DomainKey is notified before the property itself. Because DomainKey is computed
                // from the fields on each read, listeners see the new key.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ModelAnimalGroupPropertyName));
            }
        }

        public int ParameterId
        {
            get => _parameterId;
            set
            {
                // Assigning the current value, such as 5 when it is already 5, raises nothing.
                // Changing 5 to 6 raises two notifications.
                if (_parameterId == value)
                {
                    return;
                }

                _parameterId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        /// <summary>
        /// Recomputed on every read from the two backing fields and never cached.
        /// </summary>
        public string DomainKey => CreateDomainKey(_modelAnimalGroupPropertyName, _parameterId);

        public ModelAnimalGroupParameterValueKey()
        {
        }
    }
}

/*
 * Extends ExtraInformationTypedValue with a parameter id and a parameter value type kept by name.
 * ParameterValueType is looked up from that name on each read and is left out of JSON, so only the
 * name is serialized.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.ExtraInformationValues
{
    public sealed class ParameterExtraInformationTypedValue : ExtraInformationTypedValue
    {
        /// <summary>
        /// The id is a plain int, so one that was never set reads as 0.
        /// </summary>
        private int _parameterId;
        public int ParameterId
        {
            get => _parameterId;
            set
            {
                if (_parameterId == value)
                {
                    return;
                }

                _parameterId = value;
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        private string _parameterValueTypeName;
        public string ParameterValueTypeName
        {
            get => _parameterValueTypeName;
            set
            {
                if (string.Equals(_parameterValueTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _parameterValueTypeName = value;
                
                // ParameterValueType has no setter of its own, so it is announced together with
                // the name it is derived from.
                NotifyOfPropertyChange(nameof(ParameterValueType));
                NotifyOfPropertyChange(nameof(ParameterValueTypeName));
            }
        }

        [JsonIgnore]
        public BestmixParameterValueType ParameterValueType =>
            BestmixParameterValueType.GetByName(ParameterValueTypeName);
    }
}

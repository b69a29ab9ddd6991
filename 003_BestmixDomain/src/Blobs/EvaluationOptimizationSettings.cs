/*
 * Stores evaluation optimization settings as a blob. The blob is a collection of values, each
 * identified by an optimization key name and an optional limit type id, with an optional parameter
 * id. A value's DomainKey is built from the name plus the limit type id when one is set. Derived
 * properties resolve the application setting key, limit type and parameter from the stored name
 * and ids. Setters also raise notifications for the properties derived from the changed field, so
 * DomainKey, display text and looked-up objects refresh together. Stored fields use short JSON
 * names.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class EvaluationOptimizationSettings : BlobObject
    {
        private EvaluationOptimizationSettingValueCollection _settingValues;
        public EvaluationOptimizationSettings()
        {
            // The collection is created here so that the second constructor, which chains to this
            // one, can call AddRange on it.
            SettingValues = new EvaluationOptimizationSettingValueCollection();
        }

        public EvaluationOptimizationSettings(IEnumerable<EvaluationOptimizationSettingValue> settingValues)
            : this()
        {
            SettingValues.AddRange(settingValues);
        }

        [DatabaseField]
        [JsonProperty("SV")]
        public EvaluationOptimizationSettingValueCollection SettingValues
        {
            get { return _settingValues; }
            set
            {
                if (Equals(_settingValues, value))
                    return;

                _settingValues = value;
                NotifyOfPropertyChange();
            }
        }
    }

    public class EvaluationOptimizationSettingValue : BlobValue
    {
        private string _optimizationKeyName;
        private int? _limitTypeId;
        private int? _parameterId;

        [JsonIgnore]
        public override string DomainKey{
            // A name with LimitTypeId 2 gives CreateDomainKey(name, 2); with no limit type, only
            // the name is passed.
            get
            {
                if (LimitTypeId.HasValue)
                    return CreateDomainKey(OptimizationKeyName, LimitTypeId);

                return CreateDomainKey(OptimizationKeyName);
            }
        }

        public EvaluationOptimizationSettingValue()
        {
        }

        public EvaluationOptimizationSettingValue(string optimizationKeyName)
        {
            OptimizationKeyName = optimizationKeyName;
        }

        /// <summary>
        /// This sets both key parts at once; limitTypeId defaults to null.
        /// </summary>
        private EvaluationOptimizationSettingValue(string optimizationKeyName, int? limitTypeId = null)
        {
            OptimizationKeyName = optimizationKeyName;
            LimitTypeId = limitTypeId;
        }

        /// <summary>
        /// DomainKeyField orders the key parts: the name is first and LimitTypeId second.
        /// </summary>
        [DomainKeyField(1)]
        [JsonProperty("OPT")]
        [DatabaseField]
        public string OptimizationKeyName
        {
            get { return _optimizationKeyName; }
            set
            {
                if (string.Equals(_optimizationKeyName, value))
                    return;

                _optimizationKeyName = value;
                // OptimizationKey, OptimizationDisplay and DomainKey are all computed from the
                // name, so each gets a notification before the name itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(OptimizationKey));
                NotifyOfPropertyChange(nameof(OptimizationDisplay));
                NotifyOfPropertyChange(nameof(OptimizationKeyName));
            }
        }

        [DomainKeyField(2)]
        [JsonProperty("LMTID")]
        [DatabaseField]
        public int? LimitTypeId
        {
            get { return _limitTypeId; }
            set
            {
                if (_limitTypeId == value)
                    return;

                _limitTypeId = value;
                // LimitTypeId takes part in DomainKey, LimitType and OptimizationDisplay, so each
                // of them is notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(LimitType));
                NotifyOfPropertyChange(nameof(OptimizationDisplay));
                NotifyOfPropertyChange(nameof(LimitTypeId));
            }
        }

        [JsonIgnore]
        public ListLimitType LimitType => GetListObject<ListLimitType>(LimitTypeId, true);

        [JsonProperty("PRMID")]
        [DatabaseField]
        public int? ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value)
                    return;

                _parameterId = value;
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        [JsonIgnore]
        public ListParameter Parameter
        {
            // The parameter is resolved from ParameterId, and only the id is stored.
            get => GetListObject<ListParameter>(ParameterId, true);
            set
            {
                // The comparison is against the currently resolved object. Assigning null sets
                // ParameterId to null.
                if (Equals(Parameter, value))
                    return;

                ParameterId = value?.Id;
                NotifyOfPropertyChange(nameof(Parameter));
            }
        }

        /// <summary>
        /// The name is resolved to an application setting key on each access, and an unknown name
        /// gives null.
        /// </summary>
        [JsonIgnore]
        public NorrorelApplicationSettingKey OptimizationKey => NorrorelApplicationSettingKey.GetByName(OptimizationKeyName);

        /// <summary>
        /// With a limit type, TranslateToken is used as a format string whose {0} becomes the limit
        /// type's description; if LimitType resolves to null, the placeholder becomes empty. If the
        /// key is not found, the result is null. Without a limit type, the token is returned
        /// unformatted.
        /// </summary>
        [JsonIgnore]
        public string OptimizationDisplay => LimitTypeId.HasValue ? 
            (OptimizationKey == null ? null : string.Format(OptimizationKey.TranslateToken, LimitType?.DescriptionOrNoDescription)) :
            OptimizationKey?.TranslateToken;
    }

    public class EvaluationOptimizationSettingValueCollection : BlobValueCollection<EvaluationOptimizationSettingValue>
    {
        public EvaluationOptimizationSettingValueCollection()
        {
        }

        public EvaluationOptimizationSettingValueCollection(IEnumerable<EvaluationOptimizationSettingValue> values)
        {
            // The given values are added in order to a new collection.
            AddRange(values);
        }
    }

}

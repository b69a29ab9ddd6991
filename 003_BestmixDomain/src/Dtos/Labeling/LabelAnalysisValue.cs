/*
 * Holds one nutrient's analysis values for a label. These are the nutrient code and localized
 * descriptions, formatted strings for the actual, minimum, maximum, target and guaranteed values,
 * and a separate parallel set of Xml strings. It also carries localized descriptions for the
 * analysis method and the unit on weight base. Each setter compares with the current value and
 * returns early, raising a change notification only on a real change. The JSON names are short
 * codes; renaming one stops that value from being read back from previously serialized data.
 * DomainKey is computed from NutrientId alone.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling
{
    /// <summary>
    /// Combines the overwritable base with list-object access, a domain key and the meta model
    /// interface.
    /// </summary>
    public class LabelAnalysisValue : OverwritableObjectWithListObjects, IHasDomainKey, IMetaModelObject
    {
        /// <summary>
        /// Backing fields are written only by the matching setters, which is what keeps the change
        /// notifications in step with the stored values.
        /// </summary>
        private int _NutrientId;
        private int? _UnitId;
        private Blobs.Labels.LabelValueFormatSettings _formatSettings;
        private string _NutrientCode;
        private LabelLocaleValues _NutrientDescription;
        private LabelLocaleValues _NutrientExtendedDescription;
        private string _ValueFormatted;
        private string _MinimumValueFormatted;
        private string _MaximumValueFormatted;
        private string _TargetValueFormatted;
        private string _MinimumGuaranteedValueFormatted;
        private string _MaximumGuaranteedValueFormatted;
        private string _XmlValue;
        private string _XmlMinimumValue;
        private string _XmlMaximumValue;
        private string _XmlTargetValue;
        private string _XmlMinimumGuaranteedValue;
        private string _XmlMaximumGuaranteedValue;
        private LabelLocaleValues _analysisMethodDescription;
        private LabelLocaleValues _unitOnWeightBaseDescription;

        /// <summary>
        /// The first domain key field. DomainKey is derived from this id, so a change notifies
        /// DomainKey as well as the id.
        /// </summary>
        [DomainKeyField(1)]
        [JsonProperty("NId")]
        public int NutrientId
        {
            get => _NutrientId;
            set
            {
                if (_NutrientId == value)
                {
                    return;
                }

                _NutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Marked as the second domain key field, but DomainKey reads only NutrientId. Changing the
        /// unit therefore raises no DomainKey notification.
        /// </summary>
        [DomainKeyField(2)]
        [JsonProperty("UId")]

        public int? UnitId
        {
            get => _UnitId;
            set
            {
                // Comparing int? with == is true only when both are null or both hold the same
                // number, so changing null to 0 counts as a change.
                if (_UnitId == value)
                {
                    return;
                }

                _UnitId = value;
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        /// <summary>
        /// Carries no JsonProperty attribute, so it serializes under its full property name instead
        /// of a short code.
        /// </summary>
        public Blobs.Labels.LabelValueFormatSettings FormatSettings
        {
            get => _formatSettings;
            set
            {
                // Whether an equal-content settings object counts as unchanged depends on
                // LabelValueFormatSettings' own Equals. Without an override it compares
                // references.
                if (Equals(_formatSettings, value))
                {
                    return;
                }

                _formatSettings = value;
                NotifyOfPropertyChange(nameof(FormatSettings));
            }
        }

        [JsonProperty("NC")]
        public string NutrientCode
        {
            get => _NutrientCode;
            set
            {
                // String == compares characters ordinally, so null and "" differ and replacing one
                // with the other raises a notification.
                if (_NutrientCode == value)
                {
                    return;
                }

                _NutrientCode = value;
                NotifyOfPropertyChange(nameof(NutrientCode));
            }
        }
     
        [JsonProperty("ND")]
        public LabelLocaleValues NutrientDescription
        {
            get => _NutrientDescription;
            set
            {
                // As with FormatSettings, a new LabelLocaleValues instance is treated as unchanged
                // only if that type's Equals says so.
                if (Equals(_NutrientDescription, value))
                {
                    return;
                }

                _NutrientDescription = value;
                NotifyOfPropertyChange(nameof(NutrientDescription));
            }
        }

        [JsonProperty("NED")]
        public LabelLocaleValues NutrientExtendedDescription
        {
            get => _NutrientExtendedDescription;
            set
            {
                if (Equals(_NutrientExtendedDescription, value))
                {
                    return;
                }

                _NutrientExtendedDescription = value;
                NotifyOfPropertyChange(nameof(NutrientExtendedDescription));
            }
        }
        /// <summary>
        /// The formatted strings and the Xml strings below are independent properties; setting one
        /// never updates its counterpart.
        /// </summary>
        [JsonProperty("V")]
        public string ValueFormatted
        {
            get => _ValueFormatted;
            set
            {
                if (_ValueFormatted == value)
                {
                    return;
                }

                _ValueFormatted = value;
                NotifyOfPropertyChange(nameof(ValueFormatted));
            }
        }

        /// <summary>
        /// The minimum, maximum, target and guaranteed variants follow the same pattern, each with
        /// its own short JSON code.
        /// </summary>
        [JsonProperty("MnV")]
        public string MinimumValueFormatted
        {
            get => _MinimumValueFormatted;
            set
            {
                if (_MinimumValueFormatted == value)
                {
                    return;
                }

                _MinimumValueFormatted = value;
                NotifyOfPropertyChange(nameof(MinimumValueFormatted));
            }
        }
        [JsonProperty("MxV")]
        public string MaximumValueFormatted
        {
            get => _MaximumValueFormatted;
            set
            {
                if (_MaximumValueFormatted == value)
                {
                    return;
                }

                _MaximumValueFormatted = value;
                NotifyOfPropertyChange(nameof(MaximumValueFormatted));
            }
        }
        [JsonProperty("TV")]
        public string TargetValueFormatted
        {
            get => _TargetValueFormatted;
            set
            {
                if (_TargetValueFormatted == value)
                {
                    return;
                }

                _TargetValueFormatted = value;
                NotifyOfPropertyChange(nameof(TargetValueFormatted));
            }
        }
        [JsonProperty("MnGV")]
        public string MinimumGuaranteedValueFormatted
        {
            get => _MinimumGuaranteedValueFormatted;
            set
            {
                if (_MinimumGuaranteedValueFormatted == value)
                {
                    return;
                }

                _MinimumGuaranteedValueFormatted = value;
                NotifyOfPropertyChange(nameof(MinimumGuaranteedValueFormatted));
            }
        }
        [JsonProperty("MxGV")]
        public string MaximumGuaranteedValueFormatted
        {
            get => _MaximumGuaranteedValueFormatted;
            set
            {
                if (_MaximumGuaranteedValueFormatted == value)
                {
                    return;
                }

                _MaximumGuaranteedValueFormatted = value;
                NotifyOfPropertyChange(nameof(MaximumGuaranteedValueFormatted));
            }
        }
        /// <summary>
        /// The Xml counterpart of ValueFormatted. It is stored and notified separately, so both
        /// must be set when a value changes.
        /// </summary>
        [JsonProperty("XV")]
        public string XmlValue
        {
            get => _XmlValue;
            set
            {
                if (_XmlValue == value)
                {
                    return;
                }

                _XmlValue = value;
                NotifyOfPropertyChange(nameof(XmlValue));
            }
        }
        [JsonProperty("XMnV")]
        public string XmlMinimumValue
        {
            get => _XmlMinimumValue;
            set
            {
                if (_XmlMinimumValue == value)
                {
                    return;
                }

                _XmlMinimumValue = value;
                NotifyOfPropertyChange(nameof(XmlMinimumValue));
            }
        }
        [JsonProperty("XMxV")]
        public string XmlMaximumValue
        {
            get => _XmlMaximumValue;
            set
            {
                if (_XmlMaximumValue == value)
                {
                    return;
                }

                _XmlMaximumValue = value;
                NotifyOfPropertyChange(nameof(XmlMaximumValue));
            }
        }
        [JsonProperty("XTV")]
        public string XmlTargetValue
        {
            get => _XmlTargetValue;
            set
            {
                if (_XmlTargetValue == value)
                {
                    return;
                }

                _XmlTargetValue = value;
                NotifyOfPropertyChange(nameof(XmlTargetValue));
            }
        }
        [JsonProperty("XMnGV")]
        public string XmlMinimumGuaranteedValue
        {
            get => _XmlMinimumGuaranteedValue;
            set
            {
                if (_XmlMinimumGuaranteedValue == value)
                {
                    return;
                }

                _XmlMinimumGuaranteedValue = value;
                NotifyOfPropertyChange(nameof(XmlMinimumGuaranteedValue));
            }
        }

        /// <summary>
        /// The last of the six Xml strings, mirroring MaximumGuaranteedValueFormatted.
        /// </summary>
        [JsonProperty("XMxGV")]
        public string XmlMaximumGuaranteedValue
        {
            get => _XmlMaximumGuaranteedValue;
            set
            {
                if (_XmlMaximumGuaranteedValue == value)
                {
                    return;
                }

                _XmlMaximumGuaranteedValue = value;
                NotifyOfPropertyChange(nameof(XmlMaximumGuaranteedValue));
            }
        }

       
        /// <summary>
        /// Localized description of the analysis method, serialized as "AM".
        /// </summary>
        [JsonProperty("AM")]
        public LabelLocaleValues AnalysisMethodDescription
        {
            get => _analysisMethodDescription;
            set
            {
                if (Equals(_analysisMethodDescription, value))
                {
                    return;
                }

                _analysisMethodDescription = value;
                NotifyOfPropertyChange(nameof(AnalysisMethodDescription));
            }
        }

        /// <summary>
        /// The only property here with a ReportProperty attribute, giving its report caption text
        /// and ShowReportProperty.Always.
        /// </summary>
        [ReportProperty("Unit on weight base", ReportPropertyAttribute.ShowReportProperty.Always)]
        [JsonProperty("UWB")]
        public LabelLocaleValues UnitOnWeightBaseDescription
        {
            get => _unitOnWeightBaseDescription;
            set
            {
                if (Equals(_unitOnWeightBaseDescription, value))
                {
                    return;
                }

                _unitOnWeightBaseDescription = value;
                NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
            }
        }
        /// <summary>
        /// Excluded from JSON and recomputed from NutrientId on every read through the inherited
        /// CreateDomainKey, so it needs no stored field.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(NutrientId);
    }
}

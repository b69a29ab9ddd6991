namespace Bestmix.Domain.Dtos.Labeling
{
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Bestmix.Domain.Blobs.Labels;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.Helpers;

    /// <summary>
    /// <c>LabelParameterValue</c> data used in labels.
    /// </summary>
    public class LabelParameterValue : OverwritableObject, IHasDomainKey, IMetaModelObject
    {
        private int parameterId;
        private int? unitId;
        private LabelValueFormatSettings formatSettings;
        private bool isAlwaysAvailable;
        private string parameterCode;
        private LabelLocaleValues parameterDescription;
        private LabelLocaleValues parameterExtendedDescription;
        private LabelLocaleValues unitDescription;
        private string valueFormatted;
        private LabelLocaleValues valueMultiLanguage;
        private LabelLocaleValues targetValueMultiLanguage;
        private string minimumValueFormatted;
        private string maximumValueFormatted;
        private string targetValueFormatted;
        private string xmlValue;
        private string xmlMinimumValue;
        private string xmlMaximumValue;
        private string xmlTargetValue;
        private string dataTypeName;
        private LabelLocaleValues analysisMethodDescription;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelParameterValue" /> class.
        /// </summary>
        public LabelParameterValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelParameterValue" /> class.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="formatSettings">The format settings.</param>
        /// <param name="isAlwaysAvailable">if set to <c>true</c> [is always available].</param>
        public LabelParameterValue(Parameter param, LabelValueFormatSettings formatSettings, bool isAlwaysAvailable = false)
        {
            this.ParameterId = param.Id;
            this.ParameterCode = param.Code;
            // formatSettings and param are dereferenced here, so neither may be null.
            // IsAlwaysAvailable defaults to false when not passed.
            this.FormatSettings = formatSettings;
            this.IsAlwaysAvailable = isAlwaysAvailable;
            // A unit override in the format settings replaces the parameter's own unit. This value
            // is part of the domain key fields, so the override changes which unit the value is
            // keyed and shown in.
            this.UnitId = formatSettings.OverrideUnitId ?? param.UnitId;
            this.DataTypeName = param.DataTypeName;
        }

        /// <summary>
        /// Gets or sets the parameter identifier.
        /// </summary>
        /// <value>
        /// The parameter identifier.
        /// </value>
        [DomainKeyField(1)]
        public int ParameterId
        {
            get
            {
                return this.parameterId;
            }

            set
            {
                if (this.parameterId == value)
                {
                    return;
                }

                this.parameterId = value;
                // DomainKey is computed from ParameterId, so listeners bound to the key must be
                // told it changed as well as the id itself.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange(nameof(this.ParameterId));
            }
        }

        /// <summary>
        /// Gets or sets the parameter unit identifier.
        /// </summary>
        /// <value>
        /// The unit identifier.
        /// </value>
        [DomainKeyField(2)]
        public int? UnitId
        {
            get
            {
                return this.unitId;
            }

            set
            {
                if (Equals(this.unitId, value))
                {
                    return;
                }

                this.unitId = value;
                // UnitId is marked as the second domain key field, yet DomainKey is built only
                // from ParameterId, so no DomainKey notification is raised here.
                this.NotifyOfPropertyChange(nameof(this.UnitId));
            }
        }

        /// <summary>
        /// Gets or sets the format settings.
        /// </summary>
        /// <value>
        /// The format settings.
        /// </value>
        public LabelValueFormatSettings FormatSettings
        {
            get
            {
                return this.formatSettings;
            }

            set
            {
                if (Equals(this.formatSettings, value))
                {
                    return;
                }

                this.formatSettings = value;
                this.NotifyOfPropertyChange(nameof(this.FormatSettings));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is always available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is always available; otherwise, <c>false</c>.
        /// </value>
        public bool IsAlwaysAvailable
        {
            get
            {
                return this.isAlwaysAvailable;
            }

            set
            {
                if (this.isAlwaysAvailable == value)
                {
                    return;
                }

                this.isAlwaysAvailable = value;
                this.NotifyOfPropertyChange(nameof(this.IsAlwaysAvailable));
            }
        }

        /// <summary>
        /// Gets or sets the parameter code.
        /// </summary>
        /// <value>
        /// The parameter code.
        /// </value>
        public string ParameterCode
        {
            get
            {
                return this.parameterCode;
            }

            set
            {
                // This uses the default ordinal string comparison, so case differences count as
                // changes. null equals only null.
                if (string.Equals(this.parameterCode, value))
                {
                    return;
                }

                this.parameterCode = value;
                this.NotifyOfPropertyChange(nameof(this.ParameterCode));
            }
        }

        /// <summary>
        /// Gets or sets the description locale value.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public LabelLocaleValues ParameterDescription
        {
            get
            {
                return this.parameterDescription;
            }

            set
            {
                if (Equals(this.parameterDescription, value))
                {
                    return;
                }

                this.parameterDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ParameterDescription));
            }
        }

        /// <summary>
        /// Gets or sets the extended description locale value.
        /// </summary>
        /// <value>
        /// The extended description.
        /// </value>
        public LabelLocaleValues ParameterExtendedDescription
        {
            get
            {
                return this.parameterExtendedDescription;
            }

            set
            {
                if (Equals(this.parameterExtendedDescription, value))
                {
                    return;
                }

                this.parameterExtendedDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ParameterExtendedDescription));
            }
        }

        /// <summary>
        /// Gets or sets the unit description.
        /// </summary>
        /// <value>
        /// The unit description.
        /// </value>
        public LabelLocaleValues UnitDescription
        {
            get
            {
                return this.unitDescription;
            }

            set
            {
                if (Equals(this.unitDescription, value))
                {
                    return;
                }

                this.unitDescription = value;
                this.NotifyOfPropertyChange(nameof(this.UnitDescription));
            }
        }

        /// <summary>
        /// Gets or sets the formatted value string.
        /// </summary>
        /// <value>
        /// The formatted value.
        /// </value>
        public string ValueFormatted
        {
            get
            {
                return this.valueFormatted;
            }

            set
            {
                if (string.Equals(this.valueFormatted, value))
                {
                    return;
                }

                this.valueFormatted = value;
                this.NotifyOfPropertyChange(nameof(this.ValueFormatted));
            }
        }

        /// <summary>
        /// Gets or sets the value multi language.
        /// </summary>
        /// <value>
        /// The value multi language.
        /// </value>
        public LabelLocaleValues ValueMultiLanguage
        {
            get
            {
                return this.valueMultiLanguage;
            }

            set
            {
                if (Equals(this.valueMultiLanguage, value))
                {
                    return;
                }

                this.valueMultiLanguage = value;
                this.NotifyOfPropertyChange(nameof(this.ValueMultiLanguage));
            }
        }

        /// <summary>
        /// Gets or sets the target value multi language.
        /// </summary>
        /// <value>
        /// The target value multi language.
        /// </value>
        public LabelLocaleValues TargetValueMultiLanguage
        {
            get
            {
                return this.targetValueMultiLanguage;
            }

            set
            {
                if (Equals(this.targetValueMultiLanguage, value))
                {
                    return;
                }

                this.targetValueMultiLanguage = value;
                this.NotifyOfPropertyChange(nameof(this.TargetValueMultiLanguage));
            }
        }

        /// <summary>
        /// Gets or sets the minimum value formatted.
        /// </summary>
        /// <value>
        /// The minimum value formatted.
        /// </value>
        public string MinimumValueFormatted
        {
            get
            {
                return this.minimumValueFormatted;
            }

            set
            {
                if (string.Equals(this.minimumValueFormatted, value))
                {
                    return;
                }

                this.minimumValueFormatted = value;
                this.NotifyOfPropertyChange(nameof(this.MinimumValueFormatted));
            }
        }

        /// <summary>
        /// Gets or sets the maximum value formatted.
        /// </summary>
        /// <value>
        /// The maximum value formatted.
        /// </value>
        public string MaximumValueFormatted
        {
            get
            {
                return this.maximumValueFormatted;
            }

            set
            {
                if (string.Equals(this.maximumValueFormatted, value))
                {
                    return;
                }

                this.maximumValueFormatted = value;
                this.NotifyOfPropertyChange(nameof(this.MaximumValueFormatted));
            }
        }

        /// <summary>
        /// Gets or sets the target value formatted.
        /// </summary>
        /// <value>
        /// The target value formatted.
        /// </value>
        public string TargetValueFormatted
        {
            get
            {
                return this.targetValueFormatted;
            }

            set
            {
                if (string.Equals(this.targetValueFormatted, value))
                {
                    return;
                }

                this.targetValueFormatted = value;
                this.NotifyOfPropertyChange(nameof(this.TargetValueFormatted));
            }
        }

        /// <summary>
        /// Gets or sets the xml value.
        /// </summary>
        /// <value>The xml value.</value>
        public string XmlValue
        {
            get
            {
                return this.xmlValue;
            }

            set
            {
                if (string.Equals(this.xmlValue, value))
                {
                    return;
                }

                this.xmlValue = value;
                this.NotifyOfPropertyChange(nameof(this.XmlValue));
            }
        }

        /// <summary>
        /// Gets or sets the xml minimum value.
        /// </summary>
        /// <value>The xml minimum value.</value>
        public string XmlMinimumValue
        {
            get
            {
                return this.xmlMinimumValue;
            }

            set
            {
                if (string.Equals(this.xmlMinimumValue, value))
                {
                    return;
                }

                this.xmlMinimumValue = value;
                this.NotifyOfPropertyChange(nameof(this.XmlMinimumValue));
            }
        }

        /// <summary>
        /// Gets or sets the xml maximum value.
        /// </summary>
        /// <value>The xml maximum value.</value>
        public string XmlMaximumValue
        {
            get
            {
                return this.xmlMaximumValue;
            }

            set
            {
                if (string.Equals(this.xmlMaximumValue, value))
                {
                    return;
                }

                this.xmlMaximumValue = value;
                this.NotifyOfPropertyChange(nameof(this.XmlMaximumValue));
            }
        }

        /// <summary>
        /// Gets or sets the xml target value.
        /// </summary>
        /// <value>The xml target value.</value>
        public string XmlTargetValue
        {
            get
            {
                return this.xmlTargetValue;
            }

            set
            {
                if (string.Equals(this.xmlTargetValue, value))
                {
                    return;
                }

                this.xmlTargetValue = value;
                this.NotifyOfPropertyChange(nameof(this.XmlTargetValue));
            }
        }

        /// <summary>
        /// Gets or sets the name of the data type.
        /// </summary>
        /// <value>
        /// The name of the data type.
        /// </value>
        public string DataTypeName
        {
            get
            {
                return this.dataTypeName;
            }

            set
            {
                if (string.Equals(this.dataTypeName, value))
                {
                    return;
                }

                this.dataTypeName = value;
                this.NotifyOfPropertyChange(nameof(this.DataTypeName));
            }
        }

        /// <summary>
        /// Gets or sets the analysis method description.
        /// </summary>
        /// <value>
        /// The analysis method description.
        /// </value>
        public LabelLocaleValues AnalysisMethodDescription
        {
            get
            {
                return this.analysisMethodDescription;
            }

            set
            {
                if (Equals(this.analysisMethodDescription, value))
                {
                    return;
                }

                this.analysisMethodDescription = value;
                this.NotifyOfPropertyChange(nameof(this.AnalysisMethodDescription));
            }
        }

        /// <inheritdoc />
        [Newtonsoft.Json.JsonIgnore]
        public string DomainKey => CreateDomainKey(this.ParameterId);

        /// <summary>
        /// Sets Xml and ValueFormatted.
        /// </summary>
        /// <param name="dataTypeName">The data type name of the parameter.</param>
        /// <param name="value">The value.</param>
        /// <param name="minimumValue">The minimum value.</param>
        /// <param name="maximumValue">The maximum value.</param>
        /// <param name="targetValue">The target value.</param>
        /// <param name="printSettings">The print settings.</param>
        /// <param name="unitConversion">The unit conversion function.</param>
        public void SetValues(string dataTypeName, object value, object minimumValue, object maximumValue, object targetValue, LabelPrintSettings printSettings, System.Func<double?, double?> unitConversion = null)
        {
            // One helper, built from the given print settings and optional unit conversion,
            // formats the value, minimum, maximum and target the same way. Without a conversion
            // function, the helper receives null.
            var helper = new LabelingValueHelper(printSettings, unitConversion);
            // Every value is formatted with this instance's FormatSettings, so those settings must
            // already be assigned before this call.
            this.ValueFormatted = helper.GetVisualParameterValue(value, dataTypeName, this.FormatSettings);
            this.MinimumValueFormatted = helper.GetVisualParameterValue(minimumValue, dataTypeName, this.FormatSettings);
            this.MaximumValueFormatted = helper.GetVisualParameterValue(maximumValue, dataTypeName, this.FormatSettings);
            this.TargetValueFormatted = helper.GetVisualParameterValue(targetValue, dataTypeName, this.FormatSettings);
            // The XML forms are produced alongside the display forms from the same inputs, so an
            // export and a printed label show the same data.
            this.XmlValue = helper.GetXmlParameterValue(value, dataTypeName, this.FormatSettings);
            this.XmlMinimumValue = helper.GetXmlParameterValue(minimumValue, dataTypeName, this.FormatSettings);
            this.XmlMaximumValue = helper.GetXmlParameterValue(maximumValue, dataTypeName, this.FormatSettings);
            this.XmlTargetValue = helper.GetXmlParameterValue(targetValue, dataTypeName, this.FormatSettings);
            // The multi-language value and target are filled only in the new XML format. Otherwise
            // they keep whatever values they held before, and no minimum or maximum multi-language
            // form is ever produced.
            if (printSettings.UseNewXmlFormat)
            {
                this.ValueMultiLanguage = helper.GetMultiLanguageValue(value, dataTypeName, this.FormatSettings);
                this.TargetValueMultiLanguage = helper.GetMultiLanguageValue(targetValue, dataTypeName, this.FormatSettings);
            }
        }
    }
}

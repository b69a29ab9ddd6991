/*
 * Holds one recipe parameter's value for a flash report, with a change notification on each stored
 * field and id-based lookups of related list objects. Each setter does nothing when the new value
 * equals the current one. Otherwise it stores the value and raises notifications for the property
 * itself and for every computed property that reads it. Computed properties are rebuilt on each
 * read and carry JsonIgnore, so Newtonsoft serializes only the stored fields. ParameterTypeName
 * picks which stored field ReportVisualValue returns raw and which one ReportFormattedVisualValue
 * turns into text, and the collection type groups these objects for reporting.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Fields for every parameter kind sit side by side. The two report getters read only the one
    /// that matches ParameterTypeName, and the others are ignored for display.
    /// </summary>
    public class FlashReportParameterDto : OverwritableObjectWithListObjects, IMetaModelObject
    {
        #region DatabaseFields

        /// <summary>
        /// Backing fields. The id fields are turned into list objects through GetListObject on each
        /// read of the matching property.
        /// </summary>
        private int _recipeId;
        private int _parameterId;
        private string _parameterUnitTypeName;
        private int? _analysisMethodId;
        private int _folderId;
        private string _parameterTypeName;
        private int? _unitSystemId;
        private int? _unitId;
        private string _textValue;
        private double? _priceValue;
        private double? _visualPriceValue;
        private double? _visualPriceFieldListValue;
        private double? _numericValue;
        private double? _visualNumericValue;
        private double? _visualNumericFieldListValue;
        private int _languageId;
        private string _text;
        private string _code;
        private bool _booleanValue;
        private DateTime? _dateValue;

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                if (_recipeId == value)
                    return;
                _recipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        /// <summary>
        /// Parameter and everything derived from it are notified here, including both report
        /// values, because the field-list branches read Parameter.ListValues.
        /// ReportFormattedVisualValue also matches decimals settings by ParameterId.
        /// ParameterUnitDescription is not raised here because it depends on UnitId.
        /// </summary>
        public int ParameterId
        {
            get => _parameterId;
            set
            {
                if (_parameterId == value)
                    return;
                _parameterId = value;
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ParameterCode));
                NotifyOfPropertyChange(nameof(ParameterDescription));
                NotifyOfPropertyChange(nameof(ParameterExtendedDescription));
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        /// <summary>
        /// Resolved on every read from ParameterId. It can be null, which is why each dependent
        /// property uses the null-conditional operator.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

        [JsonIgnore]
        public string ParameterCode => Parameter?.Code;

        [JsonIgnore]
        public IMultiLanguageTextRead ParameterDescription =>
            Parameter?.Description;

        [JsonIgnore]
        public IMultiLanguageTextRead ParameterExtendedDescription =>
            Parameter?.ExtendedDescription;

        /// <summary>
        /// Comes from Unit, not Parameter, so the UnitId setter raises its notification.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ParameterUnitDescription =>
            Unit?.Description;

        public string ParameterUnitTypeName
        {
            get => _parameterUnitTypeName;
            set
            {
                // Ordinal comparison treats two nulls as equal, so assigning null twice raises
                // nothing.
                if (string.Equals(_parameterUnitTypeName, value, StringComparison.Ordinal))
                    return;
                _parameterUnitTypeName = value;
                NotifyOfPropertyChange(nameof(ParameterUnitTypeName));
            }
        }

        public int? AnalysisMethodId
        {
            get => _analysisMethodId;
            set
            {
                // With nullable ints, null equals null, but null and 0 differ. Going from null to
                // 0 therefore raises notifications.
                if (_analysisMethodId == value)
                    return;
                _analysisMethodId = value;
                NotifyOfPropertyChange(nameof(AnalysisMethod));
                NotifyOfPropertyChange(nameof(AnalysisMethodId));
            }
        }

        [JsonIgnore]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);

        public int FolderId
        {
            get => _folderId;
            set
            {
                if (_folderId == value)
                    return;
                _folderId = value;
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        public string ParameterTypeName
        {
            get => _parameterTypeName;
            set
            {
                if (string.Equals(_parameterTypeName, value, StringComparison.Ordinal))
                    return;
                _parameterTypeName = value;
                // The type name selects the branch in both report getters, so any change can alter
                // which field they return.
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(ParameterTypeName));
            }
        }

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                    return;
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(UnitSystem));
                // Only the formatted value depends on the unit system, through its decimals
                // settings. ReportVisualValue ignores it and is not raised.
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        [JsonIgnore]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId, true);

        public int? UnitId
        {
            get => _unitId;
            set
            {
                if (_unitId == value)
                    return;
                _unitId = value;
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(ParameterUnitDescription));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        public string TextValue
        {
            get => _textValue;
            set
            {
                if (string.Equals(_textValue, value, StringComparison.Ordinal))
                    return;
                _textValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(TextValue));
            }
        }

        /// <summary>
        /// Only this property is notified, because neither report getter reads PriceValue. They
        /// read VisualPriceValue or VisualPriceFieldListValue instead.
        /// </summary>
        public double? PriceValue
        {
            get => _priceValue;
            set
            {
                // Nullable.Equals treats two nulls as equal. It also treats NaN as equal to NaN,
                // because Double.Equals does, so reassigning NaN raises nothing.
                if (Nullable.Equals(_priceValue, value))
                    return;
                _priceValue = value;
                NotifyOfPropertyChange(nameof(PriceValue));
            }
        }

        public double? VisualPriceValue
        {
            get => _visualPriceValue;
            set
            {
                if (Nullable.Equals(_visualPriceValue, value))
                    return;
                _visualPriceValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(VisualPriceValue));
            }
        }

        public double? VisualPriceFieldListValue
        {
            get => _visualPriceFieldListValue;
            set
            {
                if (Nullable.Equals(_visualPriceFieldListValue, value))
                    return;
                _visualPriceFieldListValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(VisualPriceFieldListValue));
            }
        }

        /// <summary>
        /// Only this property is notified, because the report getters read VisualNumericValue or
        /// VisualNumericFieldListValue instead.
        /// </summary>
        public double? NumericValue
        {
            get => _numericValue;
            set
            {
                if (Nullable.Equals(_numericValue, value))
                    return;
                _numericValue = value;
                NotifyOfPropertyChange(nameof(NumericValue));
            }
        }

        public double? VisualNumericValue
        {
            get => _visualNumericValue;
            set
            {
                if (Nullable.Equals(_visualNumericValue, value))
                    return;
                _visualNumericValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(VisualNumericValue));
            }
        }

        public double? VisualNumericFieldListValue
        {
            get => _visualNumericFieldListValue;
            set
            {
                if (Nullable.Equals(_visualNumericFieldListValue, value))
                    return;
                _visualNumericFieldListValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(VisualNumericFieldListValue));
            }
        }

        /// <summary>
        /// Only LanguageId is raised. Text is stored separately and is not recomputed when the
        /// language changes.
        /// </summary>
        public int LanguageId
        {
            get => _languageId;
            set
            {
                if (_languageId == value)
                    return;
                _languageId = value;
                NotifyOfPropertyChange(nameof(LanguageId));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(Text));
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;
                _code = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public bool BooleanValue
        {
            get => _booleanValue;
            set
            {
                if (_booleanValue == value)
                    return;
                _booleanValue = value;
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(BooleanValue));
            }
        }

        public DateTime? DateValue
        {
            get => _dateValue;
            set
            {
                // DateTime equality compares ticks only and ignores Kind. A value that differs
                // only in Kind, for example the same ticks as Utc versus Local, counts as
                // unchanged and raises nothing.
                if (_dateValue == value)
                    return;
                _dateValue = value;
                // LocalDateValue is raised first because the DateParameter branch of both report
                // getters reads it.
                NotifyOfPropertyChange(nameof(LocalDateValue));
                NotifyOfPropertyChange(nameof(ReportVisualValue));
                NotifyOfPropertyChange(nameof(ReportFormattedVisualValue));
                NotifyOfPropertyChange(nameof(DateValue));
            }
        }

        /// <summary>
        /// ToLocalTime converts Utc values, treats Unspecified values as UTC, and leaves Local
        /// values as they are. A null DateValue stays null.
        /// </summary>
        [JsonIgnore]
        public DateTime? LocalDateValue => DateValue?.ToLocalTime();

        #endregion

        #region ReportPropertyBuilder Hack

        /// <summary>
        /// Rebuilt on every read with nothing cached, so the notifications raised by the setters
        /// are the only sign that it has changed.
        /// </summary>
        [JsonIgnore]
        public object ReportVisualValue => GetReportVisualValue();

        /// <summary>
        /// The checks run in order, and the first type name that matches wins. A null or
        /// unrecognised ParameterTypeName falls through to null, and the bool branch returns a
        /// boxed value.
        /// </summary>
        private object GetReportVisualValue()
        {
            if (ParameterTypeName == BestmixParameterType.BoolParameter.Name)
                return BooleanValue;

            if (ParameterTypeName == BestmixParameterType.NumericParameter.Name)
                return VisualNumericValue;

            if (ParameterTypeName == BestmixParameterType.PriceParameter.Name)
                return VisualPriceValue;

            if (ParameterTypeName == BestmixParameterType.TextParameter.Name)
                return TextValue;

            if (ParameterTypeName == BestmixParameterType.MultiLanguageTextParameter.Name)
                return Text;

            // Looks Code up in the parameter's list values. The result is null when Parameter is
            // null or when the lookup returns null, for example when no entry has that key.
            if (ParameterTypeName == BestmixParameterType.TextFieldListParameter.Name)
                return Parameter?.ListValues.GetByDomainKey(Code)?.Value.ToString();

            // The as-cast gives null when the matched value is not a MultiLanguageText, and in
            // that case the method returns null.
            if (ParameterTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name)
                return (Parameter?.ListValues.GetByDomainKey(Code)?.Value as MultiLanguageText)?.Text;

            if (ParameterTypeName == BestmixParameterType.NumericFieldListParameter.Name)
                return VisualNumericFieldListValue;

            if (ParameterTypeName == BestmixParameterType.PriceFieldListParameter.Name)
                return VisualPriceFieldListValue;

            // Calling ToString on a null DateTime? gives an empty string, not null. A present
            // value is formatted with the current culture.
            if (ParameterTypeName == BestmixParameterType.DateParameter.Name)
                return LocalDateValue.ToString();

            return null;
        }

        [JsonIgnore]
        public object ReportFormattedVisualValue => GetReportFormattedVisualValue();

        /// <summary>
        /// The decimals entry is looked up once, before any branch runs. It takes the first entry
        /// of the unit system whose ParameterId matches. It is null when UnitSystem is null or
        /// nothing matches, and the null-conditional access then passes null as the decimal count.
        /// </summary>
        private string GetReportFormattedVisualValue()
        {
            var parameterDecimalsValue =
                UnitSystem?.ParameterDecimalsValues.FirstOrDefault(x => x.ParameterId == ParameterId);

            // Boolean.ToString gives "True" or "False", whatever the culture.
            if (ParameterTypeName == BestmixParameterType.BoolParameter.Name)
                return BooleanValue.ToString();

            // The number of decimals comes from the unit system's setting for this parameter. For
            // example, 3.14159 with a setting of 2 goes to FormatWithNumberOfDecimals with 2.
            if (ParameterTypeName == BestmixParameterType.NumericParameter.Name)
                return VisualNumericValue.FormatWithNumberOfDecimals(parameterDecimalsValue?.NumberOfDecimalsOnReport);

            if (ParameterTypeName == BestmixParameterType.PriceParameter.Name)
                return VisualPriceValue.FormatWithNumberOfDecimals(parameterDecimalsValue?.NumberOfDecimalsOnReport);

            if (ParameterTypeName == BestmixParameterType.TextParameter.Name)
                return TextValue;

            if (ParameterTypeName == BestmixParameterType.MultiLanguageTextParameter.Name)
                return Text;

            // The text branches return the same values as in GetReportVisualValue, so both report
            // properties agree for text types.
            if (ParameterTypeName == BestmixParameterType.TextFieldListParameter.Name)
                return Parameter?.ListValues.GetByDomainKey(Code)?.Value.ToString();

            if (ParameterTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name)
                return (Parameter?.ListValues.GetByDomainKey(Code)?.Value as MultiLanguageText)?.Text;

            if (ParameterTypeName == BestmixParameterType.NumericFieldListParameter.Name)
                return VisualNumericFieldListValue.FormatWithNumberOfDecimals(parameterDecimalsValue
                    ?.NumberOfDecimalsOnReport);

            if (ParameterTypeName == BestmixParameterType.PriceFieldListParameter.Name)
                return VisualPriceFieldListValue.FormatWithNumberOfDecimals(parameterDecimalsValue
                    ?.NumberOfDecimalsOnReport);

            // As in the raw getter, a missing date gives an empty string, not null.
            if (ParameterTypeName == BestmixParameterType.DateParameter.Name)
                return LocalDateValue.ToString();

            // Unknown types give null here too, matching GetReportVisualValue.
            return null;
        }
        #endregion
    }
    
    /// <summary>
    /// A ReportValueCollection of parameter values for a flash report. It can be built empty or
    /// from an existing sequence.
    /// </summary>
    public class FlashReportParameterDtoCollection : ReportValueCollection<FlashReportParameterDto>
    {
        public FlashReportParameterDtoCollection()
        {
        }

        /// <summary>
        /// The given values are passed straight to the base constructor, and nothing else is done
        /// here.
        /// </summary>
        public FlashReportParameterDtoCollection(System.Collections.Generic.IEnumerable<FlashReportParameterDto> blobvalues) : base(blobvalues)
        {
        }
    }
}

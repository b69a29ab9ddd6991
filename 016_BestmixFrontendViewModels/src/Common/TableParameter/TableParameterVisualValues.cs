using System.Linq;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Common.TableParameter
{
    /// <summary>
    /// This object contains all the info necessary to display the values of a TableParameter on screen.
    /// It's root always acts as a storage object for the dialog in which it is used. See table designer for an example
    /// It will be send to the server and retrieved from the server, so make sure that no unneccesary links to entites are present and what you send can be processed by the server
    /// It's main reason for existing is to store the current value, next to it's reference value
    /// Wherever possible, make sure there are no dependencies to this object in frontend. But if there really is a need to link stuff in frontend, you can.
    /// </summary>
    public class TableParameterVisualValues : OverwritableObject, IHasDomainKey
    {
        private object _visualValue;
        private object _visualReferenceValue;
        private NorrorelDataType _dataType;
        private object _listValues;
        private int? _numberOfDecimals;
        private ListParameter _parameter;

        /// <summary>
        /// The current to-be-used value of this property
        /// </summary>
        public object VisualValue
        {
            get { return _visualValue; }
            set
            {
                // Equals is used rather than == because the field is typed object, so boxed values
                // like 2.5 and 2.5 compare by value and do not raise a change event.
                if (Equals(_visualValue, value)) return;
                _visualValue = value;
                // VisualDifferenceValue is computed from this value, so it is notified here.
                // Otherwise a bound difference column would keep showing the old result.
                NotifyOfPropertyChange(() => VisualDifferenceValue);
                NotifyOfPropertyChange(() => VisualValue);
            }
        }

        /// <summary>
        /// The value to refer to for comparing. In the table designer this is the value in the table. But in some scenarios it can be e.g. the original value or the value from a previous table designer.
        /// </summary>
        public object VisualReferenceValue
        {
            get { return _visualReferenceValue; }
            set
            {
                if (Equals(_visualReferenceValue, value)) return;
                _visualReferenceValue = value;
                // The difference depends on the reference value as well, so it is refreshed from
                // both setters.
                NotifyOfPropertyChange(() => VisualDifferenceValue);
                NotifyOfPropertyChange(() => VisualReferenceValue);
            }
        }

        /// <summary>
        /// If ListValues has a link to a ListObject this key is used to link back to that ListObject.
        /// It's implemented are on ListObject instead of on ListValues, so the ViewModel is easier to use
        /// </summary>
        public string DomainKey { get { return (Parameter as Norrorel.Framework.ListObjects.ListObject)?.DomainKey; } }
        /// <summary>
        /// See Parameter.DataType for details
        /// </summary>
        public NorrorelDataType DataType
        {
            get { return _dataType; }
            set
            {
                if (Equals(_dataType, value)) return;
                _dataType = value;
                NotifyOfPropertyChange(() => DataType);
            }
        }
        /// <summary>
        /// If this is a table that contains a parameter that links to a ListObject, this value will contain the actual list that is linked
        /// </summary>
        public object ListValues
        {
            get { return _listValues; }
            set
            {
                if (Equals(_listValues, value)) return;
                _listValues = value;
                NotifyOfPropertyChange(() => ListValues);
            }
        }
        /// <summary>
        /// See Parameter.NumberOfDecimals for details
        /// </summary>
        public int? NumberOfDecimals
        {
            get { return _numberOfDecimals; }
            set
            {
                if (Equals(_numberOfDecimals, value)) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(() => NumberOfDecimals);
            }
        }
        /// <summary>
        /// This prop is set so we also have the actual definition of the parameter when displaying the cellvalue
        /// </summary>
        public ListParameter Parameter
        {
            get { return _parameter; }
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                // DomainKey is derived from Parameter and has no setter of its own, so its change
                // has to be raised when Parameter changes.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Parameter);
            }
        }

        /// <summary>
        /// This is excluded from JSON because it is recomputed from the two values on read. It
        /// would only add data to what is exchanged with the server.
        /// </summary>
        [JsonIgnore]
        public object VisualDifferenceValue
        {
            // The difference is non-null only when both values are boxed doubles. For example 5.0
            // and 3.5 give 1.5. Any other type, including int or decimal, and any null give null.
            get { return (((VisualValue as double?) - (VisualReferenceValue as double?))); }
        }

        /// <summary>
        /// Use instead of a constructor, to loosen cohesion.
        /// </summary>
        /// <param name="referenceCellValue"> Contains the old value (for calc change unit) or the orginal value (for calc original unit). If you pass null, this results in showing the current table value</param>
        public static TableParameterVisualValues Create(TableParameterCellValue cellValue, TableParameterCellValue referenceCellValue)
        {
            object value = cellValue.Value;
            // A null reference cell leaves referenceValue null, and the bool branch below then
            // turns it into false.
            object referenceValue = referenceCellValue?.Value;

            // For bool datatypes sometimes they're null. This makes bool values never null
            if (cellValue.DataTypeName == NorrorelDataType.Bool.Name)
            {
                // Null bools become false so that the current value and the reference value of a
                // bool cell always compare as a real true or false.
                if (value == null) value = false;
                if (referenceValue == null) referenceValue = false;
            }

            return new TableParameterVisualValues
            {
                VisualValue = value,
                VisualReferenceValue = referenceValue,
                ListValues = cellValue.ListValues,
                DataType = cellValue.DataType,
                NumberOfDecimals = cellValue.Parameter.NumberOfDecimals,
                Parameter = cellValue.Parameter,
            };
        }
    }
}

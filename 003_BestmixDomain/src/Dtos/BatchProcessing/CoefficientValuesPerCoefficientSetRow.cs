/*
 * Carries one coefficient set as a single row, with the set's code, descriptions and folder text
 * and a dictionary of coefficient values keyed by an int. Each value is a nested
 * CoefficientDisplayValue holding a coefficient id, the value and its decimal count, with the same
 * skip-if-unchanged setters as the row. The row's Id is the set id alone, whereas
 * CoefficientValuesPerCoefficientRow is keyed by coefficient and set together.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class CoefficientValuesPerCoefficientSetRow : BatchProcessingRowBase
    {
        private int _coefficientSetId;
        private string _coefficientSetCode;
        private string _coefficientSetDescription;
        private string _coefficientSetExtendedDescription;
        private string _coefficientSetFolderDisplayValue;
        /// <summary>
        /// Initialised here so the field is not null before the constructor body runs.
        /// </summary>
        private Dictionary<int, CoefficientDisplayValue> _valuesByCoefficient = new Dictionary<int, CoefficientDisplayValue>();

        public CoefficientValuesPerCoefficientSetRow()
        {
            // Assigned through the property; the setter sees a different instance from the
            // initializer's, so this new empty dictionary is stored and a notification is raised.
            ValuesByCoefficient = new Dictionary<int, CoefficientDisplayValue>();
        }

        public int CoefficientSetId
        {
            get
            {
                return _coefficientSetId;
            }
            set
            {
                if (_coefficientSetId == value)
                    return;

                _coefficientSetId = value;
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("CoefficientSetId");
            }
        }

        public string CoefficientSetCode
        {
            get
            {
                return _coefficientSetCode;
            }
            set
            {
                if (string.Equals(_coefficientSetCode, value))
                    return;

                _coefficientSetCode = value;
                NotifyOfPropertyChange("CoefficientSetCode");
            }
        }

        public string CoefficientSetDescription
        {
            get
            {
                return _coefficientSetDescription;
            }
            set
            {
                if (string.Equals(_coefficientSetDescription, value))
                    return;

                _coefficientSetDescription = value;
                NotifyOfPropertyChange("CoefficientSetDescription");
            }
        }

        public string CoefficientSetExtendedDescription
        {
            get
            {
                return _coefficientSetExtendedDescription;
            }
            set
            {
                if (string.Equals(_coefficientSetExtendedDescription, value))
                    return;

                _coefficientSetExtendedDescription = value;
                NotifyOfPropertyChange("CoefficientSetExtendedDescription");
            }
        }

        public string CoefficientSetFolderDisplayValue
        {
            get
            {
                return _coefficientSetFolderDisplayValue;
            }
            set
            {
                if (string.Equals(_coefficientSetFolderDisplayValue, value))
                    return;

                _coefficientSetFolderDisplayValue = value;
                NotifyOfPropertyChange("CoefficientSetFolderDisplayValue");
            }
        }

        [JsonIgnore]
        public override string Id => CoefficientSetId.ToString();

        /// <summary>
        /// Nothing here ties a dictionary key to the CoefficientId of the value stored under it,
        /// and nothing stops a null value from being added.
        /// </summary>
        public Dictionary<int, CoefficientDisplayValue> ValuesByCoefficient
        {
            get
            {
                return _valuesByCoefficient;
            }
            set
            {
                // Dictionary does not override Equals, so this is a reference check: adding,
                // removing or changing entries in place raises no notification, and only assigning
                // another dictionary does.
                if (Equals(_valuesByCoefficient, value))
                    return;

                _valuesByCoefficient = value;
                NotifyOfPropertyChange("ValuesByCoefficient");
            }
        }

        /// <summary>
        /// Derives from OverwritableObjectWithListObjects rather than BatchProcessingRowBase, so it
        /// has no Id and is found only through its dictionary key.
        /// </summary>
        public class CoefficientDisplayValue : OverwritableObjectWithListObjects
        {
            private int _coefficientId;
            private double? _floatingVisualValue;
            private int _numberOfDecimals;

            public int CoefficientId
            {
                get { return _coefficientId; }
                set
                {
                    if (_coefficientId == value)
                        return;

                    _coefficientId = value;
                    NotifyOfPropertyChange("CoefficientId");
                }
            }

            public double? VisualValue
            {
                get { return _floatingVisualValue; }
                set
                {
                    // Two nulls count as equal, so clearing an already empty value stays silent.
                    if (Equals(_floatingVisualValue, value))
                        return;

                    _floatingVisualValue = value;
                    NotifyOfPropertyChange("VisualValue");
                }
            }

            public int NumberOfDecimals
            {
                get
                {
                    return _numberOfDecimals;
                }
                set
                {
                    if (_numberOfDecimals == value)
                        return;

                    _numberOfDecimals = value;
                    NotifyOfPropertyChange("NumberOfDecimals");
                }
            }
        }
    }
}

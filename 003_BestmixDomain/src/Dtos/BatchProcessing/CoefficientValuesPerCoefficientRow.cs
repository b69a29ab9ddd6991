/*
 * Carries one coefficient's value within one coefficient set, along with that set's code,
 * descriptions and folder text and the decimals paired with the value. Identity is the pair
 * CoefficientId and CoefficientSetId, built by the static CreateKey so other code can form the
 * same key without an instance. Every setter skips unchanged values and otherwise notifies for its
 * own name, and the two id setters also notify for Id.
 */
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class CoefficientValuesPerCoefficientRow : BatchProcessingRowBase
    {
        private int _coefficientId;
        private int _coefficientSetId;
        private string _coefficientSetCode;
        private string _coefficientSetDescription;
        private string _coefficientSetExtendedDescription;
        private string _coefficientSetFolderDisplayValue;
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
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("CoefficientId");
            }
        }

        public int CoefficientSetId
        {
            get { return _coefficientSetId; }
            set
            {
                if (_coefficientSetId == value)
                    return;

                // The set id is part of Id, while the descriptive set fields below are not, so
                // only this setter and CoefficientId's also notify Id.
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
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // setting null over null raises nothing.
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

        public double? VisualValue
        {
            get { return _floatingVisualValue; }
            set
            {
                // object.Equals on the boxed values treats two nulls as equal and also treats NaN
                // as equal to NaN, so neither case raises a notification.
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
                // The setter stores the count only; VisualValue is not rounded or otherwise
                // changed here.
                if (_numberOfDecimals == value)
                    return;

                _numberOfDecimals = value;
                NotifyOfPropertyChange("NumberOfDecimals");
            }
        }

        [JsonIgnore]
        public override string Id => CreateKey(CoefficientId, CoefficientSetId);

        /// <summary>
        /// string.Join formats each int and joins them with "|", so CreateKey(5, 12) returns
        /// "5|12", exactly the value Id yields for such a row.
        /// </summary>
        public static string CreateKey(int coefficientId, int coefficientSetId)
        {
            return string.Join("|", coefficientId, coefficientSetId);
        }
    }
}

/*
 * Holds one editable row pairing a unit system with a parameter, plus the unit and the two decimal
 * counts set for that pair. Each setter returns early when the value is unchanged, otherwise
 * stores it and notifies for the property and for every property derived from it. The row's
 * identity is the pair of ids, while the unit and decimals are payload that leave Id untouched.
 * UnitSystem, Parameter and Unit resolve the stored ids through GetListObject on each read.
 */
using System;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingUnitSystemParameterRow : BatchProcessingRowBase
    {
        private int _unitSystemId;
        private int _parameterId;
        private int? _unitId;
        private int _decimals;
        private int _reportDecimals;

        public int UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (_unitSystemId == value)
                    return;

                _unitSystemId = value;
                // Changing either id changes both Id and the resolved lookup, so all three names
                // are notified.
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("UnitSystem");
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        public int ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value)
                    return;

                _parameterId = value;
                NotifyOfPropertyChange("Id");
                NotifyOfPropertyChange("Parameter");
                NotifyOfPropertyChange("ParameterId");
            }
        }

        [JsonIgnore]
        public override string Id => $"{UnitSystemId}|{ParameterId}";

        public int? UnitId
        {
            get { return _unitId; }
            set
            {
                // Nullable.Equals counts two nulls as equal, so clearing an already empty unit
                // raises no notification.
                if (Nullable.Equals(_unitId, value))
                    return;

                _unitId = value;
                NotifyOfPropertyChange("Unit");
                NotifyOfPropertyChange("UnitId");
            }
        }

        public int Decimals
        {
            get { return _decimals; }
            set
            {
                if (_decimals == value)
                    return;

                _decimals = value;
                NotifyOfPropertyChange("Decimals");
            }
        }

        public int ReportDecimals
        {
            get { return _reportDecimals; }
            set
            {
                if (_reportDecimals == value)
                    return;

                _reportDecimals = value;
                NotifyOfPropertyChange("ReportDecimals");
            }
        }

        /// <summary>
        /// Kept out of JSON because only the id is serialized; the getter resolves it again on each
        /// read.
        /// </summary>
        [JsonIgnore]
        public ListUnitSystem UnitSystem
        {
            get { return GetListObject<ListUnitSystem>(UnitSystemId); }
        }

        [JsonIgnore]
        public ListParameter Parameter
        {
            get { return GetListObject<ListParameter>(ParameterId); }
        }

        [JsonIgnore]
        public ListUnit Unit
        {
            get { return GetListObject<ListUnit>(UnitId); }
        }
    }
}

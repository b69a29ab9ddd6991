/*
 * Holds one entry of display settings for a parameter: which parameter and unit, the allowed
 * decimal range, a rounding method and factor, and how the unit is printed next to the value.
 * Sequence is the only domain key field, and DomainKey is just Sequence as text. Each setter
 * returns early when the value is unchanged. Otherwise it stores the value and raises change
 * notifications, first for any property derived from it (DomainKey, Parameter, RoundingMethodEnum)
 * and then for itself. The stored fields are saved under short JSON names. Parameter and
 * RoundingMethodEnum are marked JsonIgnore and are looked up again on each read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// One settings row. Entries are told apart only by Sequence, so two entries with the same
    /// Sequence get the same DomainKey.
    /// </summary>
    public class EmbeddedParameterSettingsValue : BlobValue
    {
        #region FIELDS

        private int _sequence;
        private int _parameterId;
        private int _unitId;
        private int _minDecimals;
        private int _maxDecimals;
        private string _roundingMethod;
        private double _roundingFactor;
        private bool _printUnit;
        private string _unitOrder;
        private bool _spaceBetweenValueUnit;
        #endregion FIELDS

        #region Properties
        [DomainKeyField(1)]
        [DatabaseField]
        [JsonProperty("Seq")]
        public int Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value)
                    return;

                _sequence = value;

                // DomainKey is built from Sequence, so listeners on the key are told to re-read it
                // before the Sequence notification itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        [DatabaseField]
        [JsonProperty("ParamId")]
        public int ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value)
                    return;

                _parameterId = value;

                // Parameter is resolved from ParameterId on every read, so a change here also
                // invalidates anything bound to Parameter.
                this.NotifyOfPropertyChange(() => Parameter);
                this.NotifyOfPropertyChange(() => ParameterId);
            }
        }

        [DatabaseField]
        [JsonProperty("UnitId")]
        public int UnitId
        {
            get { return _unitId; }
            set
            {
                if (_unitId == value)
                    return;

                _unitId = value;

                this.NotifyOfPropertyChange(() => UnitId);
            }
        }

        [DatabaseField]
        [JsonProperty("MinDec")]
        public int MinDecimals
        {
            get { return _minDecimals; }
            set
            {
                if (_minDecimals == value)
                    return;

                _minDecimals = value;

                this.NotifyOfPropertyChange(() => MinDecimals);
            }
        }

        [DatabaseField]
        [JsonProperty("MaxDec")]
        public int MaxDecimals
        {
            get { return _maxDecimals; }
            set
            {
                if (_maxDecimals == value)
                    return;

                _maxDecimals = value;

                this.NotifyOfPropertyChange(() => MaxDecimals);
            }
        }

        [DatabaseField]
        [JsonProperty("RoundingMethod")]
        public string RoundingMethod
        {
            get { return _roundingMethod; }
            set
            {
                // The static string.Equals is ordinal and accepts null on either side, so
                // assigning null when the value is already null is a no-op.
                if (string.Equals(_roundingMethod, value))
                    return;

                _roundingMethod = value;

                // RoundingMethodEnum is derived from this string by name, so it is notified
                // together with it.
                NotifyOfPropertyChange(() => RoundingMethodEnum);
                NotifyOfPropertyChange(() => RoundingMethod);
            }
        }

        [DatabaseField]
        [JsonProperty("RoundingFactor")]
        public double RoundingFactor
        {
            get { return _roundingFactor; }
            set
            {
                // Exact double comparison: any different bit pattern counts as a change and raises
                // the notification.
                if (_roundingFactor == value)
                    return;

                _roundingFactor = value;

                this.NotifyOfPropertyChange(() => RoundingFactor);
            }
        }

        [DatabaseField]
        [JsonProperty("PrintUnit")]
        public bool PrintUnit
        {
            get { return _printUnit; }
            set
            {
                if (_printUnit == value)
                    return;

                _printUnit = value;

                this.NotifyOfPropertyChange(() => PrintUnit);
            }
        }

        [DatabaseField]
        [JsonProperty("UnitOrder")]
        public string ValueUnitOrder
        {
            get { return _unitOrder; }
            set
            {
                // Same null-tolerant ordinal comparison as RoundingMethod.
                if (string.Equals(_unitOrder, value))
                    return;

                _unitOrder = value;

                this.NotifyOfPropertyChange(() => ValueUnitOrder);
            }
        }


        [DatabaseField]
        [JsonProperty("UnitSpace")]
        public bool SpaceBetweenValueUnit
        {
            get { return _spaceBetweenValueUnit; }
            set
            {
                if (_spaceBetweenValueUnit == value)
                    return;

                _spaceBetweenValueUnit = value;

                this.NotifyOfPropertyChange(() => SpaceBetweenValueUnit);
            }
        }

        /// <summary>
        /// Not serialized. Only the RoundingMethod string is stored, and this value is looked up by
        /// that name through GetByName on each read.
        /// </summary>
        [JsonIgnore]
        public BestmixRoundingMethod RoundingMethodEnum
        {
            get { return BestmixRoundingMethod.GetByName(RoundingMethod); }
        }

        [JsonIgnore]
        public ListParameter Parameter
        {
            // Fetched through the base class list lookup using the current ParameterId each time
            // it is read.
            get { return GetListObject<ListParameter>(ParameterId); }
        }
        #endregion Properties

        #region DOMAIN KEY

        public override string DomainKey
        {
            // The key is the sequence number alone, formatted as text. For example, Sequence 3
            // gives the key "3".
            get { return $"{Sequence}"; }
        }
        #endregion
    }
}

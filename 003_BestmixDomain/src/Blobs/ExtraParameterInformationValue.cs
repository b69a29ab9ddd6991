/*
 * Stores one extra parameter row of a template as a blob value. Each setter ignores a value equal
 * to the current one; otherwise it stores the value and raises change notifications. The key
 * fields also notify DomainKey, so anything reading the key sees the new one. The JSON uses short
 * names ("Id", "PVT", "E", "A", "SIR", "Seq"), so renaming one changes the stored format.
 * Parameter and ParameterValueTypeEnum are not stored: they are looked up again from the stored id
 * and name on each read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Extra parameter detail of a template; identified by parameter and value type, with Sequence
    /// setting its order.
    /// </summary>
    public class ExtraParameterInformationValue : BlobValue, IHasSequence
    {
        /// <summary>
        /// The same parameter may appear once per value type.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ParameterId, ParameterValueType);

        #region ParameterId

        private int _parameterId;

        [JsonProperty("Id")]
        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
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
                // DomainKey and Parameter both derive from ParameterId, so both are announced
                // before the id itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

        [JsonIgnore]
        public Bestmix.Domain.NorrorelEnums.BestmixParameterValueType ParameterValueTypeEnum => Bestmix.Domain.NorrorelEnums.BestmixParameterValueType.GetByName(ParameterValueType);

        #endregion

        #region ParameterValueType

        private string _parameterValueType;

        [JsonProperty("PVT")]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        public string ParameterValueType
        {
            get => _parameterValueType;
            set
            {
                // Static string.Equals compares ordinally and accepts nulls: null against null
                // counts as equal and raises nothing, while "abc" against "ABC" counts as a
                // change.
                if (string.Equals(_parameterValueType, value))
                {
                    return;
                }

                _parameterValueType = value;
                // The value type is the second key field, so changing it changes DomainKey as
                // well.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ParameterValueType);
            }
        }

        #endregion

        #region Edit

        private bool _edit;

        [JsonProperty("E")]
        [DatabaseField]
        public bool Edit
        {
            get => _edit;
            set
            {
                if (_edit == value)
                {
                    return;
                }

                _edit = value;
                NotifyOfPropertyChange(() => Edit);
            }
        }

        #endregion

        #region Additional

        private bool _additional;

        [JsonProperty("A")]
        [DatabaseField]
        [FieldToken("Field_Additional")]
        public bool Additional
        {
            get => _additional;
            set
            {
                if (_additional == value)
                {
                    return;
                }

                _additional = value;
                NotifyOfPropertyChange(() => Additional);
            }
        }

        #endregion

        #region ShowInReport

        private bool _showInReport;

        [JsonProperty("SIR")]
        [DatabaseField]
        public bool ShowInReport
        {
            get => _showInReport;
            set
            {
                if (_showInReport == value)
                {
                    return;
                }

                _showInReport = value;
                NotifyOfPropertyChange(() => ShowInReport);
            }
        }

        #endregion

        #region Sequence

        private int _sequence;

        /// <summary>
        /// Sequence is the order that IHasSequence exposes; it is not part of the key, so two rows
        /// may share a number.
        /// </summary>
        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        #endregion
    }
}

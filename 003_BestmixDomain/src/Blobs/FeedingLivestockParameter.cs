/*
 * Holds one livestock-feeding parameter choice as a blob value. The choice is a parameter id,
 * which forms the entry's domain key and is resolved to a list object when read. Three flags say
 * whether the parameter is shown among animals, in the calculated result and in the report. Each
 * setter returns early when the value is unchanged, so change notifications fire only on real
 * changes. JSON uses the short names "Id", "SIA", "SCR" and "SIR", and the computed DomainKey and
 * Parameter are left out of it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A parameter selected in a configuration for livestock feeding, with where it is shown.
    /// </summary>
    public class FeedingLivestockParameter : BlobValue
    {
        /// <summary>
        /// The key is built from ParameterId alone, so two entries with the same parameter id share
        /// one key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ParameterId);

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
                // DomainKey and Parameter are both computed from ParameterId, so listeners bound
                // to them must be told as well as those bound to the id itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        /// <summary>
        /// Looked up afresh from the current ParameterId on every read; nothing is cached, so it
        /// follows a changed id at once.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

        private bool _showInAnimals;

        [JsonProperty("SIA")]
        [DatabaseField]
        [FieldToken("Field_ShowInAnimals")]
        public bool ShowInAnimals
        {
            get => _showInAnimals;
            set
            {
                if (_showInAnimals == value)
                {
                    return;
                }

                // The display flags feed no derived property, so only their own name is notified.
                _showInAnimals = value;
                NotifyOfPropertyChange(() => ShowInAnimals);
            }
        }

        private bool _showInCalculatedResult;

        [JsonProperty("SCR")]
        [DatabaseField]
        [FieldToken("Field_ShowInCalculatedResult")]
        public bool ShowInCalculatedResult
        {
            get => _showInCalculatedResult;
            set
            {
                if (_showInCalculatedResult == value)
                {
                    return;
                }

                _showInCalculatedResult = value;
                NotifyOfPropertyChange(() => ShowInCalculatedResult);
            }
        }

        private bool _showInReport;

        [JsonProperty("SIR")]
        [DatabaseField]
        [FieldToken("Field_ShowInReport")]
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
    }
}

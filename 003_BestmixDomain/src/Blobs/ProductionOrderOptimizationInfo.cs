/*
 * Per-lot optimisation options stored as a blob value keyed by the lot id: whether to ignore
 * complete packaging, whether to ignore lot analysis, an optional funnel quantity and an optional
 * funnel order. Lot resolves the list object for the current id and DomainKey is rebuilt from the
 * id, so the Id setter announces both along with itself. Each option setter also announces
 * IsNotEmpty, which is true once either flag is set or either funnel value is present.
 * ProductionOrderOptimizationInfoCollection.WithoutEmpty uses it to drop entries that carry
 * nothing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed class ProductionOrderOptimizationInfo : BlobValue
    {
        #region WŁASNOŚCI PUBLICZNE

        [DatabaseField]
        [DomainKeyField(1)]
        [ProtectedField]
        [JsonProperty("Id")]
        public int Id
        {
            get => _id;
            set 
            {
                if (_id.Equals(value)) return;

                _id = value;
                // DomainKey and Lot are both computed from _id, so listeners are told to re-read
                // them when it changes.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Lot");
                NotifyOfPropertyChange("Id");
            }
        }

        [JsonIgnore]
        public ListLot Lot
        {
            // Looked up through GetListObject on every read, using whatever _id holds at that
            // moment.
            get => GetListObject<ListLot>(_id, true);
        }

        [DatabaseField]
        [JsonProperty("ICP")]
        public bool IgnoreCompletePackaging
        {
            get => _ignoreCompletePackaging;
            set
            {
                if (_ignoreCompletePackaging.Equals(value)) return;

                _ignoreCompletePackaging = value;
                NotifyOfPropertyChange("IsNotEmpty");
                NotifyOfPropertyChange("IgnoreCompletePackaging");
            }
        }

        [DatabaseField]
        [JsonProperty("ILA")]
        public bool IgnoreLotAnalysis
        {
            get => _ignoreLotAnalysis;
            set
            {
                if (_ignoreLotAnalysis.Equals(value)) return;

                _ignoreLotAnalysis = value;
                NotifyOfPropertyChange("IsNotEmpty");
                NotifyOfPropertyChange("IgnoreLotAnalysis");
            }
        }

        [DatabaseField]
        [JsonProperty("FQ")]
        public double? FunnelQuantity
        {
            get => _funnelQuantity;
            set
            {
                // Nullable equality treats null as equal to null and 2.5 as equal to 2.5, so
                // reassigning the same value leaves notifications silent.
                if (_funnelQuantity.Equals(value)) return;

                _funnelQuantity = value;
                NotifyOfPropertyChange("IsNotEmpty");
                NotifyOfPropertyChange("FunnelQuantity");
            }
        }

        [DatabaseField]
        [JsonProperty("FO")]
        public int? FunnelOrder
        {
            get => _funnelOrder;
            set
            {
                // A FunnelOrder of 0 still has a value, so setting only that makes IsNotEmpty
                // true.
                if (_funnelOrder.Equals(value)) return;

                _funnelOrder = value;
                NotifyOfPropertyChange("IsNotEmpty");
                NotifyOfPropertyChange("FunnelOrder");
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get => CreateDomainKey(_id);
        }

        #endregion

        #region KONSTRUKTORY

        #region ObjectInitializer

        public ProductionOrderOptimizationInfo()
        {
        }

        /// <summary>
        /// Uses the Id setter, so new ProductionOrderOptimizationInfo(7) raises change notices for
        /// DomainKey, Lot and Id, while an id of 0 returns early with none.
        /// </summary>
        public ProductionOrderOptimizationInfo(int id)
        {
            Id = id;
        }

        #endregion

        #endregion

        #region WŁASNOŚCI PUBLICZNE - przykryte

        /// <summary>
        /// Rodzaj domeny obiektu
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => BestmixDomainType.Lot;

        /// <summary>
        /// An entry holds something to store once any of its options is set.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmpty => IgnoreCompletePackaging || IgnoreLotAnalysis || FunnelQuantity.HasValue || FunnelOrder.HasValue;

        #endregion

        #region POLA PRYWATNE

        int _id;
        bool _ignoreCompletePackaging;
        bool _ignoreLotAnalysis;
        double? _funnelQuantity;
        int? _funnelOrder;

        #endregion
    }
}

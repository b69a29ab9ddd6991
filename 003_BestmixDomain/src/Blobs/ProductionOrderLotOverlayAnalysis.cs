/*
 * Blob value pairing a lot id with the analysis values overlaid for that lot; LotId is the single
 * domain key field, and DomainKey is rebuilt from it on every read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class ProductionOrderLotOverlayAnalysis : BlobValue
	{
		#region POLA PRYWATNE

		private int lotId;
		private AnalysisValueCollection lotOverlayAnalysis;

		#endregion

		#region WLASNOSCI PUBLICZNE

		[DomainKeyField(1)]
		[JsonProperty("LId")]
		[DatabaseField]
		public int LotId
        {
			get => lotId;
            set
            {
				if (lotId == value) return;

				lotId = value;

				// DomainKey is derived from lotId, so listeners are told that it changed as well.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(LotId));
            }
        }

		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(LotId);

		[JsonProperty("LOA")]
		[DatabaseField]
		public AnalysisValueCollection LotOverlayAnalysis
        {
			get => lotOverlayAnalysis;
			set
            {
				if (Equals(lotOverlayAnalysis, value)) return;

				lotOverlayAnalysis = value;
				NotifyOfPropertyChange(nameof(LotOverlayAnalysis));
            }
        }


        #endregion

        #region KONSTRUKTORY

        public ProductionOrderLotOverlayAnalysis()
		{ }
		

        /// <summary>
        /// Goes through the setters; with a lotId of 0 the LotId setter returns early because the
        /// field already holds 0, so it raises no notification.
        /// </summary>
        public ProductionOrderLotOverlayAnalysis(int lotId, AnalysisValueCollection lotOverlayAnalysis)
		{
			LotId = lotId;
			LotOverlayAnalysis = lotOverlayAnalysis;
		}

		#endregion
	}
}

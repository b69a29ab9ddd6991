/*
 * Holds the export settings of a communication route: boolean switches, a nutrient selection type
 * name and two optional table ids. Each id has a read-only companion property that looks up the
 * list object for that id on every read, so each id setter announces both the lookup and the id.
 * The lookups are excluded from JSON, so only the ids appear there. Every setter returns early
 * when the value is unchanged.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class CommunicationRouteSettings : BlobObject
	{
		private bool _useConsolidatedComposition;
		private bool _exportListIngredients;
		private string _nutrientSelectionTypeName;
		private bool _claims;
		private int? _claimSelectionTableId;
		private bool _packaging;
		private bool _exportConsolidatedComposition;
		private bool _includeRejectedMaterials;
		private bool _exportRoundedBatch;
		private int? _claimCrossReferenceTableId;

        /// <summary>
        /// UseConsolidatedComposition
        /// </summary>
        [JsonProperty("UCC"), DatabaseField]
		public bool UseConsolidatedComposition
		{
			get
			{
				return _useConsolidatedComposition;
			}
			set
			{
				if (_useConsolidatedComposition == value)
				{
					return;
				}
				_useConsolidatedComposition = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ExportListIngredients
        /// </summary>
        [JsonProperty("ExportLOI"), DatabaseField]
		public bool ExportListIngredients
		{
			get
			{
				return _exportListIngredients;
			}
			set
			{
				if (_exportListIngredients == value)
				{
					return;
				}
				_exportListIngredients = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// NutrientSelectionTypeName
        /// </summary>
        [DatabaseField,JsonProperty("NSTN")]
		public string NutrientSelectionTypeName
		{
			get
			{
				return _nutrientSelectionTypeName;
			}
			set
			{
				// Case-insensitive, so assigning a name that differs only in letter case keeps the
				// stored spelling and raises nothing.
				if (String.Equals(_nutrientSelectionTypeName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				_nutrientSelectionTypeName = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// Claims
        /// </summary>
        [DatabaseField, JsonProperty("Claims")]
		public bool Claims
		{
			get
			{
				return _claims;
			}
			set
			{
				if (_claims == value)
				{
					return;
				}
				_claims = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ClaimSelectionTable
        /// </summary>
        [JsonIgnore]
		[FieldToken("Field_ClaimSelectionTable")]
		public ListClaimSelectionTable ClaimSelectionTable => GetListObject<ListClaimSelectionTable>(ClaimSelectionTableId);

        /// <summary>
        /// ClaimSelectionTableId
        /// </summary>
        [JsonProperty("CST"), DatabaseField, ProtectedField]
		public int? ClaimSelectionTableId
		{
			get
			{
				return _claimSelectionTableId;
			}
			set
			{
				// Lifted int? comparison: null equals null, but null and 0 differ, so clearing an
				// id of 0 to null still raises both notifications.
				if (_claimSelectionTableId == value)
				{
					return;
				}
				_claimSelectionTableId = value;
				// ClaimSelectionTable reads the list object for this id on each access, so it has
				// to be announced whenever the id changes.
				NotifyOfPropertyChange("ClaimSelectionTable");
				NotifyOfPropertyChange("ClaimSelectionTableId");
			}
		}

        /// <summary>
        /// Packaging
        /// </summary>
        [DatabaseField, JsonProperty("P")]
		public bool Packaging
		{
			get
			{
				return _packaging;
			}
			set
			{
				if (_packaging == value)
				{
					return;
				}
				_packaging = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ExportConsolidatedComposition
        /// </summary>
        [DatabaseField, JsonProperty("ECC")]
		public bool ExportConsolidatedComposition
		{
			get
			{
				return _exportConsolidatedComposition;
			}
			set
			{
				if (_exportConsolidatedComposition == value)
				{
					return;
				}
				_exportConsolidatedComposition = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// IncludeRejectedMaterials
        /// </summary>
        [DatabaseField,JsonProperty("IRM")]
		public bool IncludeRejectedMaterials
		{
			get
			{
				return _includeRejectedMaterials;
			}
			set
			{
				if (_includeRejectedMaterials == value)
				{
					return;
				}
				_includeRejectedMaterials = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ExportRoundedBatch
        /// </summary>
        [DatabaseField, JsonProperty("ERB")]
		public bool ExportRoundedBatch
		{
			get
			{
				return _exportRoundedBatch;
			}
			set
			{
				if (_exportRoundedBatch == value)
				{
					return;
				}
				_exportRoundedBatch = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// Re-reads the cross-reference table for ClaimCrossReferenceTableId on each access;
        /// excluded from JSON, so only the id appears there.
        /// </summary>
        [JsonIgnore]
		public ListCrossReferenceTable ClaimCrossReferenceTable => GetListObject<ListCrossReferenceTable>(ClaimCrossReferenceTableId);

        /// <summary>
        /// Nullable id of the claim cross-reference table; its setter also announces
        /// ClaimCrossReferenceTable, which is derived from it.
        /// </summary>
        [JsonProperty("CCRT"), DatabaseField, ProtectedField]
		public int? ClaimCrossReferenceTableId
		{
			get
			{
				return _claimCrossReferenceTableId;
			}
			set
			{
				if (_claimCrossReferenceTableId == value)
				{
					return;
				}
				_claimCrossReferenceTableId = value;
				NotifyOfPropertyChange("ClaimCrossReferenceTable");
				NotifyOfPropertyChange("ClaimCrossReferenceTableId");
			}
		}
	}
}

/*
 * Carries the packaging materials printed by one packaging layout component, with descriptions
 * held as arrays that have one entry per language. GetLayoutComponentDataForLanguageIndex builds a
 * single-language copy: for each material it keeps only the description and the measure
 * description at the language's index.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling {
	public class LayoutComponentPackagingData : ILayoutComponentData {
		#region Properties
		public int LayoutComponentId { get; set; }
		public int ProductId { get; set; }
		[JsonIgnore]
		public BestmixLayoutComponentType LayoutComponentType {
			get {
				return BestmixLayoutComponentType.LayoutComponentPackaging;
			}
		}
		public LabelPrintSettings PrintSettings { get; set; }
		public List<PackagingMaterial> PackagingMaterials { get; set; } = [];
		/// <summary>
		/// Only PackagingMaterials counts here; the set descriptions, the weight and the unit
		/// descriptions don't.
		/// </summary>
		public bool HasData {
			get {
				return PackagingMaterials.Any();
			}
		}
		public string[] PackagingSetDescriptions { get; set; }
		public double? ProductWeight { get; set; }
		public string[] UnitDescriptions { get; set; }
		#endregion
		#region Public methods
		/// <summary>
		/// PackagingSetDescriptions, ProductWeight and UnitDescriptions are not carried over, so
		/// they are null in the result. ElementAt throws if a material has fewer descriptions than
		/// the language index.
		/// </summary>
		public ILayoutComponentData GetLayoutComponentDataForLanguageIndex(int languageId, Dictionary<int, int> indexByLanguageId, LabelPrintSettings newPrintSettings) {
			int languageIndex = indexByLanguageId.GetValueForKey(languageId);

			LayoutComponentPackagingData layoutComponentPackagingData = new LayoutComponentPackagingData() {
				LayoutComponentId = LayoutComponentId,
				ProductId = ProductId,
				PrintSettings = newPrintSettings
			};

			foreach (PackagingMaterial packagingMaterialdata in PackagingMaterials) {
				PackagingMaterial packagingMaterial = new PackagingMaterial {
					Id = packagingMaterialdata.Id,
					Code = packagingMaterialdata.Code,
					Descriptions = new[] { packagingMaterialdata.Descriptions.ElementAt(languageIndex) },
					Quantity = packagingMaterialdata.Quantity,
					MeasureId = packagingMaterialdata.MeasureId,
					MeasureDescriptions = new[] { packagingMaterialdata.MeasureDescriptions.ElementAt(languageIndex) }
				};
				layoutComponentPackagingData.PackagingMaterials.Add(packagingMaterial);
			}

			return layoutComponentPackagingData;
		}
		#endregion
		#region Embedded classes
		public class PackagingMaterial {
			#region Properties
			public int Id { get; set; }
			public string Code { get; set; }
			public string[] Descriptions { get; set; }
			[JsonIgnore]
			public string Description {
				get {
					return Descriptions[0];
				}
			}
			public double? Quantity { get; set; }
			public int? MeasureId { get; set; }
			public string[] MeasureDescriptions { get; set; }
			#endregion
		}
		#endregion
	}
}

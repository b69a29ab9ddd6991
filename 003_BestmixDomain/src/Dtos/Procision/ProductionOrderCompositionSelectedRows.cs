/*
 * Records the selected composition row: a material, a lot and the material's parent. The
 * material's typed id is split into its type name and id so that those two plain values are what
 * gets serialized.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision
{
    public sealed class ProductionOrderCompositionSelectedRows
    {
        public ProductionOrderCompositionSelectedRows(NorrorelTypedId selectedMaterialTypedId, int selectedLotId, int selectedMaterialParentId)
        {
            SelectedMaterialTypeName = selectedMaterialTypedId.DomainTypeName;
            SelectedMaterialId = selectedMaterialTypedId.Id;
            SelectedLotId = selectedLotId;
            SelectedMaterialParentId = selectedMaterialParentId;
        }

        public string SelectedMaterialTypeName { get; set; }
        public int SelectedMaterialId { get; set; }

        /// <summary>
        /// Rebuilt from the two stored values on every read and left out of serialization, so the
        /// stored name and id are the only source of truth.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId SelectedMaterialTypedId { get => NorrorelTypedId.Create(SelectedMaterialTypeName, SelectedMaterialId); }

        public int SelectedLotId { get; set; }
        public int SelectedMaterialParentId { get; set; }
    }
}

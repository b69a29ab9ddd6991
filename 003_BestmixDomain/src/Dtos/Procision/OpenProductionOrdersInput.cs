/*
 * Carries the request for opening production orders: the main order ids to open, plus the ids of
 * templates, products and lots already loaded. The parameterless constructor is for JSON
 * deserialization and leaves all lists null until the serializer fills them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision
{
    public class OpenProductionOrdersInput
    {
        [JsonConstructor]
        public OpenProductionOrdersInput() { }

        /// <summary>
        /// Starts the three loaded-id lists empty so callers can add to them without null checks.
        /// </summary>
        public OpenProductionOrdersInput(List<int> mainProductionOrderIds)
        {
            MainProductionOrderIds = mainProductionOrderIds;
            LoadedProductionOrderTemplateIds = new List<int>();
            LoadedProductIds = new List<int>();
            LoadedLotIds = new List<int>();
        }

        /// <summary>
        /// Keeps the caller's list instances, not copies, so later changes by the caller show
        /// through here.
        /// </summary>
        public OpenProductionOrdersInput(List<int> mainProductionOrderIds, List<int> loadedProductionOrderTemplateIds, List<int> loadedProductIds, List<int> loadedLotIds)
        {
            MainProductionOrderIds = mainProductionOrderIds;
            LoadedProductionOrderTemplateIds = loadedProductionOrderTemplateIds;
            LoadedProductIds = loadedProductIds;
            LoadedLotIds = loadedLotIds;
        }

        public List<int> MainProductionOrderIds { get; set; }
        public List<int> LoadedProductionOrderTemplateIds { get; set; }
        public List<int> LoadedProductIds { get; set; }
        public List<int> LoadedLotIds { get; set; }
    }
}

/*
 * Holds ingredient rows and one formula cache row. Newtonsoft.Json builds it with the empty
 * constructor marked JsonConstructor and then fills the settable properties.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision
{
    public class FetchDataForAddedIngredientsResult
    {
        [JsonConstructor]
        public FetchDataForAddedIngredientsResult() {}

        public List<IngredientRowModel> IngredientRowModels { get; set; }
        public FormulaCacheRowModel FormulaCacheRowModel { get; set; }
    }
}

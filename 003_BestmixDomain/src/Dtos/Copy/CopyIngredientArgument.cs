/*
 * Holds the options for copying ingredients: boolean switches and three dictionaries that map an
 * int key to lists of stock-list site values, production properties and customer origins. No logic
 * here reads or sets them, so every flag starts false and every dictionary starts null until a
 * caller assigns it.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;

namespace Bestmix.Domain.Dtos.Copy
{
    public class CopyIngredientArgument : ICopyArgument
    {
        /// <summary>
        /// Nothing here creates these maps, so code that reads them must handle a null dictionary
        /// before looking up a key.
        /// </summary>
        public Dictionary<int, List<StocklistSiteValues>> IngredientIdsToStocklistSiteValuesDict { get; set; }
        public Dictionary<int, List<IngredientProductionProperty>> IngredientIdsToProductionPropertiesDict { get; set; }
        public Dictionary<int, List<IngredientCustomerOrigin>> IngredientIdsToCustomerOriginDict { get; set; }

        public bool ClearSiteAnalysisValues { get; set; }
        public bool ClearCustomerAnalysisValues { get; set; }

        public bool ClearBasePriceValues { get; set; }
        public bool ClearSitePriceValues { get; set; }
        public bool ClearCustomerPriceValues { get; set; }

        public bool ClearProductionParameters { get; set; }
        public bool ClearStocklistSiteValues { get; set; }
        
        public bool ClearExternalConstraints { get; set; }
        public bool ClearExternalConstraintCombination { get; set; }
        public bool ClearExternalConstraintRatio { get; set; }
        public bool ClearExternalConstraintSum { get; set; }

        public bool ClearSelections { get; set; }

        public bool ClearIngredientSiteOrigins { get; set; }
        public bool ClearIngredientCustomerOrigins { get; set; }

        public bool ExcludeAnalysisOverlays { get; set; }

        public bool PreventCopyOrigin { get; set; }

        public bool ChangeCustomerOrigin { get; set; }
    }
}
